// Namespaces the R7 report files import without using any of their types (the markers are named per helper so
// they merge with others).
namespace InovarMais.Core.Extensions.Collections { internal static class R7NamespaceMarker { } }
namespace InovarMais.Core.Extensions.Enums { internal static class R7NamespaceMarker { } }
namespace InovarMais.Core.Extensions.Dates { internal static class R7NamespaceMarker { } }
namespace InovarMais.Core.Extensions.Pages { internal static class R7NamespaceMarker { } }
namespace InovarMais.Core.Extensions.Linq { internal static class R7NamespaceMarker { } }
namespace InovarMais.Core.HTMLUtils { internal static class R7NamespaceMarker { } }
namespace Inovar.Framework.Abstracts { internal static class R7NamespaceMarker { } }
namespace i9.endpoint.api.ef { internal static class R7NamespaceMarker { } }
namespace InovarServices.Consulta.Model { internal static class R7NamespaceMarker { } }
namespace InovarServices.ControlPanel.Database { internal static class R7NamespaceMarker { } }
namespace InovarServices.EnsinoBasico.Model { internal static class R7NamespaceMarker { } }
namespace InovarServices.EnsinoSecundario { internal static class R7NamespaceMarker { } }
namespace InovarServices.Semestres.Relatorios { internal static class R7NamespaceMarker { } }
namespace Relatorios.Alunos.S15 { internal static class R7NamespaceMarker { } }
namespace Relatorios.Profissional.EB020 { internal static class R7NamespaceMarker { } }
namespace InovarDal.FiltrosPesquisa { internal static class R7NamespaceMarker { } }
namespace InovarDal.ImagensOrmModel { internal static class R7NamespaceMarker { } }
namespace InovarDal.DALSGD { internal static class R7NamespaceMarker { } }
namespace InovarProfissionalDAL.DALIDENT { internal static class R7NamespaceMarker { } }
namespace InovarProfissionalDAL.ImagensOrmModel.DALImagens { internal static class R7NamespaceMarker { } }
namespace InovarProfissionalDAL.FiltrosPesquisa { internal static class R7NamespaceMarker { } }
namespace InovarServices.GLOBAL_.Profissional { internal static class R7NamespaceMarker { } }
namespace InovarServices.Profissional { internal static class R7NamespaceMarker { } }
namespace InovarServices.DataRetrieveAndConvertFunctions { internal static class R7NamespaceMarker { } }
namespace InovarServices.Consulta.Impressao { internal static class R7NamespaceMarker { } }
namespace InovarServices.RoteiroService { internal static class R7NamespaceMarker { } }
namespace i9.relatorios.consulta { internal static class R7NamespaceMarker { } }

namespace InovarDal.ImagensProvider
{
    /// <summary>Where the regular databases' stored files and images are read from.</summary>
    public partial interface IFicheiroImagemProvider { }
}

namespace InovarProfissionalDAL.ImagensProvider
{
    /// <summary>Where the vocational database's stored files and images are read from.</summary>
    public partial interface IFicheiroImagemProvider { }
}
