using System.Collections.Generic;

// Namespaces the configuration routes import without using any of their types.
namespace InovarMais.Core.Extensions.Common { internal static class ConfiguracoesMarker { } }
namespace ConsultaAlunos.Models.Frequencias { internal static class ConfiguracoesMarker { } }
namespace InovarServices.Aula { internal static class ConfiguracoesMarker { } }
namespace InovarServices.Utilities.Helpers { internal static class ConfiguracoesMarker { } }

namespace InovarMais.Core.Extensions.Collections
{
    public static partial class CollectionExt
    {
        /// <summary>The values joined by commas, e.g. "5,6".</summary>
        public static string ToCsv<T>(this IEnumerable<T> values) => string.Join(",", values);
    }
}
