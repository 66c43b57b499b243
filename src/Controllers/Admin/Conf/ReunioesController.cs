/*
 * Reads and saves the meetings configuration on one path. GET returns the configuration loaded by
 * Reunioes.GetConf. POST binds a Reuniao from the request and passes two of its flags,
 * DivulgarEncEdcInscritos and MostrarReunioesParaAlunosNotificados, to API.SaveReunioes.
 */
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.Consulta.Administracao;
using InovarServices.File;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using ConsultaAlunos.Models;
using ConsultaAlunos.Models.Admin.Conf;
using static ConsultaAlunos.Models.Admin.Conf.Reunioes;

namespace ConsultaAlunos.Controllers.Admin.Conf {
    public class ReunioesController : SecureNancyModule
    {
        /// <summary>
        /// Both verbs share this path, so reading and saving address the same resource.
        /// </summary>
        private const string PARCIAL_LINK = "api/admin/conf/reunioes";
        
        public ReunioesController() : base()
        {
            Get[ReunioesController.PARCIAL_LINK] = _ =>
            {
                return Response.AsJson(this.GetReuniao());
            };
            Post[ReunioesController.PARCIAL_LINK] = _ =>
            {
                var reuniao = this.Bind<Reuniao>();
                return Response.AsJson(this.PostReuniao(reuniao));
            };
        }

        private Reuniao GetReuniao()
        {
            // A new model is built on each request, so GET always reflects the currently stored
            // configuration.
            var reunioes = new ConsultaAlunos.Models.Admin.Conf.Reunioes();
            var conf = reunioes.GetConf();
            return conf;
        }

        private bool PostReuniao(Reuniao conf)
        {
            var api = new API();
            api.SaveReunioes(
                conf.DivulgarEncEdcInscritos,
                conf.MostrarReunioesParaAlunosNotificados);
            // The reply is true whenever SaveReunioes returns; its outcome is not reported back.
            return true;
        }
    }
}
