/*
 * Defines questionnaire data: QuestionarioBase holds sections of questions, each with answer
 * options and given answers, and three subclasses add their own fields. ValidateQuestionario walks
 * every question across all sections. It rejects the questionnaire at the first mandatory question
 * with no answers, or at the first type 6 question whose first answer fails IsOnlyNumeric. Answers
 * and options are kept as strings and ids, so nothing here checks that an answer matches an
 * offered option.
 */
using InovarMais.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Models
{
    /// <summary>
    /// Nivel and its text form NivelTxt are separate properties, and nothing here keeps them in
    /// step.
    /// </summary>
    public class QuestionarioRenovacao : QuestionarioBase
    {
        public int IDResposta
        {
            get; set;
        }

        public int Nivel
        {
            get; set;
        }

        public string NivelTxt { get; set; }
    }

    /// <summary>
    /// Inicio, Termo, Respondido and Disponivel are stored values; nothing in this type derives
    /// availability from the dates.
    /// </summary>
    public class QuestionarioGeneris : QuestionarioBase
    {
        public int IDResposta
        {
            get; set;
        }

        public DateTime Inicio
        {
            get; set;
        }
        public DateTime Termo
        {
            get; set;
        }
        public bool Respondido
        {
            get; set;
        }

        public bool Disponivel
        {
            get;set;
        }

        public bool Anonimo
        {
            get; set;
        }

        public string Aluno
        {
            get; set;
        }
        public string DisponivelInfo
        {
            get; set;
        }

    }

    public class QuestianarioMunicipio : QuestionarioBase
    { 
        public string nomeAluno { get; set; }
        public string numIdent { get; set; }
        public int idMatricula { get; set; }
    }

    public class QuestionarioBase
    {
        public string Nome
        {
            get; set;
        }

        public int anoLetivo { get; set; }
        public string ID
        {
            get; set;
        }
        public List<Seccoes> Seccoes
        {
            get; set;
        }
        public bool Readonly
        {
            get; set;
        }

        public int idAluno
        {
            get;set;
        }
        /// <summary>
        /// Seccoes and each section's Perguntas must be non-null, or enumerating the SelectMany
        /// throws. With no sections or no questions the result is true.
        /// </summary>
        public bool ValidateQuestionario()
        {
            var perguntas = Seccoes.SelectMany(x => x.Perguntas);
            foreach(Perguntas p in perguntas)
            {
                // A mandatory question with a null or empty answer list fails here whatever its
                // type, before the numeric check is reached.
                if(p.Obrigatoria)
                {
                    //obrigatória não respondida
                    if(p.Respostas == null || p.Respostas.Any() == false)
                    {
                        return false;
                    }
                }
                // Type 6 is treated as a numeric answer; a null or empty Respostas list on a
                // non-mandatory type 6 question counts as no answer.
                if(p.TipoResposta == 6)
                {
                    
                    // Only the first answer's Valor is inspected; later answers on the same
                    // question are ignored. The literal text "null" is let through like a blank
                    // answer.
                    var r = p.Respostas?.FirstOrDefault()?.Valor;
                    //Se alguma resposta é numerica e não é um numero, não é válida
                    if(!string.IsNullOrWhiteSpace(r) && r != "null" && r.IsOnlyNumeric() == false)
                    {
                        return false;
                    }
                }
            }
            // Reached only when no question failed either check.
            return true;
        }
    }


    public class Seccoes
    {
        public string Nome
        {
            get;set;
        }

        public List<Perguntas> Perguntas
        {
            get;set;
        }
    }

    public class Perguntas
    {
        public string ID
        {
            get;set;
        }
        public bool Obrigatoria
        {
            get; set;
        }

        public string Pergunta
        {
            get; set;
        }

        public int TipoResposta
        {
            get; set;
        }

        public List<OpcaoResposta> OpcoesResposta
        {
            get;set;
        }


        public List<Resposta> Respostas
        {
            get;set;
        }
    }

    public class OpcaoResposta
    {
      public string ID
        {
            get;set;
        }

        public string Valor { get; set; }
    }

    public class Resposta
    {
        public string IDResposta
        {
            get;set;
        }
        public string Valor
        {
            get;set;
        }
    }

}
