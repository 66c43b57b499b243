/*
 * Holds the data shapes that the print layouts are filled from, and thin report classes that feed
 * them. Construtor types carry header text, Configuracao types carry on/off switches, and Formula
 * types carry a row or a whole record; they only hold values and do no checking or formatting. The
 * CS classes derive from RelatorioBase with a fixed layout name. CS09 and CS11 hand their header
 * to the base constructor, CS08 keeps its header until SetToReport() is called, and CS14 passes
 * the timetable as a header and then adds its two lists and the signature as separate sources.
 */
using System.Collections.Generic;
using InovarMais.Reporting;

namespace Relatorios.Alunos
{
    /// <summary>The term results sheet (S016F): its header and settings.</summary>
    public static partial class S016F
    {
        /// <summary>Header of the term results sheet (S016F).</summary>
        public partial class Construtor
        {
            public string IDRelatorio { get; set; }
            public string CicloEnsino { get; set; }
            public string AnoLetivo { get; set; }
            public string Periodo { get; set; }
            public string Ano { get; set; }
            public string Turma { get; set; }
            public string NomeAluno { get; set; }
            public string MedidasApoio { get; set; }
            public string ApreciacaoGlobal { get; set; }
            public string TituloDocente { get; set; }
            public string Alineas { get; set; }
            /// <summary>
            /// S016F keeps the switch for the transition text in Configuracao.MostraTransita, while
            /// S15.Construtor carries the text and its switch together.
            /// </summary>
            public string Transita { get; set; }
        }

        public partial class Configuracao
        {
            /// <summary>
            /// CS09 adds these switches as a source separate from the header.
            /// </summary>
            public bool Intercalar { get; set; }
            public bool MostraTransita { get; set; }
        }
    }
}

namespace Relatorios.Alunos.S15
{
    /// <summary>Header of the assessment sheet sent to the guardian (S015F).</summary>
    public partial class Construtor
    {
        public string IDRelatorio { get; set; }
        public bool RelatorioS015F { get; set; }
        public string EncEducacao { get; set; }
        /// <summary>
        /// The address block of Morada, Localidade and CodPostal sits beside the MostraMorada flag
        /// below.
        /// </summary>
        public string Morada { get; set; }
        public string Localidade { get; set; }
        public string CodPostal { get; set; }
        public string CicloEnsino { get; set; }
        public string AnoLetivo { get; set; }
        public string TituloDocente { get; set; }
        public string Periodo { get; set; }
        public string Ano { get; set; }
        public string Turma { get; set; }
        public string NomeAluno { get; set; }
        public string NumProcesso { get; set; }
        public string Nivel { get; set; }
        public string MedidasApoio { get; set; }
        public string ApreciacaoGlobal { get; set; }
        public string Alineas { get; set; }
        public string Transita { get; set; }
        /// <summary>
        /// The switches live in this header type itself, so CS08 sends them as part of the header
        /// object.
        /// </summary>
        public bool MostraTransita { get; set; }
        public bool MostraMorada { get; set; }
    }
}

namespace Relatorios.Alunos.EB003
{
    /// <summary>Header of the term assessment by domains (EB003).</summary>
    public partial class Construtor
    {
        public string IDRelatorio { get; set; }
        public string Alineas { get; set; }
        public string Ano { get; set; }
        public string AnoLetivo { get; set; }
        public string ApreciacaoGlobal { get; set; }
        public string MedidasApoio { get; set; }
        public string NomeAluno { get; set; }
        public string Periodo { get; set; }
        public string TituloDocente { get; set; }
        public string Transita { get; set; }
        public string CicloEnsino { get; set; }
        public string Turma { get; set; }
    }

    public partial class Configuracao
    {
        /// <summary>
        /// Display switches for EB003; ValorSePDAFaltasZero is the only text setting among them.
        /// </summary>
        public bool DisciplinaNaMesmaPagina { get; set; }
        public bool Intercalar { get; set; }
        public bool MostraAvaliacaoGlobal { get; set; }
        public bool MostraAverbamento { get; set; }
        public bool MostraDominio { get; set; }
        public bool MostraNotaDominio { get; set; }
        public bool MostraTransita { get; set; }
        public string ValorSePDAFaltasZero { get; set; }
    }

    /// <summary>One line: a subject, its domain and parameter with their grades, and the lessons and absences.</summary>
    public partial class Formula
    {
        /// <summary>
        /// Grades are held as text and the lesson and absence counts as integers, so a grade can be
        /// blank while an unset count reads 0.
        /// </summary>
        public string Parametro { get; set; }
        public string Classif_Dominio { get; set; }
        public string Classificacao { get; set; }
        public string Classif_Disc { get; set; }
        public string Dominio { get; set; }
        public string SD1 { get; set; }
        public int AAssistidas { get; set; }
        public int ADadas { get; set; }
        public int FInjustificadas { get; set; }
        public int FJustificadas { get; set; }
        public string Disc1 { get; set; }
        public int APrevistas { get; set; }
        public int Total { get; set; }
    }
}

namespace Relatorios.Alunos.EB220
{
    /// <summary>The student identity sheet.</summary>
    public partial class Relatorio : RelatorioBase
    {
        /// <summary>
        /// Only the layout name is set; nothing in this class adds a Formula as a source.
        /// </summary>
        public Relatorio() : base("EB220") { }

        public partial class Formula
        {
            public string Ano { get; set; }
            public string AnoLetivo { get; set; }
            public string DataNascimento { get; set; }
            public string IDRelatorio { get; set; }
            public string Naturalidade { get; set; }
            public string NomeAluno { get; set; }
            public string NomeDocIdent { get; set; }
            public string NumeroDocIdent { get; set; }
            public string NomeMae { get; set; }
            public string NomePai { get; set; }
            /// <summary>
            /// Three separate flags, so more than one can be set at once.
            /// </summary>
            public bool IsProfissional { get; set; }
            public bool IsCEF { get; set; }
            public bool IsPre { get; set; }
        }
    }
}

namespace Relatorios.Profissional.P108
{
    /// <summary>Header of the vocational student record (P108).</summary>
    public partial class Construtor
    {
        /// <summary>
        /// CS11 takes this header at construction.
        /// </summary>
        public string NomeCurso { get; set; }
        public string AnoInicioFim { get; set; }
        public string NomeMod { get; set; }
    }

    public partial class Formula
    {
        /// <summary>
        /// Record fields come in pairs for the student and for the guardian (names ending in EE);
        /// the current and the next school year are separate text fields.
        /// </summary>
        public string AnoLetivo { get; set; }
        public string NumProcesso { get; set; }
        public string AnoLetivoCorrente { get; set; }
        public string AnoLetivoSeguinte { get; set; }
        public string EmailAluno { get; set; }
        public string LocalidadeAluno { get; set; }
        public string NomeAluno { get; set; }
        public string ResidenciaAluno { get; set; }
        public string TelefoneAluno { get; set; }
        public string TelemovelAluno { get; set; }
        public string Ano { get; set; }
        public string Turma { get; set; }
        public string EmailEE { get; set; }
        public string LocalidadeEE { get; set; }
        public string NomeEE { get; set; }
        public string ParentescoEE { get; set; }
        public string ResidenciaEE { get; set; }
        public string TelefoneEE { get; set; }
        public string TelemovelEE { get; set; }
        public string Observacoes { get; set; }
    }
}

namespace Relatorios.Common.SubHorario
{
    /// <summary>Whose signature closes the timetable.</summary>
    public enum Tipo { DiretorTurma, DiretorCurso, DiretorCursoEntidade }

    /// <summary>A row of the week grid: the time and each weekday's cell.</summary>
    public partial class DiaHorario
    {
        /// <summary>
        /// Time label of the row; the six cells after it run from Disciplina_2feira to
        /// Disciplina_Sabado.
        /// </summary>
        public string Horas { get; set; }
        public string Disciplina_2feira { get; set; }
        public string Disciplina_3feira { get; set; }
        public string Disciplina_4feira { get; set; }
        public string Disciplina_5feira { get; set; }
        public string Disciplina_6feira { get; set; }
        public string Disciplina_Sabado { get; set; }
    }
}

namespace Relatorios.Common.SubProfessoresDisciplinas
{
    public partial class DisciplinaProfessor
    {
        /// <summary>
        /// One subject paired with a teacher's name; CS14 adds a list of these as its own source.
        /// </summary>
        public string Disciplina { get; set; }
        public string Professor { get; set; }
    }
}

namespace Relatorios.Alunos.EB067_HLT_PR
{
    /// <summary>The week timetable of a student.</summary>
    public partial class Formula
    {
        public bool FromConsulta { get; set; }
        /// <summary>
        /// Numeric here, unlike the text process numbers of the other headers.
        /// </summary>
        public int NumProcesso { get; set; }
        public string Nome { get; set; }
        public string Turma { get; set; }
        public string DiretorTurma { get; set; }
        public string DataXToY { get; set; }
        public string AnoLetivo { get; set; }
        /// <summary>
        /// CS14 adds the grid rows and the subject list each as its own source, after the header.
        /// </summary>
        public List<Relatorios.Common.SubHorario.DiaHorario> Horario { get; set; }
        public List<Relatorios.Common.SubProfessoresDisciplinas.DisciplinaProfessor> ProfessoresDisciplinas { get; set; }
    }
}

namespace i9.relatorios.consulta
{
    /// <summary>Term results sheet (S016F layout).</summary>
    public partial class CS09 : RelatorioBase
    {
        /// <summary>
        /// The header goes to the base constructor, and the switches follow as a second source.
        /// </summary>
        public CS09(Relatorios.Alunos.S016F.Construtor construtor, Relatorios.Alunos.S016F.Configuracao configuracao) : base("CS09", construtor)
        {
            AddSource(configuracao);
        }
    }

    /// <summary>Assessment sheet with the guardian's address (S015F layout).</summary>
    public partial class CS08 : RelatorioBase
    {
        private readonly Relatorios.Alunos.S15.Construtor construtor;

        /// <summary>
        /// Unlike CS09 and CS11, this class only stores the header; it reaches the report when
        /// SetToReport() is called.
        /// </summary>
        public CS08(Relatorios.Alunos.S15.Construtor construtor) : base("CS08") { this.construtor = construtor; }

        /// <summary>Puts the header given at construction into the report.</summary>
        public void SetToReport() => SetToReport(construtor);
    }

    /// <summary>Vocational student record (P108 layout).</summary>
    public partial class CS11 : RelatorioBase
    {
        public CS11(Relatorios.Profissional.P108.Construtor construtor) : base("CS11", construtor) { }
    }

    /// <summary>Week timetable (EB067 layout).</summary>
    public partial class CS14 : RelatorioBase
    {
        /// <summary>
        /// Starts with only the layout name; all data arrives through SetToReport.
        /// </summary>
        public CS14() : base("CS14") { }

        /// <summary>The timetable, and who signs it (kind and title).</summary>
        public void SetToReport(Relatorios.Common.SubHorario.Tipo tipo, Relatorios.Alunos.EB067_HLT_PR.Formula formula, string tituloAssinatura)
        {
            // Sources are added in this order: the formula as header, the grid rows, the subject
            // and teacher pairs, then the signature.
            SetToReport(formula);
            AddSource(formula.Horario);
            AddSource(formula.ProfessoresDisciplinas);
            // The kind goes in as its enum name, e.g. Tipo.DiretorCurso gives "DiretorCurso", with
            // the title text beside it.
            AddSource(new { Assinatura = tipo.ToString(), Titulo = tituloAssinatura });
        }
    }
}
