/*
 * Exposes a student's renewal questionnaire. GET loads the questionnaire for a school year, plus
 * any saved answers, into a QuestionarioRenovacao model. POST binds a filled model, validates it,
 * converts the answers into a per-question dictionary and saves it through QRenovacaoService. Both
 * routes pass the student id and the current user to AllowedStudent.ByIdAluno before loading or
 * saving anything.
 */
using ConsultaAlunos.Models;
using InovarServices;
using Nancy;
using System.Collections.Generic;
using System.Linq;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Extensions;
using Nancy.ModelBinding;

namespace ConsultaAlunos.Controllers
{
    public class QuestionarioRenovacaoController : SecureNancyModule
    {
        public QuestionarioRenovacaoController() : base()
        {
            Get["api/questionario/rmat/{anoLetivo:int}/{idAluno:int}/"] = p =>
            {
                int anoLetivo = p.anoLetivo;
                int idAluno = p.idAluno;
                // The access check runs before any questionnaire data is read.
                AllowedStudent.ByIdAluno(idAluno, (UserIdentity)Context.CurrentUser);
                return GetQuestionario(anoLetivo, idAluno);
            };
            Post["api/questionario/rmat/saveQuestionario/"] = _ =>
            {
                var UserLogIn = (UserIdentity)Context.CurrentUser;
                // Bind fills the model from the request body, so idAluno here is the value the
                // client posted and is what the check below receives.
                QuestionarioRenovacao q = this.Bind();
                if (q == null)
                    return null;
                AllowedStudent.ByIdAluno(q.idAluno, UserLogIn);
                // The client receives the boolean outcome: false for missing parts or failed
                // validation, true after saving.
                return SaveQuestionario(q, UserLogIn.IdUser);
            };
        }

        private QuestionarioRenovacao GetQuestionario(int anoLetivo, int idAluno)
        {
            var service = new QRenovacaoService();
            var q = service.GetQuestionarioParaAluno(idAluno, anoLetivo);
            // There is no questionnaire for this student and year, so the route returns null.
            if (q == null) return null;
            int userid = ((UserIdentity)Context.CurrentUser).IdUser;
            // r is null when the student has not answered yet. GetModel then leaves IDResposta
            // unset.
            var r = service.GetResposta(q.ID, idAluno);
            return GetModel(q, r, idAluno);
        }

        private bool SaveQuestionario(QuestionarioRenovacao r, int idUser)
        {
            // Structural checks come before the model's own ValidateQuestionario, which relies on
            // Seccoes being present.
            if (r == null || r.ID == null || r.Seccoes == null) return false;
            if (!r.ValidateQuestionario())
            {
                return false;
            }
            var service = new QRenovacaoService();
            var qForm = new QRenovacaoResponse(r.idAluno, r.ID);
            Dictionary<string, List<QResposta>> dic = new Dictionary<string, List<QResposta>>();
            // Builds a dictionary keyed by question ID with the answers in posted order. If a
            // question ID repeats across sections, the later one overwrites the earlier.
            foreach (var s in r.Seccoes)
            {
                foreach (var p in s.Perguntas)
                {
                    List<QResposta> resps = new List<QResposta>();
                    foreach (var rs in p.Respostas)
                    {
                        QResposta resp = new QResposta();
                        resp.ID = rs.IDResposta;
                        // With an option id, the stored text comes from the matching
                        // OpcoesResposta entry, not from the posted Valor. If no option matches,
                        // ValorText stays unset but the id is still saved. Free-text answers take
                        // rs.Valor.
                        if (!string.IsNullOrEmpty(resp.ID)) // valor de escolha múltipla ser a paragem aqui
                        {
                            var opt = p.OpcoesResposta.FirstOrDefault(x => x.ID == resp.ID);
                            if (opt != null)
                            {
                                resp.ValorText = opt.Valor;
                            }
                        }
                        else
                        {
                            resp.ValorText = rs.Valor;
                        }
                        resps.Add(resp);

                    }
                    dic[p.ID] = resps;
                }
            }
            qForm.IDQuestionario = r.ID;
            qForm.Respostas = dic;
            // Reuses the response id the GET model supplied, so a resubmission refers to the
            // existing response record.
            qForm.Id = r.IDResposta;
            service.SaveResposta(qForm);
            return true;
        }

        /// <summary>
        /// Marked obsolete as an error, so any call fails to compile. The rules are: a mandatory
        /// question needs at least one answer, and an integer question's first answer must pass
        /// IsOnlyNumeric.
        /// </summary>
        [System.Obsolete("Usar a função própria do objecto Questionario",true)]
        private bool ValidateQuestionario(QuestionarioRenovacao r)
        {
            foreach (Perguntas p in r.Seccoes.SelectMany(x => x.Perguntas))
            {
                if (p.Obrigatoria)
                {
                    if (p.Respostas == null || !p.Respostas.Any()) return false;
                }
                if (p.TipoResposta == ((byte)QRenovacaoService.TipoResposta.Inteiro))
                {
                    if (!p.
                            Respostas
                            .First()
                            .Valor
                            .IsOnlyNumeric()) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// qRespostas may be null, and FillPerguntasERespostas receives it as is.
        /// </summary>
        private QuestionarioRenovacao GetModel(QRenovacao qPerguntas, QRenovacaoResponse qRespostas, int idAluno)
        {
            QuestionarioRenovacao model = new QuestionarioRenovacao();
            model.ID = qPerguntas.ID;
            model.Nome = qPerguntas.Titulo;
            model.idAluno = idAluno;
            if (qRespostas != null)
            {
                model.IDResposta = qRespostas.Id;
            }
            model.FillPerguntasERespostas(qPerguntas,qRespostas);
            return model;
        }

        /// <summary>
        /// Returns -1 when the context has no current user.
        /// </summary>
        private int GetUserID()
        {
            var u = (UserIdentity)Context.CurrentUser;
            if (u == null) return -1;
            return u.IdUser;
        }
    }
}
