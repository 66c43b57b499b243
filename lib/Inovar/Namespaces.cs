// Namespaces that files in the build import without yet using any of their types; each gets its types as the
// files that call them join the build.
namespace InovarMais.Data { internal static class NamespaceMarker { } }
namespace InovarMais.Core.Extensions.NancyExt { internal static class NamespaceMarker { } }
namespace InovarMais.Core.Extensions.system { internal static class NamespaceMarker { } }
namespace InovarServices.ErrorLog_ExtensionMethods { internal static class NamespaceMarker { } }
namespace InovarServices.Objetos.Entities.Results { internal static class NamespaceMarker { } }
namespace InovarServices.Objetos.Entities.Student { internal static class NamespaceMarker { } }
namespace InovarServices.File { internal static class NamespaceMarker { } }
namespace InovarServices.WEBP.Questionarios { internal static class NamespaceMarker { } }
namespace InovarServices.Settings { internal static class NamespaceMarker { } }
namespace InovarServices.ProjetosComuns { internal static class NamespaceMarker { } }
namespace InovarServices.Models { internal static class NamespaceMarker { } }
namespace InovarServices.MSI { internal static class NamespaceMarker { } }
namespace InovarServices.Interfaces { internal static class NamespaceMarker { } }
namespace InovarServices.DTOs { internal static class NamespaceMarker { } }
namespace i9.relatorios.consulta.Types { internal static class NamespaceMarker { } }
namespace Relatorios.Alunos.Bll { internal static class NamespaceMarker { } }

namespace InovarServices.DALDTOs
{
    /// <summary>A guardian's request to change a student's identification data.</summary>
    public partial class PedidoAlteracaoIdentificacao { }
}
