/*
 * Fills a questionnaire model's sections from a questionnaire definition and an optional set of
 * stored answers keyed by question ID. Sections and questions are emitted in ascending Ordem,
 * inactive questions are skipped, and sections left with no questions are dropped.
 */
using ConsultaAlunos.Models;
using InovarDal.QuestionariosCommonObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ConsultaAlunos.Controllers
{
    public static class QuestionariosExtensions
    {
        public static void FillPerguntasERespostas(this QuestionarioBase result, QQuestionario qPerguntas, QQuestionarioRespostas qRespostas)
        {
            result.Seccoes = new List<Seccoes>();
            // OrderBy is a stable sort, so sections that share an Ordem keep the order they have
            // in the definition.
            foreach (var qSeccao in qPerguntas.Seccoes.OrderBy(x => x.Ordem))
            {
                Seccoes s = new Seccoes();
                s.Nome = qSeccao.Nome;
                s.Perguntas = new List<Perguntas>();
                foreach (var qPergunta in qSeccao.Perguntas.OrderBy(x => x.Ordem))
                {
                    if (!qPergunta.Ativo) continue;
                    var p = new Perguntas();
                    p.ID = qPergunta.ID;
                    p.Obrigatoria = qPergunta.RespostaObrigatoria;
                    p.OpcoesResposta = new List<OpcaoResposta>();
                    p.Respostas = new List<Resposta>();
                    p.TipoResposta = (int)qPergunta.TipoDeResposta;
                    // Each "\r\n", lone "\r" or "\n" becomes " <br /> ". For example, "A\r\nB"
                    // becomes "A <br /> B".
                    string perguntaReplace = Regex.Replace(qPergunta.Texto, @"\r\n?|\n", " <br /> ");
                    p.Pergunta = perguntaReplace;

                    // When the answer set is null or empty, no lookup happens and every question
                    // starts with no answers.
                    if (qRespostas != null && qRespostas.Respostas.Any())
                    {
                        var listRespostas = new List<QResposta>();
                        if (qRespostas.Respostas.ContainsKey(p.ID))
                        {
                            listRespostas = qRespostas.Respostas[p.ID];
                        }
                        foreach (var r in listRespostas)
                        {
                            Resposta re = new Resposta();
                            re.IDResposta = r.ID;
                            re.Valor = r.ValorText;
                            p.Respostas.Add(re);
                        }
                    }

                    foreach (QOpcaoResposta opcao in qPergunta.OpcoesDeResposta)
                    {
                        var o = new OpcaoResposta();
                        o.ID = opcao.ID;
                        o.Valor = opcao.Valor;
                        p.OpcoesResposta.Add(o);
                    }
                    // The blank placeholder is added only when the question has neither options
                    // nor stored answers. A question with one saved answer therefore keeps exactly
                    // that answer.
                    if (!p.OpcoesResposta.Any() && !p.Respostas.Any())
                    {
                        if (p.TipoResposta != 2 && p.TipoResposta != 3)
                        {
                            p.Respostas.Add(new Resposta { IDResposta = "", Valor = "" });
                        }
                    }
                    s.Perguntas.Add(p);
                }
                // A section is kept only if at least one of its questions is active.
                if (s.Perguntas.Count != 0)
                {
                    result.Seccoes.Add(s);
                }
            }
        }
    }
}
