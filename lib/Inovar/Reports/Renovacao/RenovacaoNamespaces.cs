// Namespace that EpocasController imports without using any of its types.
namespace ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.Datas { internal static class NamespaceMarker { } }
