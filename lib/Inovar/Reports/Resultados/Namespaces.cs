// Namespaces the term results report files import without using any of their types.
namespace InovarServices.Comunicacoes { internal static class NamespaceMarkerResultados { } }
namespace Inovar.Framework.Abstracts { internal static class NamespaceMarkerResultados { } }
namespace InovarServices.Consulta.Model { internal static class NamespaceMarkerResultados { } }
namespace InovarServices.EnsinoBasico.Model { internal static class NamespaceMarkerResultados { } }
namespace InovarServices.ControlPanel.Database { internal static class NamespaceMarkerResultados { } }
namespace InovarServices.EnsinoBasico.Base { internal static class NamespaceMarkerResultados { } }
namespace InovarDal.DALENSINOBASICO.Base { internal static class NamespaceMarkerResultados { } }
namespace ConsultaAlunos.Models.DadosPessoais { internal static class NamespaceMarkerResultados { } }
namespace Relatorios.Profissional.EB020 { internal static class NamespaceMarkerResultados { } }
namespace InovarDal.FiltrosPesquisa { internal static class NamespaceMarkerResultados { } }
namespace InovarDal.DALSGD { internal static class NamespaceMarkerResultados { } }
namespace InovarMais.Core.HTMLUtils { internal static class NamespaceMarkerResultados { } }
namespace InovarProfissionalDAL.ImagensOrmModel { internal static class NamespaceMarkerResultados { } }
namespace InovarProfissionalDAL.FiltrosPesquisa { internal static class NamespaceMarkerResultados { } }
namespace InovarProfissionalDAL.ImagensOrmModel.DALImagens { internal static class NamespaceMarkerResultados { } }
namespace InovarServices.DataRetrieveAndConvertFunctions { internal static class NamespaceMarkerResultados { } }
namespace InovarMais.Core.Extensions.Pages { internal static class NamespaceMarkerResultados { } }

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
