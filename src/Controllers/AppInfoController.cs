/*
 * A Nancy module whose GET routes tell the client about the application and the school: version
 * and contact data, whether self-service access creation is enabled, and whether billing and
 * circulars are available. The school record with id 1 supplies the data, and its tax number (NIF)
 * decides several flags. GetAppInfo builds an AppInfo from the assembly version, the Angola
 * setting, the school's contacts, fixed NIF lists and the privacy policy. The billing check calls
 * an external web service and turns any failure into false.
 */
using Faturacao.ExternalServices.WebServiceFaturacao;
using InovarDal.DALIDENT;
using InovarDal.DALMISI;
using InovarMais.Core.Extensions;
using InovarMais.Reporting;
using InovarServices.Consulta;
using InovarServices.GLOBAL_;
using InovarServices.GLOBAL_.Politicas;
using Nancy;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace ConsultaAlunos.Controllers
{
    public class AppInfoController : NoCacheNancyModule
    {
        public AppInfoController() : base()
        {
            Get["api/versaoapp"] = _ => Response.AsJson(GetAppInfo());

            Get["api/podeCriarAcesso/"] = _ =>
            {
                var config = ConfigInovarAlunos.GetConfig();
                // With no configuration the route answers false instead of failing.
                if (config == null)
                    return false;
                return config.AutoServicoAcesso;
            };

            Get["api/temFaturacao/"] = _ => GetTemFaturacao();

            Get["api/temCirculares/"] = _ => GetTemCirculares();
        }

        public bool GetTemFaturacao()
        {
            bool result = false;
            string nif = new EscolaService().Get_DadosEscola(1).Nif;

            // A null NIF makes ToString throw here, inside the try, so it also ends as false.
            try
            {
                var faturacao = new WsGerais();
                result = faturacao.NifTemAcessoMenuFaturacao(nif.ToString());
            }
            catch (System.Exception)
            {
                //Não se faz nada para não partir
            }

            return result;
        }

        public bool GetTemCirculares()
        {
            return Controllers.Helpers.CircularesHelper.isAllowedNif(new EscolaService().Get_DadosEscola(1).Nif);
        }

        public AppInfo GetAppInfo()
        {
            AppInfo appInfo = new AppInfo();
            var appInfoItem = Assembly.GetExecutingAssembly().GetName().Version;
            // Minor is skipped: Major 2015 and Build 62 give "v2015.62".
            appInfo.i9Versao = "v{0}.{1}".FormatWith(appInfoItem.Major, appInfoItem.Build);

            appInfo.IsAngola = GetIsAngola();

            InfoEscola info = GetInfoEscola();

            appInfo.telefoneEscola = info.telefone;
            appInfo.telemovelEscola = info.telemovel;
            appInfo.moradaEscola = info.morada;
            appInfo.emailEscola = info.mail;
            bool eTalentus = info.nif == "600063500" || info.nif == "600087000";
            // The two NIFs above start the timetable at hour 7; every other school starts at 8,
            // matching the AppInfo default.
            appInfo.HoraInicioHorario = eTalentus ? 7 : 8;

            string[] nifEscolasSemValidacaoNIF = new string[] {
                "600063500",
                "600084035",
                InovarServices.NIFs.ColegioGalnozoAngola,
                "5000822213",
                "5417331058",
                "5417187526",
                "5417120529",
                "504152947",
                "600087611"
            };

            // Matching is exact string equality, so a NIF stored with spaces or other formatting
            // is not found.
            appInfo.IgnoraValidacaoNIF = nifEscolasSemValidacaoNIF.Contains(info.nif);

            string[] nifEscolasEstrangeiraPt = new string[] {
                "600063500",
                "5417120529",
                "504152947",
                "600087611"
            };
            // Every NIF in this list also appears in the list above, so these schools skip NIF
            // validation as well.
            appInfo.IsEscolaEstrangeiraPT = nifEscolasEstrangeiraPt.Contains(info.nif);

            var politicasController = new InovarServices.GLOBAL_.Politicas.PoliticasController();
            var politicaPrivacidade = politicasController.GetPrivacidade();

            // A missing policy, or a policy without the flag set, hides the policies.
            appInfo.MostraPoliticas = politicaPrivacidade?.DisponivelConsulta ?? false;


            return appInfo;
        }

        public bool GetIsAngola()
        {
            var angola = ConfigurationManager.AppSettings["Angola"];
            // Only the exact value "1" enables this; "true" or " 1" leave it false.
            return !string.IsNullOrEmpty(angola) && angola == "1";
        }

        public InfoEscola GetInfoEscola()
        {
            var escola = new InovarDal.DALIDENT.Escola(1);
            var codigoPostal = new T_Codigos_Postai(escola.Fk_CodigoPostal);
            InfoEscola info = new InfoEscola();

            info.telefone = escola.Telefone;
            info.telemovel = escola.Telemovel;
            // The address joins street and postal code, e.g. "Rua A", "1000", "001", "Lisboa" give
            // "Rua A 1000-001 Lisboa".
            info.morada = escola.Morada + " " + codigoPostal.Codigo + "-" + codigoPostal.CP3 + " " + codigoPostal.Localidade;
            info.mail = escola.Email;
            info.nif = escola.Nif;

            return info;
        }
    }

    public class InfoEscola
    {
        public string telefone { get; set; }
        public string telemovel { get; set; }
        public string morada { get; set; }
        public string mail { get; set; }
        public string nif { get; set; }
    }

    /// <summary>
    /// Sent to the client as JSON; field defaults stay unless GetAppInfo overwrites them, and
    /// i9Licence takes the year at the moment the object is built.
    /// </summary>
    public class AppInfo
    {
        public bool IgnoraValidacaoNIF { get; set; }
        public bool MostraPoliticas { get; set; }
        public bool IsEscolaEstrangeiraPT { get; set; }
        public bool IsAngola;

        public string telefoneEscola = "";
        public string telemovelEscola = "";
        public string moradaEscola = "";
        public string emailEscola = "";
        public string i9Telf = "";
        public string i9Email = "geral@escola-software.example";
        public string i9Site = "www.escola-software.example";
        public string i9Versao = "v2015.062";
        public string i9Licence = "Exemplo Soft - Sistemas de Informação &copy; " + System.DateTime.Now.Year + " - Todos os direitos reservados";
        public int HoraInicioHorario = 8;
    }
}
