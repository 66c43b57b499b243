/*
 * Reads a student's qualification records from the basic database and shapes them into DTOs, one
 * kind per level. RegistoHabilitacao.Ler picks the highest-keyed Habilitacao row of the asked
 * levels and loads that row's HabilitacaoNota marks, grouped by subject. It also keeps the latest
 * school year seen for each grade. AlunoService and CEF_4eCFC copy this data into their DTOs
 * through PreencheAnos or PreencheCEF. The secondary record instead takes its marks and years from
 * ClassificacaoSecundario. UtilService holds the CEF mark formulas, each rounded to one decimal,
 * and DaListaPercurso merges a student's steps from the basic, vocational and recurrent databases.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.Enumeracoes;

namespace InovarServices.DALDTOs
{
    /// <summary>A subject of a qualification record: its final mark per school year (text as recorded) and its exam.</summary>
    public partial class DTONotaHabilitacao
    {
        /// <summary>
        /// Maps school grade (AnoEscolar) to the mark text. The value is null when the row's Nota
        /// is not a string, and a later row for the same grade overwrites an earlier one.
        /// </summary>
        internal readonly Dictionary<int, string> Notas = new Dictionary<int, string>();
        /// <summary>
        /// Returns "" both for a missing grade and for a null entry, so the NotaN_Ano properties
        /// never return null.
        /// </summary>
        private string Nota(int ano) => Notas.TryGetValue(ano, out var nota) ? nota ?? "" : "";

        public string Nome_Disciplina { get; set; }
        public string Nota4_Ano => Nota(4);
        public string Nota5_Ano => Nota(5);
        public string Nota6_Ano => Nota(6);
        public string Nota7_Ano => Nota(7);
        public string Nota8_Ano => Nota(8);
        public string Nota9_Ano => Nota(9);
        public string Nota10_Ano => Nota(10);
        public string Nota11_Ano => Nota(11);
        public string Nota12_Ano => Nota(12);
        /// <summary>
        /// Set only from a non-empty Exame; the last such row in query order wins, and it stays
        /// null when there is none.
        /// </summary>
        public string Nota_Exame { get; set; }
    }

    /// <summary>A secondary subject: also its type (TipoDisciplina), internal mark (CIF), final mark and the year it was concluded.</summary>
    public partial class DTONotaHabilitacaoSecundario : DTONotaHabilitacao
    {
        public int Fk_TipoDisciplina { get; set; }
        /// <summary>
        /// Keeps the last non-zero CIF in school-year order; 0 when every row had 0.
        /// </summary>
        public int CIF { get; set; }
        /// <summary>
        /// NotaFinal and Conclusao are set together from the last row with a non-empty Final;
        /// Conclusao is that row's AnoLectivo as text, e.g. "2020".
        /// </summary>
        public string NotaFinal { get; set; }
        public string Conclusao { get; set; }
        /// <summary>Concluded as an external student.</summary>
        public bool externo { get; set; }
    }

    /// <summary>A subject of a CEF course: its marks as numbers (0 when none or not a number).</summary>
    public partial class DTONotaHabilitacaoCEF
    {
        /// <summary>
        /// Every property reads through this wrapped subject, so it must be set before any of them
        /// is read; NotasCEF sets it without copying the subject.
        /// </summary>
        internal DTONotaHabilitacao Origem;
        /// <summary>
        /// "15" gives 15, while "" or any text that is not a whole number gives 0.
        /// </summary>
        private int N(string nota) => int.TryParse(nota, out var n) ? n : 0;

        public string NomeDisciplina => Origem.Nome_Disciplina;
        public int Nota8Ano => N(Origem.Nota8_Ano);
        public int Nota9Ano => N(Origem.Nota9_Ano);
        public int Nota11Ano => N(Origem.Nota11_Ano);
        public int Nota12Ano => N(Origem.Nota12_Ano);
        public int NotaExame => N(Origem.Nota_Exame);
    }

    /// <summary>The school year (its first calendar year, and as "2019/2020") each school grade of a record was done in.</summary>
    public abstract partial class DTOHabilitacaoAnos
    {
        /// <summary>
        /// Maps school grade to the first calendar year of its school year. PreencheAnos assigns
        /// RegistoHabilitacao's dictionary itself, so both objects share it.
        /// </summary>
        internal Dictionary<int, int> Anos = new Dictionary<int, int>();
        /// <summary>
        /// A missing grade or a year of 0 gives "".
        /// </summary>
        protected string Ano(int ano) => Anos.TryGetValue(ano, out var a) && a > 0 ? a.ToString() : "";
        /// <summary>
        /// 2019 gives "2019/2020"; a missing grade or 0 gives "".
        /// </summary>
        protected string Texto(int ano) => Anos.TryGetValue(ano, out var a) && a > 0 ? a + "/" + (a + 1) : "";

        /// <summary>
        /// The joined Curso.Nome (NomeCurso); "" when the record has no course or no record was
        /// found.
        /// </summary>
        public string Nome_Curriculo { get; set; }
    }

    public partial class DTOHabilitacoes1Ciclo : DTOHabilitacaoAnos
    {
        /// <summary>
        /// Each grade's year comes from the record's marks, so a grade without marks reads "".
        /// </summary>
        public string AnoLectivo_1 => Ano(1);
        public string AnoLectivo_2 => Ano(2);
        public string AnoLectivo_3 => Ano(3);
        public string AnoLectivo_4 => Ano(4);
        public string AnoLectivo1_Texto => Texto(1);
        public string AnoLectivo2_Texto => Texto(2);
        public string AnoLectivo3_Texto => Texto(3);
        public string AnoLectivo4_Texto => Texto(4);
        /// <summary>
        /// Callers assign RegistoHabilitacao.Disciplinas itself, so the same subject objects are
        /// shared.
        /// </summary>
        public List<DTONotaHabilitacao> Lista_Notas { get; set; } = new List<DTONotaHabilitacao>();
    }

    public partial class DTOHabilitacoes2Ciclo : DTOHabilitacaoAnos
    {
        public string AnoLectivo5_Ano => Ano(5);
        public string AnoLectivo6_Ano => Ano(6);
        public string AnoLectivo5Ano_Texto => Texto(5);
        public string AnoLectivo6Ano_Texto => Texto(6);
        public List<DTONotaHabilitacao> Lista_Notas { get; set; } = new List<DTONotaHabilitacao>();
    }

    public partial class DTOHabilitacoes3Ciclo : DTOHabilitacaoAnos
    {
        public string AnoLectivo7_Ano => Ano(7);
        public string AnoLectivo8_Ano => Ano(8);
        public string AnoLectivo9_Ano => Ano(9);
        public string AnoLectivo7Ano_Texto => Texto(7);
        public string AnoLectivo8Ano_Texto => Texto(8);
        public string AnoLectivo9Ano_Texto => Texto(9);
        public string Data_Diploma { get; set; }
        public string Livro { get; set; }
        public string Folha { get; set; }
        /// <summary>
        /// Read from the NotaMedia column; 0 when that column is null or no record exists.
        /// </summary>
        public double Nota_Media { get; set; }
        public List<DTONotaHabilitacao> Lista_Notas { get; set; } = new List<DTONotaHabilitacao>();
    }

    public partial class DTOHabilitacoesSecundario : DTOHabilitacaoAnos
    {
        public string AnoLectivo10_Ano => Ano(10);
        public string AnoLectivo11_Ano => Ano(11);
        public string AnoLectivo12_Ano => Ano(12);
        public string AnoLectivo10Ano_Texto => Texto(10);
        public string AnoLectivo11Ano_Texto => Texto(11);
        public string AnoLectivo12Ano_Texto => Texto(12);
        /// <summary>
        /// Holds the asked course id even when no Habilitacao row matched.
        /// </summary>
        public int FK_Curriculo { get; set; }
        public string Data_Diploma { get; set; }
        public string Livro { get; set; }
        public string Folha { get; set; }
        /// <summary>
        /// The four averages come from the columns of the same names; each is 0 when null or when
        /// there is no record.
        /// </summary>
        public double NotaMediaSemEF { get; set; }
        public double Nota_MediaComEF { get; set; }
        public double NotaMediaAcessoSemEF { get; set; }
        public double NotaMediaAcessoComEF { get; set; }
        /// <summary>Under the curricular autonomy and flexibility project (PAFC).</summary>
        public bool PAFC { get; set; }
        /// <summary>The mark of the artistic aptitude test (PAT/PAA).</summary>
        public string PAT { get; set; }
        /// <summary>
        /// Built from ClassificacaoSecundario rows, not from HabilitacaoNota.
        /// </summary>
        public List<DTONotaHabilitacaoSecundario> Lista_Notas { get; set; } = new List<DTONotaHabilitacaoSecundario>();
    }

    /// <summary>A CEF course record: its components' averages, the work placement (ECT) and final test (PAF) marks, and its dates.</summary>
    public abstract partial class DTOHabilitacaoCEF
    {
        public string NomeCurso { get; set; }
        public double MediaSociocultural { get; set; }
        public double MediaCientifica { get; set; }
        public double MediaTecnologica { get; set; }
        /// <summary>
        /// ECT and PAF are the record's columns as numbers; 0 when null.
        /// </summary>
        public double ECT { get; set; }
        public double PAF { get; set; }
        /// <summary>dd/MM/yyyy; empty when not concluded.</summary>
        public string DataConclusao { get; set; }
        /// <summary>
        /// Same dd/MM/yyyy format as DataConclusao; "" when not a date.
        /// </summary>
        public string DataDiploma { get; set; }
    }

    public partial class DTOHabilitacoes2CicloCEF : DTOHabilitacaoCEF
    {
        public List<DTONotaHabilitacao> Lista_Notas { get; set; } = new List<DTONotaHabilitacao>();
    }

    public partial class DTOHabilitacoes3CicloCEF : DTOHabilitacaoCEF
    {
        public List<DTONotaHabilitacaoCEF> Lista_Notas { get; set; } = new List<DTONotaHabilitacaoCEF>();
    }

    /// <summary>A CEF course of type 5 or 6.</summary>
    public partial class DTOHabilitacoesCEFTipo5e6 : DTOHabilitacaoCEF
    {
        public List<DTONotaHabilitacaoCEF> Lista_Notas { get; set; } = new List<DTONotaHabilitacaoCEF>();
    }
}

namespace InovarServices.EnsinoBasico.Habilitacao.DTO
{
    public partial class CEF_4eCFC : DTOHabilitacaoCEF
    {
        /// <summary>
        /// Exposes the same value as NomeCurso under another name.
        /// </summary>
        public string Curso => NomeCurso;
        public List<DTONotaHabilitacaoCFC> Disciplinas { get; set; } = new List<DTONotaHabilitacaoCFC>();
    }

    /// <summary>A subject of a type 4 or CFC course: one mark and the exam, as numbers.</summary>
    public partial class DTONotaHabilitacaoCFC
    {
        public string Disciplina { get; set; }
        public int Nota { get; set; }
        public int NotaExame { get; set; }
    }
}

namespace InovarServices.EnsinoBasico.Habilitacao
{
    /// <summary>The record of a CEF course of type 4 or a complementary training course (CFC).</summary>
    public partial class CEF_4eCFC
    {
        /// <param name="idCurso">0 for the student's latest such record.</param>
        /// <param name="apenasConcluidas">Only a concluded record.</param>
        public DTO.CEF_4eCFC GetHabilitation(int alunoId, int idCurso, bool apenasConcluidas)
        {
            // Two levels are passed, so this takes the highest-keyed record of either level.
            var registo = RegistoHabilitacao.Ler(alunoId, idCurso, apenasConcluidas, NivelEnsino._CEF4, NivelEnsino._CEFCFC);
            // With no record found, every average is 0 and both dates are "".
            var hab = registo.PreencheCEF(new DTO.CEF_4eCFC());
            int N(string nota) => int.TryParse(nota, out var n) ? n : 0;
            // Each subject's Nota is the mark of its highest recorded grade. E.g. grade 8 "12" and
            // grade 9 "14" give 14; no marks gives FirstOrDefault null, and N turns that into 0.
            hab.Disciplinas = registo.Disciplinas.Select(x => new DTO.DTONotaHabilitacaoCFC
            {
                Disciplina = x.Nome_Disciplina,
                Nota = N(x.Notas.OrderByDescending(n => n.Key).Select(n => n.Value).FirstOrDefault()),
                NotaExame = N(x.Nota_Exame),
            }).ToList();
            return hab;
        }
    }

    /// <summary>
    /// A qualification record of the basic database: its Habilitacao row (by level, the latest first), its subjects' marks
    /// (HabilitacaoNota, one row a subject and school grade) and the school year each grade was done in.
    /// </summary>
    internal class RegistoHabilitacao
    {
        /// <summary>
        /// Null when no record matched; Texto, Numero and Data then return "", 0 and "".
        /// </summary>
        internal DataRow Dados;
        /// <summary>
        /// One entry per subject, in Disciplina.Ordem and then name order.
        /// </summary>
        internal List<DTONotaHabilitacao> Disciplinas = new List<DTONotaHabilitacao>();
        /// <summary>
        /// Maps grade to the latest AnoLectivo among the record's marks for that grade.
        /// </summary>
        internal Dictionary<int, int> Anos = new Dictionary<int, int>();

        /// <summary>
        /// Matches niveis with ANY. An idCurso of 0 accepts any course, and apenasConcluidas
        /// requires a DataConclusao.
        /// </summary>
        internal static RegistoHabilitacao Ler(int alunoId, int idCurso, bool apenasConcluidas, params NivelEnsino[] niveis)
        {
            var registo = new RegistoHabilitacao();
            // Takes the row with the highest Pk_Habilitacao as the student's record; at most one
            // row comes back.
            var rows = Sql.Q(BdItem.basico,
                "SELECT h.*, c.Nome AS NomeCurso FROM Habilitacao h LEFT JOIN Curso c ON c.Pk_Curso = h.Fk_Curso " +
                "WHERE h.Fk_Aluno = @p0 AND h.Nivel = ANY(@p1) AND (@p2 = 0 OR h.Fk_Curso = @p2) AND (NOT @p3 OR h.DataConclusao IS NOT NULL) " +
                "ORDER BY h.Pk_Habilitacao DESC LIMIT 1", alunoId, niveis.Select(n => (int)n).ToArray(), idCurso, apenasConcluidas);
            // Returns an empty record instead of null, so callers can fill DTOs without checks.
            if (rows.Rows.Count == 0) return registo;
            registo.Dados = rows.Rows[0];
            var notas = Sql.Q(BdItem.basico,
                "SELECT n.Fk_Disciplina, d.NomeExtenso, n.AnoEscolar, n.AnoLectivo, n.Nota, n.Exame FROM HabilitacaoNota n JOIN Disciplina d ON d.Pk_Disciplina = n.Fk_Disciplina " +
                "WHERE n.Fk_Habilitacao = @p0 ORDER BY d.Ordem, d.NomeExtenso, n.Fk_Disciplina, n.AnoEscolar", registo.Dados["Pk_Habilitacao"]);
            // LINQ GroupBy keeps groups in order of first appearance, so subjects follow the ORDER
            // BY, and each group's rows stay in AnoEscolar order.
            foreach (var disciplina in notas.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["Fk_Disciplina"])))
            {
                var nota = new DTONotaHabilitacao { Nome_Disciplina = disciplina.First()["NomeExtenso"] as string ?? "" };
                foreach (var r in disciplina)
                {
                    // A second row for the same grade overwrites the first.
                    nota.Notas[Convert.ToInt32(r["AnoEscolar"])] = r["Nota"] as string;
                    // The last non-empty exam in grade order wins.
                    if (!string.IsNullOrEmpty(r["Exame"] as string)) nota.Nota_Exame = (string)r["Exame"];
                    var ano = Convert.ToInt32(r["AnoEscolar"]);
                    // E.g. two grade 9 rows from 2018 and 2019 leave Anos[9] = 2019.
                    registo.Anos[ano] = Math.Max(registo.Anos.TryGetValue(ano, out var a) ? a : 0, Convert.ToInt32(r["AnoLectivo"]));
                }
                registo.Disciplinas.Add(nota);
            }
            return registo;
        }

        /// <summary>
        /// Converts the column to text; a null record or DBNull gives "".
        /// </summary>
        internal string Texto(string coluna) => Dados == null || Dados[coluna] is DBNull ? "" : Convert.ToString(Dados[coluna]);
        /// <summary>
        /// A null record or DBNull gives 0.
        /// </summary>
        internal double Numero(string coluna) => Dados == null || Dados[coluna] is DBNull ? 0 : Convert.ToDouble(Dados[coluna]);
        /// <summary>
        /// Only DateTime values are formatted, with the invariant culture: 15 July 2020 gives
        /// "15/07/2020". Anything else gives "".
        /// </summary>
        internal string Data(string coluna) => Dados != null && Dados[coluna] is DateTime d ? d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : "";

        internal T PreencheAnos<T>(T dto) where T : DTOHabilitacaoAnos
        {
            // Assigns the dictionary by reference rather than copying it.
            dto.Anos = Anos;
            dto.Nome_Curriculo = Texto("NomeCurso");
            return dto;
        }

        internal T PreencheCEF<T>(T dto) where T : DTOHabilitacaoCEF
        {
            dto.NomeCurso = Texto("NomeCurso");
            dto.MediaSociocultural = Numero("MediaSociocultural");
            dto.MediaCientifica = Numero("MediaCientifica");
            dto.MediaTecnologica = Numero("MediaTecnologica");
            dto.ECT = Numero("ECT");
            dto.PAF = Numero("PAF");
            dto.DataConclusao = Data("DataConclusao");
            dto.DataDiploma = Data("DataDiploma");
            return dto;
        }

        /// <summary>
        /// Wraps the existing subjects, so the CEF DTOs read their marks live from them.
        /// </summary>
        internal List<DTONotaHabilitacaoCEF> NotasCEF() => Disciplinas.Select(x => new DTONotaHabilitacaoCEF { Origem = x }).ToList();
    }
}

namespace InovarServices.GLOBAL_
{
    using InovarServices.EnsinoBasico.Habilitacao;

    public partial class AlunoService
    {
        public DTOHabilitacoes1Ciclo DaHabilitacoesAluno1Ciclo(int alunoId)
        {
            // Course 0 and false: the latest 1st-cycle record of any course, whether concluded or
            // not.
            var registo = RegistoHabilitacao.Ler(alunoId, 0, false, NivelEnsino._1Ciclo);
            var hab = registo.PreencheAnos(new DTOHabilitacoes1Ciclo());
            hab.Lista_Notas = registo.Disciplinas;
            return hab;
        }

        public DTOHabilitacoes2Ciclo DaHabilitacoesAluno2Ciclo(int alunoId)
        {
            var registo = RegistoHabilitacao.Ler(alunoId, 0, false, NivelEnsino._2Ciclo);
            var hab = registo.PreencheAnos(new DTOHabilitacoes2Ciclo());
            hab.Lista_Notas = registo.Disciplinas;
            return hab;
        }

        public DTOHabilitacoes3Ciclo DaHabilitacoesAluno3Ciclo(int alunoId)
        {
            var registo = RegistoHabilitacao.Ler(alunoId, 0, false, NivelEnsino._3Ciclo);
            var hab = registo.PreencheAnos(new DTOHabilitacoes3Ciclo());
            hab.Lista_Notas = registo.Disciplinas;
            // Only the 3rd cycle adds diploma date, book, page and average to the shared fields.
            hab.Data_Diploma = registo.Data("DataDiploma");
            hab.Livro = registo.Texto("Livro");
            hab.Folha = registo.Texto("Folha");
            hab.Nota_Media = registo.Numero("NotaMedia");
            return hab;
        }

        /// <summary>
        /// The secondary record of the course: its Habilitacao row (diploma, averages) and the subjects' marks per school grade
        /// (ClassificacaoSecundario); a subject's exam, CIF and final mark are its latest ones, its conclusion the last year with a final mark.
        /// </summary>
        public DTOHabilitacoesSecundario DaHabilitacoesSecundario(int alunoId, int cursoId)
        {
            // A cursoId of 0 would accept a record of any course, but the marks below always
            // filter on cursoId.
            var registo = RegistoHabilitacao.Ler(alunoId, cursoId, false, NivelEnsino._Secundario);
            var hab = registo.PreencheAnos(new DTOHabilitacoesSecundario());
            hab.FK_Curriculo = cursoId;
            hab.Data_Diploma = registo.Data("DataDiploma");
            hab.Livro = registo.Texto("Livro");
            hab.Folha = registo.Texto("Folha");
            hab.NotaMediaSemEF = registo.Numero("NotaMediaSemEF");
            hab.Nota_MediaComEF = registo.Numero("NotaMediaComEF");
            hab.NotaMediaAcessoSemEF = registo.Numero("NotaMediaAcessoSemEF");
            hab.NotaMediaAcessoComEF = registo.Numero("NotaMediaAcessoComEF");
            // True only when the column holds a bool true; with no record, ?. gives null and the
            // pattern fails.
            hab.PAFC = registo.Dados?["PAFC"] is bool pafc && pafc;
            hab.PAT = registo.Texto("PAT");
            // Replaces the dictionary shared by PreencheAnos, because the secondary years come
            // from ClassificacaoSecundario rather than HabilitacaoNota.
            hab.Anos = new Dictionary<int, int>();
            // Runs whether or not a Habilitacao row was found, so Lista_Notas can be filled while
            // the record fields stay empty.
            var rows = Sql.Q(BdItem.basico,
                "SELECT c.Fk_Disciplina, d.NomeExtenso, c.AnoEscolar, c.AnoLectivo, c.Nota, c.Exame, c.Final, c.CIF, c.Externo, c.Fk_TipoDisciplina " +
                "FROM ClassificacaoSecundario c JOIN Disciplina d ON d.Pk_Disciplina = c.Fk_Disciplina WHERE c.Fk_Aluno = @p0 AND c.Fk_Curso = @p1 " +
                "ORDER BY d.Ordem, d.NomeExtenso, c.Fk_Disciplina, c.AnoLectivo, c.AnoEscolar", alunoId, cursoId);
            // Within each subject, rows come in AnoLectivo then AnoEscolar order, so every "last"
            // value below is the one from the latest school year.
            foreach (var disciplina in rows.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["Fk_Disciplina"])))
            {
                var nota = new DTONotaHabilitacaoSecundario { Nome_Disciplina = disciplina.First()["NomeExtenso"] as string ?? "" };
                foreach (var r in disciplina)
                {
                    int ano = Convert.ToInt32(r["AnoEscolar"]), anoLectivo = Convert.ToInt32(r["AnoLectivo"]);
                    nota.Notas[ano] = r["Nota"] as string;
                    hab.Anos[ano] = Math.Max(hab.Anos.TryGetValue(ano, out var a) ? a : 0, anoLectivo);
                    if (!string.IsNullOrEmpty(r["Exame"] as string)) nota.Nota_Exame = (string)r["Exame"];
                    // E.g. Final "15" in 2019 and "17" in 2020 leave NotaFinal "17" and Conclusao
                    // "2020".
                    if (!string.IsNullOrEmpty(r["Final"] as string)) { nota.NotaFinal = (string)r["Final"]; nota.Conclusao = anoLectivo.ToString(); }
                    if (Convert.ToInt32(r["CIF"]) != 0) nota.CIF = Convert.ToInt32(r["CIF"]);
                    // Once any row is external, the subject stays external.
                    nota.externo |= r["Externo"] is bool externo && externo;
                    // The subject's type is the one on its latest row.
                    nota.Fk_TipoDisciplina = Convert.ToInt32(r["Fk_TipoDisciplina"]);
                }
                hab.Lista_Notas.Add(nota);
            }
            return hab;
        }

        /// <param name="apenasConcluidas">Only a concluded record.</param>
        public DTOHabilitacoes2CicloCEF DaHabilitacoesAluno2CicloCEF(int alunoId, bool apenasConcluidas)
        {
            // apenasConcluidas is passed straight to Ler, so an unconcluded record yields an empty
            // DTO.
            var registo = RegistoHabilitacao.Ler(alunoId, 0, apenasConcluidas, NivelEnsino._2CicloCEF);
            var hab = registo.PreencheCEF(new DTOHabilitacoes2CicloCEF());
            hab.Lista_Notas = registo.Disciplinas;
            return hab;
        }

        public DTOHabilitacoes3CicloCEF DaHabilitacoesAluno3CicloCEF(int alunoId, bool apenasConcluidas)
        {
            var registo = RegistoHabilitacao.Ler(alunoId, 0, apenasConcluidas, NivelEnsino._3CicloCEF);
            var hab = registo.PreencheCEF(new DTOHabilitacoes3CicloCEF());
            // The 3rd cycle uses numeric wrappers, unlike the 2nd cycle's text marks.
            hab.Lista_Notas = registo.NotasCEF();
            return hab;
        }

        public DTOHabilitacoesCEFTipo5e6 DaHabilitacoesAlunoCEFTipo5e6(int alunoId, bool apenasConcluidas)
        {
            // Takes the highest-keyed record of type 5 or type 6.
            var registo = RegistoHabilitacao.Ler(alunoId, 0, apenasConcluidas, NivelEnsino._CEF5, NivelEnsino._CEF6);
            var hab = registo.PreencheCEF(new DTOHabilitacoesCEFTipo5e6());
            hab.Lista_Notas = registo.NotasCEF();
            return hab;
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    /// <summary>The CEF (education and training courses) marks' rules.</summary>
    public partial class UtilService
    {
        /// <summary>
        /// Rounds to one decimal with halves away from zero: 13.25 gives 13.3. E.g. the final mark
        /// for 14, 12, 15, 16 is (14+12+30+16)/5 = 14.4. Get_MediaAcesso rounds the practical part
        /// first: ECT 15 and PAF 12 give 14.1, then (14+12+30+14.1)/5 = 14.02, which becomes 14.0.
        /// </summary>
        private static double Arredonda(double valor) => Math.Round(valor, 1, MidpointRounding.AwayFromZero);

        /// <summary>The final course mark: (sociocultural + scientific + 2 × technological + practical) / 5.</summary>
        public double DaClassificacaoFinalCursoCEF(int sociocultural, int cientifica, int tecnologica, int pratica) =>
            Arredonda((sociocultural + cientifica + 2.0 * tecnologica + pratica) / 5);

        /// <summary>The school mark, without a professional qualification: the mean of the sociocultural and scientific components.</summary>
        public double DaClassificacaoFinalCursoCEF(int sociocultural, int cientifica) => Arredonda((sociocultural + cientifica) / 2.0);

        /// <summary>The practical component: 70% the work placement (ECT), 30% the final test (PAF).</summary>
        public double DaMediaComponentePraticaCEF(int ect, int paf) => Arredonda(0.7 * ect + 0.3 * paf);

        /// <summary>A professional qualification needs a pass in both the work placement and the final test (3 on the basic scale, else 10).</summary>
        public bool Get_QualificacaoProfissional(int paf, int ect, bool cefBasico)
        {
            // The basic scale's pass is 3, otherwise 10.
            var minimo = cefBasico ? 3 : 10;
            // Both must reach the minimum: PAF 10 with ECT 9 fails on the non-basic scale.
            return paf >= minimo && ect >= minimo;
        }

        /// <summary>The access average: the final course mark with the practical component made of ECT and PAF.</summary>
        public double Get_MediaAcesso(int sociocultural, int cientifica, int tecnologica, int ect, int paf) =>
            Arredonda((sociocultural + cientifica + 2.0 * tecnologica + DaMediaComponentePraticaCEF(ect, paf)) / 5);
    }

    public partial class CurriculosService
    {
        /// <summary>The course's internal code (Curso.Codigo_Interno); 0 when unknown.</summary>
        public static int GetCodigoInternoCurso(int idCurso) =>
            Convert.ToInt32(Sql.Scalar(BdItem.basico, "SELECT Codigo_Interno FROM Curso WHERE Pk_Curso = @p0", idCurso) ?? 0);
    }
}

namespace InovarServices.EnsinoSecundario
{
    public partial class CurriculosService
    {
        /// <summary>Whether the course of that internal code is ruled by Decree-Law 55/2018 (its Curso.DecretoLei).</summary>
        public static bool VerificaCurso_E_DL55(int codigoInterno) =>
            Convert.ToBoolean(Sql.Scalar(BdItem.basico, "SELECT count(*) > 0 FROM Curso WHERE Codigo_Interno = @p0 AND DecretoLei LIKE '%55/2018%'", codigoInterno));
    }

    public partial class SecundarioService
    {
        /// <summary>The secondary courses of the student's path: those with a secondary record or marks.</summary>
        public List<InovarDal.DALENSINOBASICO.Curso> DaListaDeCursosDoPercursoDoAluno(int alunoId)
        {
            // The UNION lists a course once even when it has both marks and a record; only the
            // Habilitacao side is limited to the secondary level. Each row is loaded into a Curso
            // object.
            return Sql.Q(BdItem.basico,
                "SELECT * FROM Curso WHERE Pk_Curso IN (SELECT Fk_Curso FROM ClassificacaoSecundario WHERE Fk_Aluno = @p0 " +
                "UNION SELECT Fk_Curso FROM Habilitacao WHERE Fk_Aluno = @p0 AND Nivel = @p1) ORDER BY Nome", alunoId, (int)NivelEnsino._Secundario)
                .Rows.Cast<DataRow>().Select(r => { var c = new InovarDal.DALENSINOBASICO.Curso(); c.Load(r); return c; }).ToList();
        }
    }

    /// <summary>The component and group of a secondary subject, by its type (TipoDisciplina).</summary>
    public partial class HabilitacoesService
    {
        /// <summary>
        /// "" when no type row matches or the value is not text.
        /// </summary>
        public string DaComponenteDisciplina(int idTipoDisciplina) =>
            Sql.Scalar(BdItem.basico, "SELECT Componente FROM TipoDisciplina WHERE Pk_TipoDisciplina = @p0", idTipoDisciplina) as string ?? "";

        /// <summary>
        /// "" when no type row matches or the value is not text.
        /// </summary>
        public string DaGrupoDisciplina(int idTipoDisciplina) =>
            Sql.Scalar(BdItem.basico, "SELECT Grupo FROM TipoDisciplina WHERE Pk_TipoDisciplina = @p0", idTipoDisciplina) as string ?? "";
    }
}

namespace InovarServices.Consulta
{
    public partial class AlunosService
    {
        /// <summary>A step of the student's path: its level (regular records) or its teaching type, in order of school year.</summary>
        public partial class Percurso
        {
            /// <summary>
            /// Left at the enum's default for vocational and recurrent steps.
            /// </summary>
            public NivelEnsino NivelEnsino { get; set; }
            public TiposEnsino TipoEnsino { get; set; }
            /// <summary>
            /// A school year's first calendar year; the list is returned in append order, and this
            /// value carries the year.
            /// </summary>
            public int Ordem { get; set; }
        }

        /// <summary>
        /// The student's path: each regular record (Habilitacao, by its level) and each vocational or recurrent course,
        /// ordered by the last school year it holds. Vocational and recurrent steps carry no regular level.
        /// </summary>
        public List<Percurso> DaListaPercurso(int alunoId)
        {
            // GREATEST takes the conclusion year minus one (July 2020 gives 2019, for 2019/2020),
            // the latest HabilitacaoNota year and, for secondary records, the latest
            // ClassificacaoSecundario year of that course. PostgreSQL's GREATEST skips NULLs, so
            // the trailing 0 covers a record with none of them.
            var lista = Sql.Q(BdItem.basico,
                "SELECT h.Nivel, GREATEST(EXTRACT(YEAR FROM h.DataConclusao)::int - 1, (SELECT MAX(n.AnoLectivo) FROM HabilitacaoNota n WHERE n.Fk_Habilitacao = h.Pk_Habilitacao), " +
                "(SELECT MAX(c.AnoLectivo) FROM ClassificacaoSecundario c WHERE c.Fk_Aluno = h.Fk_Aluno AND c.Fk_Curso = h.Fk_Curso AND h.Nivel = @p1), 0) AS Ordem " +
                "FROM Habilitacao h WHERE h.Fk_Aluno = @p0 ORDER BY h.Pk_Habilitacao", alunoId, (int)NivelEnsino._Secundario)
                .Rows.Cast<DataRow>().Select(r => new Percurso { NivelEnsino = (NivelEnsino)Convert.ToInt32(r["Nivel"]), TipoEnsino = TiposEnsino.Regular, Ordem = Convert.ToInt32(r["Ordem"]) }).ToList();
            // One step per vocational course, taking the year of its latest enrolment.
            lista.AddRange(Sql.Q(BdItem.profissional,
                "SELECT MAX(m.AnoLectivo) AS Ordem FROM Matricula m JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE m.Fk_Aluno = @p0 GROUP BY t.Fk_Curso", alunoId)
                .Rows.Cast<DataRow>().Select(r => new Percurso { TipoEnsino = TiposEnsino.Profissional, Ordem = Convert.ToInt32(r["Ordem"]) }));
            // AnoLectivoConclusao is read as text: "2019" gives 2019, while null, non-numeric or
            // non-text values give 0.
            lista.AddRange(Sql.Q(BdItem.recorrentes, "SELECT AnoLectivoConclusao FROM Habilitacao WHERE Fk_Aluno = @p0", alunoId)
                .Rows.Cast<DataRow>().Select(r => new Percurso { TipoEnsino = TiposEnsino.Recorrente, Ordem = int.TryParse(r[0] as string, out var ano) ? ano : 0 }));
            // Regular records come first (by key), then vocational courses, then recurrent
            // records.
            return lista;
        }
    }
}
