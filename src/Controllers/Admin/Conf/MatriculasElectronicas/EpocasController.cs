/*
 * Serves the electronic-enrolment settings for the active school year as one Epoca object. The
 * object combines the period dates from ConfMatriculasElectronicasService with display flags from
 * the API preferences. GET builds it, blanking dates whose text contains "1900", and falls back to
 * the preferences with an empty period list when the main path throws. POST saves the submitted
 * periods for the active year and then all the flags in one call. The module derives from
 * NoCacheNancyModule, and only the POST handler calls RequiresAuthentication.
 */
using ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.Datas;
using InovarServices.Consulta;
using InovarServices.Consulta.Administracao;
using InovarServices.DALDTOs;
using Nancy;
using Nancy.ModelBinding;
using System.Collections.Generic;
using System;
using Nancy.Security;
using ConsultaAlunos.Models.Admin.Conf;

namespace ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas
{
    public class EpocasController : NoCacheNancyModule
    {
        private const string PARCIAL_LINK = "api/admin/conf/matriculasElectronicas/epocas";

        public EpocasController()
        {
            Get[PARCIAL_LINK] = _ =>
            {
                var result = GetEpocas();
                return Response.AsJson(result).WithStatusCode(HttpStatusCode.OK);
            };

            Post[PARCIAL_LINK] = _ =>
            {
                // Called before binding, so an unauthenticated request stops before the body is
                // read or anything is saved.
                this.RequiresAuthentication();

                var json = this.Bind<Epoca>();

                var result = PostEpocas(json);

                return Response.AsJson(result).WithStatusCode(HttpStatusCode.OK);
            };
        }

        /// <summary>
        /// Loads the preferences and the active year, then fetches the period rows for that year.
        /// It cleans their dates and copies the preference flags into the returned Epoca.
        /// </summary>
        public Epoca GetEpocas()
        {

            try
            {
                API api = new API();
                ConfMatriculasElectronicasService service = new ConfMatriculasElectronicasService();

                Preferences prefs = api.Load();
                int anoLectivo = service.GetAnoLectivoActivo();

                List<DTODatasMatElec> ofertas = service.GetDatasParaMatElec(anoLectivo);

                // Fim, FimAvaliacoes and Inicio are checked independently, and any whose text
                // contains "1900" becomes an empty string. A null field throws here, which sends
                // the request to the catch branch.
                foreach (DTODatasMatElec item in ofertas) {
                    if (item.Fim.Contains("1900")) {
                        item.Fim = "";
                    }

                    if (item.FimAvaliacoes.Contains("1900")) {
                        item.FimAvaliacoes = "";
                    }

                    if (item.Inicio.Contains("1900"))
                    {
                        item.Inicio = "";
                    }
                }

                return new Epoca {
                    MostraAnoBoletimMatricula = prefs.MostraAnoBoletimMatricula,
                    TemMoralNaRenovacao = prefs.MostraEMRRenovacao,
                    MostraEmailDT = prefs.MostraEmailDT,
                    Epocas = ofertas,
                    MostraAtualizacaoDadosRenovacao = prefs.MostraAtualizacaoDadosRenovacao,
                    MostraTransferencia = prefs.MostraTransferenciaDeEscola,
                    MostraAutorizacaoSaida = prefs.MostraAutorizacaoSaida,
                    MostraAutorizacaoSaidaRenovacao = prefs.MostraAutorizacaoSaidaRenovacao,
                    ValidaCamposRenovacao = prefs.ValidaCamposRenovacao,
                    MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario = prefs.MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario,
                    MostraEnquadramento = prefs.MostrarEnquadramento,
                    MostraConsentimentos = prefs.MostrarConsentimentos
                };
            }
            catch (Exception)
            {
                // Any failure in the main path lands here, including the active-year lookup and
                // the date cleanup. The preferences are loaded again and the period list is left
                // empty. If api.Load throws here, the exception leaves the method. This flag
                // mapping must stay in step with the one in the try branch whenever Epoca gains a
                // property.
                API api = new API();

                Preferences prefs = api.Load();
                List<DTODatasMatElec> ofertas = new List<DTODatasMatElec>();

                return new Epoca {
                    MostraAnoBoletimMatricula = prefs.MostraAnoBoletimMatricula,
                    MostraEmailDT = prefs.MostraEmailDT,
                    Epocas = ofertas,
                    TemMoralNaRenovacao = prefs.MostraEMRRenovacao,
                    MostraAtualizacaoDadosRenovacao = prefs.MostraAtualizacaoDadosRenovacao,
                    MostraTransferencia = prefs.MostraTransferenciaDeEscola,
                    MostraAutorizacaoSaida = prefs.MostraAutorizacaoSaida,
                    MostraAutorizacaoSaidaRenovacao = prefs.MostraAutorizacaoSaidaRenovacao,
                    ValidaCamposRenovacao = prefs.ValidaCamposRenovacao,
                    MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario = prefs.MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario,
                    MostraEnquadramento = prefs.MostrarEnquadramento,
                    MostraConsentimentos = prefs.MostrarConsentimentos
                };
            }
        }

        /// <summary>
        /// Resolves the active year, saves the periods for it, then saves the flags, and returns
        /// true once both calls complete. If SaveMatriculasElectronicas throws, the periods have
        /// already been passed to SaveListaEpocas.
        /// </summary>
        private bool PostEpocas(Epoca item)
        {
            API api = new API();
            ConfMatriculasElectronicasService service = new ConfMatriculasElectronicasService();

            int anoLectivo = service.GetAnoLectivoActivo();

            service.SaveListaEpocas(item.Epocas, anoLectivo);

            // The arguments are positional booleans, so their order must match the parameters of
            // SaveMatriculasElectronicas. The compiler cannot catch a swap because all of them
            // share one type.
            api.SaveMatriculasElectronicas(item.MostraAnoBoletimMatricula, item.MostraEmailDT, item.TemMoralNaRenovacao, item.MostraAtualizacaoDadosRenovacao, item.MostraTransferencia, item.MostraAutorizacaoSaida, item.MostraAutorizacaoSaidaRenovacao, item.ValidaCamposRenovacao, item.MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario, item.MostraEnquadramento, item.MostraConsentimentos);
            return true;
        }

        /// <summary>
        /// The JSON shape returned by GET and bound by POST. Some names differ from the preferences
        /// they map to: TemMoralNaRenovacao maps to MostraEMRRenovacao, MostraTransferencia to
        /// MostraTransferenciaDeEscola, and MostraEnquadramento and MostraConsentimentos to the
        /// Mostrar-prefixed preferences.
        /// </summary>
        public class Epoca
        {
            public bool TemMoralNaRenovacao { get; set; }
            public bool MostraAnoBoletimMatricula { get; set; }
            public bool MostraEmailDT { get; set; }
            public List<DTODatasMatElec> Epocas { get; set; }
            public bool MostraAtualizacaoDadosRenovacao { get; set; }
            public bool MostraTransferencia { get; set; }
            public bool MostraAutorizacaoSaida { get; set; }
            public bool MostraAutorizacaoSaidaRenovacao { get; set; }
            public bool ValidaCamposRenovacao { get; set; }
            public bool MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario { get; set; }
            public bool MostraEnquadramento { get; set; }
            public bool MostraConsentimentos { get; set; }
        }

    }
}
