/*
 * Three student report layouts (EB056, EB060, EB061) are built on RelatorioBase. Each has a nested
 * Construtor whose string properties fill the report header and a nested Configuracao of display
 * switches. Each constructor passes the report name and the Construtor to the base constructor,
 * then passes the Configuracao to SetToReport. Data rows reach the base through AddSource. EB056
 * first turns a subject table into an all-string table, putting placeholder texts where grades or
 * absences are empty, while every layout's overall assessment formulas go through unchanged. The
 * portal classes CS03, CS04 and CS15 only fix the report name.
 */
using System.Collections.Generic;
using System.Data;
using InovarMais.Reporting;
using Relatorios.Alunos.Enums;

namespace Relatorios.Alunos
{
    /// <summary>Term assessment sheet of a student with guardian's address (layout EB056).</summary>
    public partial class EB056 : RelatorioBase
    {
        public partial class Construtor
        {
            /// <summary>
            /// Every header value is a string, so the caller formats numbers, dates and addresses
            /// before setting them; a property left unset stays null.
            /// </summary>
            public string IDRelatorio { get; set; }
            public string Alineas { get; set; }
            public string Ano { get; set; }
            public string AnoLetivo { get; set; }
            public string ApreciacaoGlobal { get; set; }
            public string CicloEnsino { get; set; }
            public string CodigoPostalEE { get; set; }
            public string EncEducacao { get; set; }
            public string LocalidadeEE { get; set; }
            public string MedidasApoio { get; set; }
            public string MoradaEE { get; set; }
            public string Nivel { get; set; }
            public string NomeAluno { get; set; }
            public string NProcesso { get; set; }
            public string Periodo { get; set; }
            public string TituloDocente { get; set; }
            public string Turma { get; set; }
            public string Transita { get; set; }
        }

        public partial class Configuracao
        {
            /// <summary>
            /// These switches reach the report only through SetToReport in the constructor.
            /// </summary>
            public bool MostraTransita { get; set; }
            public bool Intercalar { get; set; }
            public bool MostraNotaDominio { get; set; }
            public bool MostraDominio { get; set; }
            public bool MostraAvaliacaoGlobal { get; set; }
            public bool DisciplinaNaMesmaPagina { get; set; }
            /// <summary>
            /// The one EB056 setting that is not a flag: a NumeroAluno enum value rather than a
            /// bool.
            /// </summary>
            public NumeroAluno NumeroAluno { get; set; }
            public bool MostraMorada { get; set; }
        }

        /// <summary>
        /// nome names the report, and the portal subclasses pass fixed names such as "CS04".
        /// SetToReport runs after the base constructor has received construtor.
        /// </summary>
        public EB056(string nome, Construtor construtor, Configuracao configuracao) : base(nome, construtor)
        {
            SetToReport(configuracao);
        }

        /// <summary>The subject rows; an empty grade prints semNota and an empty absence count semFaltas.</summary>
        public void AddSource(DataTable tabela, string semNota, string semFaltas)
        {
            // Reads from a copy, so the caller's table keeps its types and values.
            var copia = tabela.Copy();
            // Keeps the table name but types every column as string, so a numeric column can hold
            // placeholder text. For example, an empty Int32 cell in an absence column becomes the
            // semFaltas text, such as "-".
            var texto = new DataTable(copia.TableName);
            foreach (DataColumn c in copia.Columns) texto.Columns.Add(c.ColumnName, typeof(string));
            foreach (DataRow r in copia.Rows)
            {
                var novo = texto.NewRow();
                foreach (DataColumn c in copia.Columns)
                {
                    // DBNull and an empty string both end as "", so both get the placeholders
                    // below; a zero becomes "0" and is kept as it is.
                    var valor = r[c] == System.DBNull.Value ? "" : System.Convert.ToString(r[c]);
                    // Only the two grade columns take semNota. For example, a row with
                    // Classificacao DBNull and Classif_Dominio "3" prints semNota and "3". When
                    // semNota is itself "", the cell stays empty.
                    if (valor == "" && (c.ColumnName == "Classificacao" || c.ColumnName == "Classif_Dominio")) valor = semNota;
                    // Every column whose name starts with "F_" (case-sensitive) counts as an
                    // absence column, e.g. F_Justificadas. Grade columns never match, so the two
                    // replacements never overlap.
                    if (valor == "" && c.ColumnName.StartsWith("F_")) valor = semFaltas;
                    novo[c.ColumnName] = valor;
                }
                texto.Rows.Add(novo);
            }
            // The all-string table goes to the base AddSource; the original table is not passed
            // on.
            AddSource(texto);
        }

        /// <summary>The overall assessment parameters and their grades.</summary>
        public void AddSourceToAvaliacaoGlobal(List<ParametroAvaliacao.Formula> formulas) => AddSource(formulas);
    }

    /// <summary>Term assessment sheet of a student with lesson and absence totals (layout EB060).</summary>
    public partial class EB060 : RelatorioBase
    {
        public partial class Construtor
        {
            /// <summary>
            /// Besides EB056's header fields, this layout takes the lesson totals (A_) and absence
            /// totals (F_) as ready-made text.
            /// </summary>
            public string IDRelatorio { get; set; }
            public string A_Assistidas { get; set; }
            public string A_Dadas { get; set; }
            public string A_Previstas { get; set; }
            public string Alineas { get; set; }
            public string Ano { get; set; }
            public string AnoLetivo { get; set; }
            public string ApreciacaoGlobal { get; set; }
            public string CicloEnsino { get; set; }
            public string CodigoPostalEE { get; set; }
            public string EncEducacao { get; set; }
            public string F_Injustificadas { get; set; }
            public string F_Justificadas { get; set; }
            public string F_Total { get; set; }
            public string LocalidadeEE { get; set; }
            public string MedidasApoio { get; set; }
            public string MoradaEE { get; set; }
            public string Nivel { get; set; }
            public string NomeAluno { get; set; }
            public string NProcesso { get; set; }
            public string Periodo { get; set; }
            public string TituloDocente { get; set; }
            public string Turma { get; set; }
            public string Transita { get; set; }
        }

        public partial class Configuracao
        {
            /// <summary>
            /// Compared with EB056, this adds PreenchePDA and AlunoDoPre and has no NumeroAluno
            /// setting.
            /// </summary>
            public bool MostraTransita { get; set; }
            public bool Intercalar { get; set; }
            public bool PreenchePDA { get; set; }
            public bool MostraNotaDominio { get; set; }
            public bool MostraDominio { get; set; }
            public bool AlunoDoPre { get; set; }
            public bool MostraAvaliacaoGlobal { get; set; }
            public bool DisciplinaNaMesmaPagina { get; set; }
            public bool MostraMorada { get; set; }
        }

        public EB060(string nome, Construtor construtor, Configuracao configuracao) : base(nome, construtor)
        {
            SetToReport(configuracao);
        }

        /// <summary>
        /// The formulas list goes to the base AddSource as given, with no placeholder step.
        /// </summary>
        public void AddSourceToAvaliacaoGlobal(List<ParametroAvaliacao.Formula> formulas) => AddSource(formulas);
    }

    /// <summary>Term assessment sheet of a student counting lessons or school days (layout EB061).</summary>
    public partial class EB061 : RelatorioBase
    {
        public partial class Construtor
        {
            public string IDRelatorio { get; set; }
            public string EncEducacao { get; set; }
            /// <summary>
            /// The AulasOuDias values and the APrevistas/ADadas/AAssistidas values are separate
            /// properties; the caller sets each one it needs as text.
            /// </summary>
            public string AulasOuDias { get; set; }
            public string AulasOuDiasAssistidas { get; set; }
            public string AulasOuDiasDadas { get; set; }
            public string AulasOuDiasPrevistas { get; set; }
            public string MoradaEE { get; set; }
            public string LocalidadeEE { get; set; }
            public string CodigoPostalEE { get; set; }
            public string CicloEnsino { get; set; }
            public string Ano { get; set; }
            public string Turma { get; set; }
            public string AnoLetivo { get; set; }
            public string Periodo { get; set; }
            public string NomeAluno { get; set; }
            public string MedidasApoio { get; set; }
            public string ApreciacaoGlobal { get; set; }
            public string Alineas { get; set; }
            public string APrevistas { get; set; }
            public string ADadas { get; set; }
            public string AAssistidas { get; set; }
            public string FJustificadas { get; set; }
            public string FInjustificadas { get; set; }
            public string FTotal { get; set; }
            public string TituloDocente { get; set; }
        }

        public partial class Configuracao
        {
            /// <summary>
            /// Only four switches: none of the transition, domain or student-number options of
            /// EB056.
            /// </summary>
            public bool Intercalar { get; set; }
            public bool MostraAvaliacaoGlobal { get; set; }
            public bool DisciplinaNaMesmaPagina { get; set; }
            public bool MostraMorada { get; set; }
        }

        public EB061(string nome, Construtor construtor, Configuracao configuracao) : base(nome, construtor)
        {
            SetToReport(configuracao);
        }

        public void AddSourceToAvaliacaoGlobal(List<ParametroAvaliacao.Formula> formulas) => AddSource(formulas);
    }
}

namespace i9.relatorios.consulta
{
    using Relatorios.Alunos;

    /// <summary>The portal's term report on the EB060 layout.</summary>
    public partial class CS03 : EB060
    {
        /// <summary>
        /// Construtor and Configuracao here resolve to EB060's nested classes, which CS03 inherits;
        /// the name is always "CS03".
        /// </summary>
        public CS03(Construtor construtor, Configuracao configuracao) : base("CS03", construtor, configuracao) { }
    }

    /// <summary>The portal's term and interim reports on the EB056 layout.</summary>
    public partial class CS04 : EB056
    {
        /// <summary>
        /// As CS03, with EB056's nested classes and the name "CS04".
        /// </summary>
        public CS04(Construtor construtor, Configuracao configuracao) : base("CS04", construtor, configuracao) { }
    }

    /// <summary>The portal's term report on the EB061 layout.</summary>
    public partial class CS15 : EB061
    {
        /// <summary>
        /// As CS03, with EB061's nested classes and the name "CS15".
        /// </summary>
        public CS15(Construtor construtor, Configuracao configuracao) : base("CS15", construtor, configuracao) { }
    }
}
