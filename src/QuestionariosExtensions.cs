/*
 * Converts a questionnaire definition and a user's stored answers into the client model on a
 * QuestionarioBase. It walks sections, then questions, and copies only active questions, together
 * with their answers (looked up by question ID) and their answer options. A question with neither
 * options nor answers gets one empty answer unless its type is 2 or 3. Sections left with no
 * questions are dropped, so Seccoes never holds an empty section.
 */
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos
{

    public static class QuestionariosExtensions
    {
        public static void FillPerguntasERespostas(this ConsultaAlunos.Models.QuestionarioBase result, InovarDal.QuestionariosCommonObjects.QQuestionario qPerguntas, InovarDal.QuestionariosCommonObjects.QQuestionarioRespostas qRespostas)
        {
            // Replaces any sections already on result rather than appending to them.
            result.Seccoes = new List<ConsultaAlunos.Models.Seccoes>();

            //percorre todas as secções
            foreach (InovarDal.QuestionariosCommonObjects.QSeccao s in qPerguntas.Seccoes)
            {
                var seccao = new ConsultaAlunos.Models.Seccoes
                {
                    Nome = s.Nome,
                    Perguntas = new List<ConsultaAlunos.Models.Perguntas>()
                };

                //percorre todas as perguntas
                foreach (var p in s.Perguntas)
                {
                    //só envia perguntas ativas
                    if (!p.Ativo)
                    {
                        // Inactive questions are left out entirely, with their answers and
                        // options.
                        continue;
                    }

                    var pergunta = new ConsultaAlunos.Models.Perguntas
                    {
                        ID = p.ID,
                        Obrigatoria = p.RespostaObrigatoria,
                        OpcoesResposta = new List<ConsultaAlunos.Models.OpcaoResposta>(),
                        Respostas = new List<ConsultaAlunos.Models.Resposta>(),
                        TipoResposta = (int)p.TipoDeResposta,
                        Pergunta = p.Texto
                    };

                    //percorre todas as respostas associadas a esta pergunta
                    if (qRespostas != null && qRespostas.Respostas.Any())
                    {
                        // Starts empty so that a question with no stored answers adds none;
                        // answers are only read when qRespostas exists and holds at least one
                        // entry.
                        var rr = new List<InovarDal.QuestionariosCommonObjects.QResposta>();
                        if (qRespostas.Respostas.ContainsKey(pergunta.ID))
                        {
                            rr = qRespostas.Respostas[pergunta.ID];
                        }

                        foreach (var r in rr)
                        {
                            var resposta = new ConsultaAlunos.Models.Resposta
                            {
                                IDResposta = r.ID,
                                Valor = r.ValorText
                            };

                            pergunta.Respostas.Add(resposta);
                        }
                    }

                    // Options are copied in definition order for every active question, whether or
                    // not it has answers.
                    foreach (var op in p.OpcoesDeResposta)
                    {
                        var opcao = new ConsultaAlunos.Models.OpcaoResposta
                        {
                            ID = op.ID,
                            Valor = op.Valor
                        };

                        pergunta.OpcoesResposta.Add(opcao);
                    }

                    //não tem opções e também não tem resposta
                    if (!pergunta.OpcoesResposta.Any() && !pergunta.Respostas.Any())
                    {
                        //não é ponto nem descritor - Adiciona resposta vazia
                        if (pergunta.TipoResposta != 2 && pergunta.TipoResposta != 3)
                        {
                            // Both fields are empty strings, giving the client one blank answer
                            // entry for this question.
                            pergunta.Respostas.Add(new ConsultaAlunos.Models.Resposta { IDResposta = "", Valor = "" });
                        }
                    }

                    //adiciona pergunta c/ ou sem respostas
                    seccao.Perguntas.Add(pergunta);
                }

                // só adiciona secção se tiver perguntas para responder.
                if (seccao.Perguntas.Count > 0)
                {
                    // Example: a section with three questions, all inactive, is skipped; if one of
                    // them were active, the section would be added with that single question.
                    result.Seccoes.Add(seccao);
                }
            }
        }
    }
}
