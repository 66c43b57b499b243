/*
 * Holds the data of the enrolment renewal form and hands it to the report. A caller builds a
 * Formula, or a FormulaComNotas when grades are to be printed, and sets its properties. It then
 * calls SetFormula on an EnrollmentForm, which passes the object to SetToReport once per copy.
 * FormulaComNotas adds a list of grade rows whose fields sit in LinhaDisciplina. Most of the
 * form's data is held as strings, including dates and grades.
 */
using System.Collections.Generic;
using InovarMais.Reporting;

namespace Relatorios.Alunos
{
    /// <summary>Enrolment renewal form of the secondary years, optionally with the student's grades (FormulaComNotas).</summary>
    public partial class EnrollmentForm : RelatorioBase
    {
        /// <summary>
        /// The report name is a fixed literal, so renaming the class does not change it.
        /// </summary>
        public EnrollmentForm() : base("EnrollmentForm") { }

        /// <summary>Fills the form; duasVias prints it twice (school's and family's copy).</summary>
        public void SetFormula(Formula formula, bool duasVias)
        {
            SetToReport(formula);
            // The same object is passed for the second copy, so it shows exactly the data of the
            // first.
            if (duasVias) SetToReport(formula);
        }

        public partial class Formula
        {
            public string Id { get; set; }
            public string TituloExtra { get; set; }
            /// <summary>
            /// Every bool on the form, such as this one and the Mostra and Suprime flags, is false
            /// unless the caller sets it.
            /// </summary>
            public bool BoletimNoTitulo { get; set; }
            public string Comentario { get; set; }
            public string Anoletivo { get; set; }
            public string AnoLetivoSeguinte { get; set; }
            public byte[] Foto { get; set; }
            public string NumProcesso { get; set; }
            public string NomeAluno { get; set; }
            public string DataNascimento { get; set; }
            public string Naturalidade { get; set; }
            public string NumBI { get; set; }
            public string DataValidade { get; set; }
            public string NIF { get; set; }
            public string NISS { get; set; }
            public string NomePai { get; set; }
            public string NomeMae { get; set; }
            public string ResidenciaAluno { get; set; }
            public string CodigoPostal4 { get; set; }
            public string CodigoPostal3 { get; set; }
            public string LocalidadeAluno { get; set; }
            public string TelefoneAluno { get; set; }
            public string TelemovelAluno { get; set; }
            public string Email { get; set; }
            public bool NEE { get; set; }
            public string NomeCurso { get; set; }
            public bool MostraAnoTurma { get; set; }
            public string AnoAnterior { get; set; }
            public string AnoSeguinte { get; set; }
            public string TurmaAnterior { get; set; }
            public bool SuprimeMoral { get; set; }
            public SubEducacaoMoralReligiosa.Formula EducacaoMoralReligiosa { get; set; }
            public bool MostraMudarTurma { get; set; }
            /// <summary>
            /// Up to five schools fit in these fixed slots; there is no list, so a sixth has no
            /// place.
            /// </summary>
            public string Escola1 { get; set; }
            public string Escola2 { get; set; }
            public string Escola3 { get; set; }
            public string Escola4 { get; set; }
            public string Escola5 { get; set; }
            /// <summary>
            /// Nothing ties this flag to the sibling fields below; the caller must fill them
            /// consistently.
            /// </summary>
            public bool TemIrmaoNasEscolas { get; set; }
            public string NomeIrmao { get; set; }
            public string AnoEscolaridadeIrmao { get; set; }
            public string IdadeIrmao { get; set; }
            public string EscolaIrmao { get; set; }
            public string ObservacaoDisciplinasDeEscolha { get; set; }
            public string TituloObservacoes { get; set; }
            public string Observacoes { get; set; }
            public string TituloTextoRodape { get; set; }
            public string TextoRodape { get; set; }
            public bool SuprimeAutorizacaoSaidaEscola { get; set; }
            public SubAutorizacaoSaidaDaEscola.Formula AutorizacaoSaida { get; set; }
            public bool MostraConsentimentos { get; set; }
            public bool MostraEnquadramento { get; set; }

            // Changes the guardian asked for (empty when unchanged).
            public string ParentescoEENovo { get; set; }
            public string NomeEENovo { get; set; }
            public string TelefoneEENovo { get; set; }
            public string TelemovelEENovo { get; set; }
            public string DataNascimentoEENovo { get; set; }
            public string TipoDocumentoIdentificacaoEENovo { get; set; }
            public string NumeroDocumentoIdentificacaoEENovo { get; set; }
            public string NISSEENovo { get; set; }
            public string SNSEENovo { get; set; }
            public string EnquadramentoEENovo { get; set; }
            /// <summary>
            /// Unlike Disciplinas, these two lists have no initializer and stay null until
            /// assigned, so readers must check them before iterating.
            /// </summary>
            public List<Relatorios.Profissional.SubLegenda.Legenda> LegendaEnquadramento { get; set; }
            public List<Relatorios.Profissional.SubConsentimentos.Consentimento> ConsentimentosEENovo { get; set; }
            public string MoradaEENovo { get; set; }
        }

        /// <summary>The form with the table of the student's grades per subject.</summary>
        public partial class FormulaComNotas : Formula
        {
            /// <summary>
            /// Starts as an empty list, so a form with no grade rows still has a non-null
            /// collection; callers add Disciplina rows to it.
            /// </summary>
            public List<Disciplina> Disciplinas { get; set; } = new List<Disciplina>();

            /// <summary>A grade row: subject name, grade of each year, exam and final grade.</summary>
            public partial class LinhaDisciplina
            {
                /// <summary>
                /// These names match the column aliases returned by
                /// DaHabilitacoesParaImpressaoNovaConsulta, which yields one row per subject.
                /// </summary>
                public string Disciplina { get; set; }
                /// <summary>
                /// Ano10, Ano11 and Ano12 hold the grades of school years 10, 11 and 12, which that
                /// query picks out with MAX(CASE WHEN AnoEscolar = ...).
                /// </summary>
                public string Ano10 { get; set; }
                public string Ano11 { get; set; }
                public string Ano12 { get; set; }
                public string Exame { get; set; }
                public string Final { get; set; }
            }

            // The row's fields come from LinhaDisciplina, as C# forbids a member named like its own class.
            public partial class Disciplina : LinhaDisciplina { }
        }
    }
}
