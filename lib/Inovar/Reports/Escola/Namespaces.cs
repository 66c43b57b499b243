// Namespaces that RelatoriosController and EscolaController import without using any of their types.
namespace ConsultaAlunos.Models.Reports.CS29Models { internal static class NamespaceMarkerR8 { } }
namespace InovarServices.Consulta.Reports.EnsinoSecundario.EB020 { internal static class NamespaceMarkerR8 { } }
namespace InovarServices.Records { internal static class NamespaceMarkerR8 { } }
namespace InovarServices.Dal { internal static class NamespaceMarkerR8 { } }
namespace InovarServices.Security { internal static class NamespaceMarkerR8 { } }
namespace InovarServices.Exames { internal static class NamespaceMarkerR8 { } }
namespace InovarServices.Classes { internal static class NamespaceMarkerR8 { } }
namespace InovarServices.GestaoMatricula { internal static class NamespaceMarkerR8 { } }
namespace InovarMais.Cache.Enumeracoes { internal static class NamespaceMarkerR8 { } }
namespace Utils.Jwt { internal static class NamespaceMarkerR8 { } }
namespace InovarDal.Tipos.EnsinoSecundario.PedidosConsulta { internal static class NamespaceMarkerR8 { } }
namespace i9.API.Responses { internal static class NamespaceMarkerR8 { } }
namespace i9.API.SearchCriteria { internal static class NamespaceMarkerR8 { } }
