// Namespaces the qualification and curriculum files import before any of their types is used.
namespace ConsultaAlunos.Services { internal static class HabilitacoesNamespaceMarker { } }
namespace ConsultaAlunos.Sessao { internal static class HabilitacoesNamespaceMarker { } }
namespace i9.Services.Utils { internal static class HabilitacoesNamespaceMarker { } }
namespace ConsultaAlunos.Controllers.ConsultaAlunosController { internal static class HabilitacoesNamespaceMarker { } }
namespace InovarServices.EnsinoBasico.Habilitacao.DTO { internal static class HabilitacoesNamespaceMarker { } }
