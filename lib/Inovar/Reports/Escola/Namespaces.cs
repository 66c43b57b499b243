// Namespaces that RelatoriosController and EscolaController import without using any of their types.
namespace ConsultaAlunos.Models.Reports.CS29Models { internal static class NamespaceMarkerEscola { } }
namespace InovarServices.Consulta.Reports.EnsinoSecundario.EB020 { internal static class NamespaceMarkerEscola { } }
namespace InovarServices.Records { internal static class NamespaceMarkerEscola { } }
namespace InovarServices.Dal { internal static class NamespaceMarkerEscola { } }
namespace InovarServices.Security { internal static class NamespaceMarkerEscola { } }
namespace InovarServices.Exames { internal static class NamespaceMarkerEscola { } }
namespace InovarServices.Classes { internal static class NamespaceMarkerEscola { } }
namespace InovarServices.GestaoMatricula { internal static class NamespaceMarkerEscola { } }
namespace InovarMais.Cache.Enumeracoes { internal static class NamespaceMarkerEscola { } }
namespace Utils.Jwt { internal static class NamespaceMarkerEscola { } }
namespace InovarDal.Tipos.EnsinoSecundario.PedidosConsulta { internal static class NamespaceMarkerEscola { } }
namespace i9.API.Responses { internal static class NamespaceMarkerEscola { } }
namespace i9.API.SearchCriteria { internal static class NamespaceMarkerEscola { } }
