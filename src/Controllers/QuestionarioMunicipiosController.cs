/*
 * Serves a GET route that builds one student's enrollment questionnaire for a school year, and a
 * POST route that stores the answers sent back. Both routes first pass the student ID and the
 * current user to AllowedStudent.ByIdAluno. The GET route builds a blank form from the active
 * questionnaire for the year's teaching level when no saved record exists. Otherwise it reloads
 * the questionnaire that the saved record points to and attaches the stored answers by question
 * ID. The POST route binds the same model and regroups its answers under those same question IDs
 * before handing them to PreMatriculaService.
 */
using ConsultaAlunos.Models;
using InovarDal;
using InovarDal.DALIDENT;
using InovarDal.QuestionariosCommonObjects;
using InovarServices;
using InovarServices.EnsinoBasico;
using InovarServices.GLOBAL_;
using InovarServices.MatriculaQuestionarios;
using Nancy.ModelBinding;
using System.Collections.Generic;
using AlunoService = InovarServices.GLOBAL_.AlunoService;

namespace ConsultaAlunos.Controllers
{
    public class QuestionarioMunicipiosController: SecureNancyModule
    {
        public QuestionarioMunicipiosController() 
        {
            Get["api/questionario/municipios/{idAluno:int}/{anoLetivo:int}/{idAno:int}"] = parameters =>
            {
                int idAluno = (int)parameters.idAluno;
                int anoLetivo = (int)parameters.anoLetivo;
                int idAno = (int)parameters.idAno;
                // The access check runs before any student data is read.
                AllowedStudent.ByIdAluno(idAluno, (UserIdentity)Context.CurrentUser);

                var identAluno = new AlunoService().LerIdentificacao(idAluno);
                // The school year ID is turned into its teaching level, which selects the active
                // questionnaire in the blank-form branch.
                NomeAnoEscolar noano = new NomeAnoEscolar(idAno);
                int idNivel = noano.Fk_NivelEnsino;
                // When extra enrollment data is not in use, the route returns null, not the empty
                // model that the later early exits return.
                if (!MatriculasDadosExtra_Service.UsaDadosExtra())
                    return null;

                // If no questionnaire is found, this model is returned with every field at its
                // default.
                var result = new QuestianarioMunicipio();
                MatriculaDadosExtra m = MatriculasDadosExtra_Service.GetRegisto(idAluno, anoLetivo);
                // A null record means no answers are saved for this student and year, so a blank
                // form is built from the currently active questionnaire.
                if (m == null )
                {
                    var qquestionario = Matricula_QuestionarioService.LoadAtivo((NivelEnsino)idNivel, anoLetivo);
                    if (qquestionario == null)
                    {
                        return result;
                    }
                    result.anoLetivo = anoLetivo;
                    result.idAluno = idAluno;
                    result.nomeAluno = identAluno.Nome;
                    result.numIdent = identAluno.OutroDocIdent;
                    result.ID = qquestionario.ID;
                    result.Seccoes = new List<Seccoes>();
                    foreach (var qSeccao in qquestionario.Seccoes)
                    {
                        Seccoes s = new Seccoes();
                        s.Nome = qSeccao.Nome;
                        s.Perguntas = new List<Perguntas>();
                        foreach (var qPergunta in qSeccao.Perguntas)
                        {
                            // Inactive questions are left out, so a later save carries no answers
                            // for them.
                            if (!qPergunta.Ativo) continue;
                            var p = new Perguntas();
                            p.ID = qPergunta.ID;
                            p.Obrigatoria = qPergunta.RespostaObrigatoria;
                            p.OpcoesResposta = new List<OpcaoResposta>();
                            p.Respostas = new List<Resposta>();
                            p.TipoResposta = (int)qPergunta.TipoDeResposta;
                            p.Pergunta = qPergunta.Texto;
                            foreach (QOpcaoResposta opcao in qPergunta.OpcoesDeResposta)
                            {
                                var o = new OpcaoResposta();
                                o.ID = opcao.ID;
                                o.Valor = opcao.Valor;
                                p.OpcoesResposta.Add(o);
                            }
                            // Inserir resposta vazia, para poder colocar a text ou outra cena
                            if (p.TipoResposta != 2 && p.TipoResposta != 3)
                            {
                                // In this branch the placeholder is added however many options the
                                // question has. For example, a type 1 question with three options
                                // still gets one blank answer.
                                p.Respostas.Add(new Resposta { IDResposta = "",Valor = ""});
                            }
                            
                            s.Perguntas.Add(p);
                        }
                        result.Seccoes.Add(s);
                    }
                }
                else
                {
                    // The record's own questionnaire ID is used rather than the active one, so
                    // stored answers are matched to the questions they were given for.
                    var mq = Matricula_QuestionarioService.LoadByID(m.IDQuestionario);
                    if (mq == null)
                    {
                        return result;
                    }
                    result.anoLetivo = anoLetivo;
                    result.idAluno = idAluno;
                    result.nomeAluno = identAluno.Nome;
                    result.numIdent = identAluno.OutroDocIdent;
                    result.ID = mq.ID;
                    result.Seccoes = new List<Seccoes>();
                    foreach (var qSeccao in mq.Seccoes)
                    {
                        Seccoes s = new Seccoes();
                        s.Nome = qSeccao.Nome;
                        s.Perguntas = new List<Perguntas>();
                        foreach (var qPergunta in qSeccao.Perguntas)
                        {
                            if (!qPergunta.Ativo) continue;
                            var p = new Perguntas();
                            p.ID = qPergunta.ID;
                            p.Obrigatoria = qPergunta.RespostaObrigatoria;
                            p.OpcoesResposta = new List<OpcaoResposta>();
                            p.Respostas =  new List<Resposta>();
                            p.TipoResposta = (int)qPergunta.TipoDeResposta;
                            p.Pergunta = qPergunta.Texto;
                            var listRespostas = new List<QResposta>();
                            // A question with no stored entry keeps an empty answer list.
                            if (m.Respostas.ContainsKey(p.ID))
                            {
                                listRespostas = m.Respostas[p.ID];
                            }
                            foreach (var r in listRespostas)
                            {
                                Resposta re = new Resposta();
                                re.IDResposta = r.ID;
                                re.Valor = r.ValorText;
                                p.Respostas.Add(re);
                            }
                            foreach (QOpcaoResposta opcao in qPergunta.OpcoesDeResposta)
                            {
                                var o = new OpcaoResposta();
                                o.ID = opcao.ID;
                                o.Valor = opcao.Valor;
                                p.OpcoesResposta.Add(o);
                            }
                            // Stored answers stay in the list and the blank placeholder is
                            // appended after them. For example, a question with no options, type 1
                            // and one saved answer ends up with two entries.
                            if (p.OpcoesResposta.Count == 0)
                            {
                                if (p.TipoResposta != 2 && p.TipoResposta != 3)
                                {
                                    p.Respostas.Add(new Resposta { IDResposta = "", Valor = "" });
                                }
                            }
                            s.Perguntas.Add(p);
                        }
                        // Sections whose questions are all inactive are dropped here.
                        if (s.Perguntas.Count != 0)
                        {
                            result.Seccoes.Add(s);
                        }
                    }
                }
                return result;
            };

            Post["api/questionario/municipios/saveQuestionario/"] = _ =>
            {
                var r = this.Bind<QuestianarioMunicipio>();
                // A body without an ID or sections is rejected before the access check is made.
                if (r == null || r.ID == null || r.Seccoes == null)
                {
                    return false;
                }

                // The student ID checked here comes from the posted body.
                AllowedStudent.ByIdAluno(r.idAluno, (UserIdentity)Context.CurrentUser);
                return AnaliseStuffMunicipio(r);

            };
        }
        /// <summary>
        /// Copies every posted answer into a new extra-data record for the student, year and
        /// questionnaire from the body, then saves it together with the posted name and identity
        /// number. It always returns true once the save call returns.
        /// </summary>
        private bool AnaliseStuffMunicipio(QuestianarioMunicipio r)
        {
            MatriculaDadosExtra m = new MatriculaDadosExtra(r.idAluno, r.anoLetivo, r.ID);

            var Respostas = new Dictionary<string, List<QResposta>>();
            foreach (var s in r.Seccoes)
            {
                foreach (var p in s.Perguntas)
                {
                    var respotasAux = new List<QResposta>();
                    foreach (var resposta in p.Respostas)
                    {
                        var q = new QResposta();
                        q.ID = resposta.IDResposta;
                        q.ValorText = resposta.Valor;
                        respotasAux.Add(q);
                    }
                    // Assigning through the indexer means that if two sections post the same
                    // question ID, the later one replaces the earlier one.
                    Respostas[p.ID] = respotasAux;

                }
            }
            m.IDQuestionario = r.ID;
            m.Respostas = Respostas;

            PreMatriculaService.SavePreMatricula(r.idAluno, r.anoLetivo, r.nomeAluno, r.numIdent, m);
            return true;
        }
    }
}
