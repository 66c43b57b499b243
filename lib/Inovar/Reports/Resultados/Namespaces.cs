// Namespaces my report files import without using any of their types.
namespace InovarServices.Comunicacoes { internal static class NamespaceMarkerR6 { } }
namespace Inovar.Framework.Abstracts { internal static class NamespaceMarkerR6 { } }
namespace InovarServices.Consulta.Model { internal static class NamespaceMarkerR6 { } }
namespace InovarServices.EnsinoBasico.Model { internal static class NamespaceMarkerR6 { } }
namespace InovarServices.ControlPanel.Database { internal static class NamespaceMarkerR6 { } }
namespace InovarServices.EnsinoBasico.Base { internal static class NamespaceMarkerR6 { } }
namespace InovarDal.DALENSINOBASICO.Base { internal static class NamespaceMarkerR6 { } }
namespace ConsultaAlunos.Models.DadosPessoais { internal static class NamespaceMarkerR6 { } }
namespace Relatorios.Profissional.EB020 { internal static class NamespaceMarkerR6 { } }
namespace InovarDal.FiltrosPesquisa { internal static class NamespaceMarkerR6 { } }
namespace InovarDal.DALSGD { internal static class NamespaceMarkerR6 { } }
namespace InovarMais.Core.HTMLUtils { internal static class NamespaceMarkerR6 { } }
namespace InovarProfissionalDAL.ImagensOrmModel { internal static class NamespaceMarkerR6 { } }
namespace InovarProfissionalDAL.FiltrosPesquisa { internal static class NamespaceMarkerR6 { } }
namespace InovarProfissionalDAL.ImagensOrmModel.DALImagens { internal static class NamespaceMarkerR6 { } }
namespace InovarServices.DataRetrieveAndConvertFunctions { internal static class NamespaceMarkerR6 { } }
namespace InovarMais.Core.Extensions.Pages { internal static class NamespaceMarkerR6 { } }

namespace InovarDal.ImagensProvider
{
    /// <summary>A store of image files (named by the report files' aliases).</summary>
    public partial interface IFicheiroImagemProvider { }
}

namespace InovarProfissionalDAL.ImagensProvider
{
    /// <summary>A store of image files of the vocational school.</summary>
    public partial interface IFicheiroImagemProvider { }
}
