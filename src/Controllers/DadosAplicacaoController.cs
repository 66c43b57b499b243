/*
 * Serves a Nancy GET endpoint that returns the application's header data as JSON. The route reads
 * the optional turmaId and tipoEnsino query values and passes them to GetDadosAplicacao, which
 * fills a DadosAplicacao by calling several other controllers. Each call is wrapped in SafeGet, so
 * a thrown exception yields a fallback value instead of failing the whole response. The circulars
 * flag, school name and avatar are always attempted. Class-dependent fields are filled only when
 * turmaId is present, and the menu views and billing flag only when tipoEnsino was also sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Nancy;
using ConsultaAlunos.Controllers.Admin.Conf;
using ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas;
using ConsultaAlunos.Controllers.Aluno;
using ConsultaAlunos.Controllers.Entidade;
using ConsultaAlunos.Models.Admin.Conf;
using static ConsultaAlunos.Models.Admin.Conf.Menus;
using InovarServices.Enumeracoes;

namespace ConsultaAlunos.Controllers
{
    public class DadosAplicacaoController : SecureNancyModule
    {
        public DadosAplicacaoController()
        {
            Get["api/aplicacao/dadosCabecalho"] = p =>
            {
                // An absent query value becomes null rather than 0, and that null is what gates
                // the later branches.
                int? turmaId = Request.Query["turmaId"].HasValue ? (int?)(int)Request.Query["turmaId"] : null;
                int? tipoEnsino = Request.Query["tipoEnsino"].HasValue ? (int?)(int)Request.Query["tipoEnsino"] : null;

                return Response.AsJson(GetDadosAplicacao(turmaId, tipoEnsino), HttpStatusCode.OK);
            };
        }

        internal DadosAplicacao GetDadosAplicacao(int? turmaId, int? tipoEnsinoRaw)
        {
            // A missing tipoEnsino defaults to 1 for the adenda and school-year lookups, but
            // tipoEnsinoRaw stays null, so the menu branch is skipped.
            TiposEnsino tipoEnsino = (TiposEnsino)(tipoEnsinoRaw ?? 1);
            var result = new DadosAplicacao
            {
                TemCirculares = SafeGet(() => new AppInfoController().GetTemCirculares(), false),
                NomeEscola    = SafeGet(() => new EscolaController().GetNomeEscola(), ""),
                Avatar        = SafeGet(() => GetAvatar(), (byte[])null)
            };

            if (turmaId != null)
            {
                result.UsaAdendas = SafeGet<bool?>(() => new AdendaController().TurmaUsaAdenda(turmaId.Value, tipoEnsino), null);
                result.Epocas    = SafeGet(() => new EpocasController().GetEpocas(), null);
                result.AnoLectivo = SafeGet(() => new AnoLectivoController().GetAnoLectivoActivo(tipoEnsino), null);

                if (tipoEnsinoRaw != null)
                {
                    result.ConfAluno = SafeGet(() => new MenusController().GetViews(), null);
                    // For example, tipoEnsino 2 gives "3211D075::2", and billing is queried only
                    // if a visible view has that id.
                    string menuIdFaturacao = "3211D075::" + (int)tipoEnsino;
                    if (result.ConfAluno != null && result.ConfAluno.Any(v => v.Visible && v.Id == menuIdFaturacao))
                    {
                        // TemFaturacao stays null when no matching menu is visible, and becomes
                        // false when the lookup throws.
                        result.TemFaturacao = SafeGet<bool?>(() => new AppInfoController().GetTemFaturacao(), false);
                    }
                }
            }

            return result;
        }

        private byte[] GetAvatar()
        {
            // The cast assumes the current user is a LoginController.Auth; if it fails, the
            // exception is caught by SafeGet and Avatar becomes null.
            LoginController.Auth utilizador = (LoginController.Auth)this.Context.CurrentUser;
            return new IdentificacaoController().GetAvatar(utilizador.AlunoId);
        }

        // Embrulho isolado: um GetXxx que rebente não invalida o resto da resposta.
        private static T SafeGet<T>(Func<T> compute, T fallback)
        {
            try { return compute(); }
            catch (Exception) { return fallback; }
        }
    }

    /// <summary>
    /// Nullable fields stay null whenever the branch that fills them did not run.
    /// </summary>
    internal class DadosAplicacao
    {
        public bool TemCirculares { get; set; }
        public bool? TemFaturacao { get; set; }
        public string NomeEscola { get; set; }
        public EpocasController.Epoca Epocas { get; set; }
        public List<View> ConfAluno { get; set; }
        public AnoLectivoController.AnoLectivo AnoLectivo { get; set; }
        public bool? UsaAdendas { get; set; }
        public byte[] Avatar { get; set; }
    }
}
