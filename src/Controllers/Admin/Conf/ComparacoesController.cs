/*
 * Reads and saves the comparisons setting over two JSON routes. The GET route, under api/aluno,
 * returns the configuration loaded by Comparacoes.GetConf. The POST route, under api/admin, binds
 * a Comparacao from the request body and passes only its OcultaComparacoes value to
 * API.SaveComparacoes.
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
using static ConsultaAlunos.Models.Admin.Conf.Comparacoes;

namespace ConsultaAlunos.Controllers.Admin.Conf
{
    public class ComparacoesController : SecureNancyModule
    {
        public ComparacoesController() : base()
        {
            Get["api/aluno/conf/comparacoes"] = _ =>
            {
                return Response.AsJson(this.GetReuniao());
            };
            Post["api/admin/conf/comparacoes"] = _ =>
            {
                var comparacao = this.Bind<Comparacao>();
                return Response.AsJson(this.PostComparacao(comparacao));
            };
        }

        /// <summary>
        /// Builds a fresh Comparacoes model on each call and returns whatever its GetConf loads, so
        /// nothing is cached between requests.
        /// </summary>
        private Comparacao GetReuniao()
        {
            var comparacoes = new Comparacoes();
            var conf = comparacoes.GetConf();
            return conf;
        }

        private bool PostComparacao(Comparacao conf)
        {
            var api = new API();
            api.SaveComparacoes(conf.OcultaComparacoes);
            // The response is true whenever SaveComparacoes returns; its outcome is not part of
            // the reply.
            return true;
        }
    }
}
