// Namespaces the single sign-on files (InovarSSO, SIGE) import without using any of their types.
namespace InovarDal.DAL { internal static class SSONamespaceMarker { } }
namespace InovarDal.DALMODELS { internal static class SSONamespaceMarker { } }
namespace ConsultaAlunos.Models.Catalogo { internal static class SSONamespaceMarker { } }
namespace ConsultaAlunos.Models.SSO { internal static class SSONamespaceMarker { } }
