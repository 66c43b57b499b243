/*
 * Reads a student's vocational course records from the basic database into DTOs.
 * GetCursosHabilitacao lists the distinct courses the student has records of at the vocational
 * level; an Id from it is what GetHabilitacao takes as cursoId. GetHabilitacao reads, for each
 * record, its modules once and groups them by subject, then reads the subject marks and attaches
 * each subject's modules. The DTOs derive the school year of conclusion and the averages on a
 * 0-200 scale. VerificaNivelPeloCurso resolves a course's teaching level and folds the three
 * cycles into the basic level.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;

namespace InovarServices.EnsinoBasico.Vocacional
{
    public partial class DTOCursoHabilitacao
    {
        public int Id { get; set; }
        public string Nome { get; set; }
    }

    public partial class DTOModuloHabilitacao
    {
        public string NomeModulo { get; set; }
        /// <summary>The school grade the module was done in, e.g. "10.º".</summary>
        public string Ano { get; set; }
        /// <summary>
        /// Kept as the stored text, or empty when missing; it is not parsed.
        /// </summary>
        public string NotaModulo { get; set; }
        public DateTime DataNotaModulo { get; set; }
    }

    public partial class DTODisciplinaHabilitacao
    {
        public string NomeDisciplina { get; set; }
        /// <summary>The training component of the subject's type (TipoDisciplina).</summary>
        public string Componente { get; set; }
        public double Media { get; set; }
        public string NotaExame { get; set; }
        public List<DTOModuloHabilitacao> Modulos { get; set; } = new List<DTOModuloHabilitacao>();
    }

    /// <summary>A vocational course record: its averages, final test (PAF), work placement, and the school year it was concluded in.</summary>
    public partial class DTOHabilitacao
    {
        public int FK_Curso { get; set; }
        public string Livro { get; set; }
        public string Folha { get; set; }
        /// <summary>
        /// Holds 1900-01-01 when the row has no date; the two properties below read that as no
        /// school year.
        /// </summary>
        public DateTime DataConclusao { get; set; }
        /// <summary>The school year of the conclusion, e.g. 2019 and 2020 (one starts in September).</summary>
        public int AnoLectivoConclusaoInicio => DataConclusao.Year <= 1900 ? 0 : DataConclusao.Month >= 9 ? DataConclusao.Year : DataConclusao.Year - 1;
        /// <summary>
        /// A 0 start stays 0, so a missing date never becomes year 1.
        /// </summary>
        public int AnoLectivoConclusaoTermo => AnoLectivoConclusaoInicio == 0 ? 0 : AnoLectivoConclusaoInicio + 1;
        public double PAF { get; set; }
        public double EstagioFormativo { get; set; }
        /// <summary>The average of the subjects' marks.</summary>
        public double MCFD { get; set; }
        /// <summary>The average of the short-term training units.</summary>
        public double MUFCD { get; set; }
        public double MediaCurso { get; set; }
        public double MediaCursoDL139 { get; set; }
        /// <summary>The averages on the 0-200 scale of access to higher education.</summary>
        public double MediaCursoEmPontos => MediaCurso * 10;
        /// <summary>
        /// For example, a MediaCursoDL139 of 14.5 gives 145 points; no rounding is applied.
        /// </summary>
        public double MediaCursoDL139EmPontos => MediaCursoDL139 * 10;
        /// <summary>
        /// Starts empty and is replaced by GetHabilitacao.
        /// </summary>
        public List<DTODisciplinaHabilitacao> Disciplinas { get; set; } = new List<DTODisciplinaHabilitacao>();
    }

    /// <summary>The vocational course records of the basic database (Habilitacao of level _Vocaciona, its subjects and modules).</summary>
    public partial class HabilitacaoService
    {
        public List<DTOCursoHabilitacao> GetCursosHabilitacao(int alunoId)
        {
            // DISTINCT gives one entry per course even when the student has several records of it.
            // The level is bound to @p1 as the integer of NivelEnsino._Vocaciona.
            return Sql.Q(BdItem.basico, "SELECT DISTINCT c.Pk_Curso, c.Nome FROM Habilitacao h JOIN Curso c ON c.Pk_Curso = h.Fk_Curso WHERE h.Fk_Aluno = @p0 AND h.Nivel = @p1 ORDER BY c.Nome",
                alunoId, (int)NivelEnsino._Vocaciona)
                .Rows.Cast<DataRow>().Select(r => new DTOCursoHabilitacao { Id = Convert.ToInt32(r["Pk_Curso"]), Nome = r["Nome"] as string ?? "" }).ToList();
        }

        /// <summary>The student's records of the course, the latest first.</summary>
        public List<DTOHabilitacao> GetHabilitacao(int alunoId, int cursoId)
        {
            double N(object v) => v is DBNull ? 0 : Convert.ToDouble(v);
            var lista = new List<DTOHabilitacao>();
            // Ordered by Pk_Habilitacao descending, so the record with the highest key comes
            // first.
            foreach (DataRow h in Sql.Q(BdItem.basico, "SELECT * FROM Habilitacao WHERE Fk_Aluno = @p0 AND Fk_Curso = @p1 AND Nivel = @p2 ORDER BY Pk_Habilitacao DESC",
                alunoId, cursoId, (int)NivelEnsino._Vocaciona).Rows)
            {
                // FK_Curso takes the cursoId argument, which the WHERE clause makes equal to the
                // row's Fk_Curso.
                var hab = new DTOHabilitacao
                {
                    FK_Curso = cursoId,
                    Livro = h["Livro"] as string ?? "",
                    Folha = h["Folha"] as string ?? "",
                    DataConclusao = h["DataConclusao"] is DateTime d ? d : new DateTime(1900, 1, 1),
                    PAF = N(h["PAF"]),
                    EstagioFormativo = N(h["EstagioFormativo"]),
                    MCFD = N(h["MCFD"]),
                    MUFCD = N(h["MUFCD"]),
                    MediaCurso = N(h["MediaCurso"]),
                    MediaCursoDL139 = N(h["MediaCursoDL139"]),
                };
                // One query reads the modules of the whole record, ordered by school grade, date
                // and key. The lookup keyed by Fk_Disciplina keeps that order per subject and
                // gives an empty group to a subject with no modules.
                var modulos = Sql.Q(BdItem.basico, "SELECT * FROM HabilitacaoModulo WHERE Fk_Habilitacao = @p0 ORDER BY AnoEscolar, DataNota, Pk_HabilitacaoModulo", h["Pk_Habilitacao"])
                    .Rows.Cast<DataRow>().ToLookup(r => Convert.ToInt32(r["Fk_Disciplina"]));
                // Subjects come ordered by Disciplina.Ordem then name. The LEFT JOIN keeps a
                // subject with no type, whose Componente is then empty. Nota is text parsed with
                // the invariant culture: "14.5" gives 14.5, while unparsable text or a non-text
                // value gives 0. AnoEscolar 10 shows as "10.º"; 0 or less shows as "".
                hab.Disciplinas = Sql.Q(BdItem.basico,
                    "SELECT n.Fk_Disciplina, d.NomeExtenso, t.Componente, n.Nota, n.Exame FROM HabilitacaoNota n JOIN Disciplina d ON d.Pk_Disciplina = n.Fk_Disciplina " +
                    "LEFT JOIN TipoDisciplina t ON t.Pk_TipoDisciplina = n.Fk_TipoDisciplina WHERE n.Fk_Habilitacao = @p0 ORDER BY d.Ordem, d.NomeExtenso", h["Pk_Habilitacao"])
                    .Rows.Cast<DataRow>().Select(r => new DTODisciplinaHabilitacao
                    {
                        NomeDisciplina = r["NomeExtenso"] as string ?? "",
                        Componente = r["Componente"] as string ?? "",
                        Media = double.TryParse(r["Nota"] as string, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var media) ? media : 0,
                        NotaExame = r["Exame"] as string ?? "",
                        Modulos = modulos[Convert.ToInt32(r["Fk_Disciplina"])].Select(m => new DTOModuloHabilitacao
                        {
                            NomeModulo = m["Designacao"] as string ?? "",
                            Ano = Convert.ToInt32(m["AnoEscolar"]) > 0 ? m["AnoEscolar"] + ".º" : "",
                            NotaModulo = m["Nota"] as string ?? "",
                            DataNotaModulo = m["DataNota"] is DateTime data ? data : new DateTime(1900, 1, 1),
                        }).ToList(),
                    }).ToList();
                lista.Add(hab);
            }
            // Empty when the student has no record of that course at the vocational level.
            return lista;
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class TurmaServiceNovoLayout
    {
        /// <summary>Every level, true for the teaching level of the course (Curso.Fk_NivelEnsino) as VerificaNivel tells it; a cycle is also basic.</summary>
        public Dictionary<NivelEnsino, bool> VerificaNivelPeloCurso(int idCurso)
        {
            // A null result from Sql.Scalar is replaced by 0 before the conversion.
            var niveis = VerificaNivel(Convert.ToInt32(Sql.Scalar(BdItem.basico, "SELECT Fk_NivelEnsino FROM Curso WHERE Pk_Curso = @p0", idCurso) ?? 0));
            // Basico becomes true when any cycle is, and stays true if already set. The indexer
            // throws KeyNotFoundException unless VerificaNivel's dictionary holds all four keys.
            niveis[NivelEnsino.Basico] |= niveis[NivelEnsino.PrimeiroCiclo] || niveis[NivelEnsino.SegundoCiclo] || niveis[NivelEnsino.TerceiroCiclo];
            return niveis;
        }
    }
}
