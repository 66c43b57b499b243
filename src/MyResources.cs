/*
 * Reads images embedded in the assembly as byte arrays.
 */
using System.ComponentModel;
using System.Reflection;
using InovarMais.Core.Extensions;

namespace ConsultaAlunos
{
    internal class MyResources
    {
        private const string _NAMESPACE = "ConsultaAlunos.EmbeddedResource";

        private static Assembly _assembly { get; set; } = Assembly.GetExecutingAssembly();

        public enum Images
        {
            [Description("Avatars.default.png")]
            Avatars_Default
        };

        public static byte[] GetImage(Images image)
        {
            // The name joins the namespace, the Images folder and the member's Description, giving
            // ConsultaAlunos.EmbeddedResource.Images.Avatars.default.png for Avatars_Default.
            return _assembly.GetManifestResourceStream("{0}.{1}.{2}".FormatWith(_NAMESPACE, "Images", image.GetDescription())).ToByteArray();
        }
    }
}
