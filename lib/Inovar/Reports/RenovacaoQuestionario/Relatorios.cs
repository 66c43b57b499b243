/*
 * Describes the fields of two enrolment-renewal reports and prints one of them as a PDF with the
 * questionnaire appended. FormulaRenovacao holds the fields both forms share, and the nested
 * Formula of EB017M and of EB100 each add their own, so a report receives one object carrying
 * every field it shows. Print builds a fresh report, pushes the Input and then, unless a blank
 * print is asked for, the Formula through SetToReport. It then flattens the questionnaire into one
 * LinhaQuestionario per question, in section and question order, adds that list as a data source
 * and renders the PDF. EB100.SetFormula likewise withholds the formula for a blank print.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Reporting;
using InovarServices.MatriculaQuestionarios;

namespace Relatorios.Alunos
{
    /// <summary>Fields common to the enrolment-renewal forms: student, guardian changes and choices for next year.</summary>
    public abstract partial class FormulaRenovacao
    {
        public string Id { get; set; }
        /// <summary>
        /// The moral and religious education and the school-exit authorisation parts travel inside
        /// the main formula as their own Formula objects.
        /// </summary>
        public SubEducacaoMoralReligiosa.Formula EducacaoMoralReligiosa { get; set; }
        public SubAutorizacaoSaidaDaEscola.Formula AutorizacaoSaida { get; set; }
        public byte[] Foto { get; set; }
        public string Comentario { get; set; }
        public string NumProcesso { get; set; }
        public string Naturalidade { get; set; }
        public string ResidenciaAluno { get; set; }
        public string LocalidadeAluno { get; set; }
        public string CodigoPostal4 { get; set; }
        public string CodigoPostal3 { get; set; }
        public string TelefoneAluno { get; set; }
        public string TelemovelAluno { get; set; }
        public string Email { get; set; }
        public string NomeAluno { get; set; }
        public bool BoletimNoTitulo { get; set; }
        public string TituloObservacoes { get; set; }
        public string Observacoes { get; set; }
        public string TurmaAnterior { get; set; }
        public string AnoAnterior { get; set; }
        public string NumBI { get; set; }
        public string DataNascimento { get; set; }
        public string NomePai { get; set; }
        public string NomeMae { get; set; }
        public bool NEE { get; set; }
        public string NIF { get; set; }
        public string NISS { get; set; }
        public string LEI { get; set; }
        public string LEII { get; set; }
        public string NomeIrmao { get; set; }
        public string IdadeIrmao { get; set; }
        public string EscolaIrmao { get; set; }
        public string TituloTextoRodape { get; set; }
        public string TextoRodape { get; set; }
        public bool ApenasDadosAlunoEE { get; set; }
        public bool MostraConsentimentos { get; set; }
        public bool MostraEnquadramento { get; set; }
        public List<Profissional.SubLegenda.Legenda> LegendaEnquadramento { get; set; }
    }

    /// <summary>The EB017 renewal form of a basic-education student filled with the questionnaire answers.</summary>
    public partial class EB017M : RelatorioBase
    {
        /// <summary>
        /// Passes the report name "EB017M" to RelatorioBase; EB100 does the same with its own name.
        /// </summary>
        public EB017M() : base("EB017M") { }

        public partial class Formula : FormulaRenovacao
        {
            public bool Ingles { get; set; }
            public bool Frances { get; set; }
            public bool Espanhol { get; set; }
            public bool Alemao { get; set; }
            public string OfertaEscola { get; set; }
            public string AnoLectivo { get; set; }
            public string AnoLectivoSeguinte { get; set; }
            public string AnoSeguinte { get; set; }
            public bool SuprimeAutorizacaoSaidaEscola { get; set; }
            public bool SuprimeAEC { get; set; }
            public string DataValidade { get; set; }
            public bool MudarDeEscola { get; set; }
            public string NomeEscola1 { get; set; }
            public string NomeEscola2 { get; set; }
            public string NomeEscola3 { get; set; }
            public string NomeEscola4 { get; set; }
            public string NomeEscola5 { get; set; }
            public string AnoEscolariedadeIrmao { get; set; }
            public bool QuartoAno { get; set; }
            public bool SextoAno { get; set; }
            public bool OitavoAno { get; set; }
            public bool OpoCidAno { get; set; }
            public bool Vocacional { get; set; }
            public bool MostraAnoTurma { get; set; }
            public string Parentesco { get; set; }
            public string NomeEE { get; set; }
            public string TelefoneEE { get; set; }
            public string TelemovelEE { get; set; }
            public string DataNascimentoEE { get; set; }
            public string TipoDocumentoIdentificacaoEE { get; set; }
            public string NumeroDocumentoIdentificacaoEE { get; set; }
            public string NISSEE { get; set; }
            public string SNSEE { get; set; }
            public string EnquadramentoEE { get; set; }
            public string MoradaEE { get; set; }
            public List<Profissional.SubConsentimentos.Consentimento> ConsentimentosEE { get; set; }
        }
    }

    /// <summary>The EB100 renewal form of a 9th-year student choosing a secondary course.</summary>
    public partial class EB100 : RelatorioBase
    {
        public EB100() : base("EB100") { }

        /// <summary>Gives the report its fields; semDados prints the blank form (only the labels).</summary>
        public void SetFormula(Formula formula, bool semDados)
        {
            // With semDados true the formula is dropped as a whole, so none of its fields, the
            // shared FormulaRenovacao ones included, reach the report.
            if (!semDados) SetToReport(formula);
        }

        public partial class Formula : FormulaRenovacao
        {
            public string TituloExtra { get; set; }
            public string AnoLetivo { get; set; }
            public string AnoLetivoSeguinte { get; set; }
            public string DataValidadeBI { get; set; }
            public bool MostrarDadosAnoSeguinte { get; set; }
            public bool Transitou { get; set; }
            public string Escola1 { get; set; }
            public string Escola2 { get; set; }
            public string Escola3 { get; set; }
            public string Escola4 { get; set; }
            public string Escola5 { get; set; }
            public bool TemIrmaoNasEscolas { get; set; }
            public string AnoEscolaridadeIrmao { get; set; }
            public string Curso10Ano1 { get; set; }
            public string LinguaEstrangeira { get; set; }
            public string Disciplina1 { get; set; }
            public string Disciplina2 { get; set; }
            public string Disciplina3 { get; set; }
            public string EmailEncNovo { get; set; }
            public string ParentescoEncNovo { get; set; }
            public string NomeEncNovo { get; set; }
            public string MoradaNovaEncNovo { get; set; }
            public string MoradaAlunoNovo { get; set; }
            public string TelefoneEncNovo { get; set; }
            public string TelemovelEncNovo { get; set; }
            public string DataNascimentoEENovo { get; set; }
            public string TipoDocumentoIdentificacaoEENovo { get; set; }
            public string NumeroDocumentoIdentificacaoEENovo { get; set; }
            public string NISSEENovo { get; set; }
            public string SNSEENovo { get; set; }
            public string EnquadramentoEENovo { get; set; }
            public List<Profissional.SubConsentimentos.Consentimento> ConsentimentosEENovo { get; set; }
            public string TelefoneAlunoNovoAtualizacaoDados { get; set; }
            public string TelemovelAlunoNovoAtualizacaoDados { get; set; }
        }
    }
}

namespace InovarServices.EnsinoBasico.Impressao
{
    /// <summary>Prints the EB017M form: the print options, the filled fields and the questionnaire with the student's answers.</summary>
    public partial class EB017M
    {
        public partial class Input
        {
            /// <summary>
            /// Print hands this whole object to SetToReport before the formula, so Id and the print
            /// flags below reach the report as fields too.
            /// </summary>
            public string Id { get; set; }
            public List<int> AlunosId { get; set; }
            public int TurmaId { get; set; }
            public int AnoLetivo { get; set; }
            public bool BoletimNoTitulo { get; set; }
            public string Comentario { get; set; }
            public InovarMais.Core.Shared.DownloadContentType ContentType { get; set; }
            public bool MostraAnoSeguinte { get; set; }
            public string TextoRodape { get; set; }
            public string TituloTextoRodape { get; set; }
            public bool MudancaEscola { get; set; }
            public bool MostraAutorizacaoSaida { get; set; }
            public bool MostraAutorizacaoSaida_Acompanhado { get; set; }
            public bool MostraAutorizacaoSaida_Furos { get; set; }
            public bool MostraAutorizacaoSaida_HoraAlmoco { get; set; }
            public bool MostraAutorizacaoSaida_Intervalos { get; set; }
            public bool MostraAutorizacaoSaida_Livre { get; set; }
            public bool MostraAutorizacaoSaida_UltimoTempo { get; set; }
            public bool ApenasDadosDoAlunoEEncEdc { get; set; }
            /// <summary>
            /// A blank print: Print then skips the Formula and leaves every answer empty, whatever
            /// ComRespostasPreenchidas says.
            /// </summary>
            public bool ImpressaoSemDados { get; set; }
            /// <summary>
            /// Only asks for answers; they print only when ImpressaoSemDados is false and answer
            /// data is passed in.
            /// </summary>
            public bool ComRespostasPreenchidas { get; set; }
            public bool QuestionariosPaginaSeguinte { get; set; }
        }

        /// <summary>One printed question with the answers given (joined by "; ").</summary>
        public partial class LinhaQuestionario
        {
            /// <summary>
            /// Each row carries its section's name by itself, repeated for every question of that
            /// section.
            /// </summary>
            public string Seccao { get; set; }
            public string Pergunta { get; set; }
            /// <summary>
            /// The ValorText of the answers joined by "; ", or an empty string when there are none.
            /// </summary>
            public string Resposta { get; set; }
        }

        /// <summary>The form as PDF; without ComRespostasPreenchidas (or with ImpressaoSemDados) the questions print with no answers.</summary>
        public byte[] Print(Input input, MatriculaDadosExtra dados, MatriculaDadosExtraQuestionario questionario, Relatorios.Alunos.EB017M.Formula formula)
        {
            // A new report per call, so nothing from an earlier print carries over.
            var relatorio = new Relatorios.Alunos.EB017M();
            // Input and Formula share names such as Id, BoletimNoTitulo, Comentario, TextoRodape
            // and TituloTextoRodape; the formula is set second, after the input.
            relatorio.SetToReport(input);
            // A blank print skips the formula, leaving only the input's fields on the report.
            if (!input.ImpressaoSemDados) relatorio.SetToReport(formula);
            // Answers appear only when all three hold. For example, ComRespostasPreenchidas true,
            // ImpressaoSemDados false and dados null gives false, so every row prints with an
            // empty answer. The null check also keeps the loop from touching a null dados.
            var comRespostas = input.ComRespostasPreenchidas && !input.ImpressaoSemDados && dados != null;
            var linhas = new List<LinhaQuestionario>();
            // A null questionnaire becomes an empty list, so the report still gets a row source,
            // just an empty one, and renders.
            foreach (var seccao in questionario?.Seccoes ?? new List<QSeccao>())
            {
                foreach (var pergunta in seccao.Perguntas)
                {
                    // Short-circuit: when comRespostas is false TryGetValue never runs. A question
                    // with no entry in Respostas gets an empty list, so its row still prints with
                    // no answer.
                    var respostas = comRespostas && dados.Respostas.TryGetValue(pergunta.ID, out var r) ? r : new List<QResposta>();
                    // Two answers with ValorText "A" and "B" give "A; B"; one gives just its text
                    // and none gives ""; a null ValorText joins as an empty piece.
                    linhas.Add(new LinhaQuestionario { Seccao = seccao.Nome, Pergunta = pergunta.Texto, Resposta = string.Join("; ", respostas.Select(x => x.ValorText)) });
                }
            }
            // The rows are added as the report's data source after all fields are set.
            relatorio.AddSource(linhas);
            // Renders the filled report and returns the PDF as bytes.
            return relatorio.ToPDF();
        }
    }
}
