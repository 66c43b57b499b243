/*
 * Exposes a GET and a POST on one admin route that manage which school years are enabled for the
 * regular teaching type. GET lists the years known to AnosLetivosService, newest first, and flags
 * those the API reports as loaded. POST first stores each submitted flag through the service. It
 * then saves the list of enabled years through the API, tagged with the caller.
 */
using ConsultaAlunos.Models;
using ConsultaAlunos.Models.Admin.Conf.AnosLectivos;
using InovarMais.Core.Extensions.Common;
using InovarServices.Consulta;
using InovarServices.Consulta.Administracao;
using InovarServices.Enumeracoes;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers.Admin.Conf.AnosLectivos
{
    public class RegularController : SecureNancyModule
    {
        private const string PARCIAL_LINK = "api/admin/conf/anosLectivos/regular";

        public RegularController()
        {
            Get[PARCIAL_LINK] = _ =>
            {
                var result = this.GetAnosLectivos();
                return Response.AsJson(result).WithStatusCode(HttpStatusCode.OK);
            };

            Post[PARCIAL_LINK] = _ =>
            {
                var disponibilidades = this.Bind<List<Disponibilidade>>();
                var result = this.PostAnosLectivos(disponibilidades);
                return Response.AsJson(result).WithStatusCode(HttpStatusCode.OK);
            };
        }

        /// <summary>
        /// Builds one Disponibilidade per service year, ordered descending, with Disponivel true
        /// only if the API's loaded list contains the year. For example, service years 1, 3 and 2
        /// with loaded years 1 and 3 give 3 true, 2 false, 1 true.
        /// </summary>
        private List<Disponibilidade> GetAnosLectivos()
        {
            var result = new List<Disponibilidade>();

            API api = new API();

            var disponiveis = api.LoadAnosLectivos(TiposEnsino.Regular).Select(x => x.Ano);
            var anosLectivosRegular = AnosLetivosService.GetAnosLetivosRegular();

            foreach (var ano in anosLectivosRegular.OrderByDescending(x => x))
            {
                result.Add(new Disponibilidade
                {
                    AnoLectivo = ano,
                    Disponivel = disponiveis.Contains(ano)
                });
            }

            return result;
        }

        private bool PostAnosLectivos(List<Disponibilidade> disponibilidades)
        {
            // When regular teaching is not present, nothing is written and the endpoint answers
            // false.
            if (!TipoEnsino.TemRegular())
            {
                return false;
            }

            API api = new API();
            List<int> disponiveis = new List<int>();

            foreach (var disp in disponibilidades)
            {
                // Every entry, enabled or not, is written to the service before the API save.
                AnosLetivosService.AlteraDisponibilidadeAnoLeticoRegular(disp.AnoLectivo, disp.Disponivel);

                if (disp.Disponivel)
                {
                    disponiveis.Add(disp.AnoLectivo);
                }
            }

            var currentUser = (UserIdentity)Context.CurrentUser;
            var ip = LoginController.GetCallerIP(Context);

            // The audit text joins the user name and the caller IP with a colon.
            api.SaveAnosLectivos(TiposEnsino.Regular, disponiveis, string.Format("{0}:{1}", currentUser.UserName, ip));
            return true;
        }
    }
}
