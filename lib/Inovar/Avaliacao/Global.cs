/*
 * Reads a student's assessment results and shapes them into the objects the consultation pages
 * show, with every query going through the parameterized `Sql.Q` and `Sql.Scalar` helpers. The
 * subject-marks loader picks the database with `BasesDados.De`. The regular path joins term marks,
 * secondary final marks and basic vocational module marks. The vocational path computes each
 * module's class pass share and a final mark from the student's best passing attempts. The
 * semester loader runs the base loader first and then fills the semester and interim columns of
 * the same list. The national exam and Angolan assessment services each query on their own and
 * share no state with the loaders.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;

namespace InovarDal.DALENSINOBASICO
{
    public partial class Matricula
    {
        /// <summary>The clause (Alinea) of the final outcome; 0 when none.</summary>
        public int Fk_AlineaAverbamento => GetColumnValue<int>("Fk_AlineaAverbamento");
    }

    public partial class Configuracao
    {
        /// <summary>The outcome shown to a 12th-year student admitted to exams.</summary>
        public string AverbamentoFinalNovoAno => GetColumnValue<string>("AverbamentoFinalNovoAno");
    }
}

namespace InovarServices.EnsinoBasico
{
    /// <summary>A clause of the regular school's outcomes.</summary>
    public partial class AvaliacaoAlinea
    {
        /// <summary>
        /// Stays null on a clause built here only when the database value is missing, because
        /// `GetAvaliacaoAlinea` turns nulls into "".
        /// </summary>
        public string Valor { get; set; }
        public string Descricao { get; set; }
    }

    public partial class UtilService
    {
        /// <summary>The clause of that id; null when there is none.</summary>
        public static AvaliacaoAlinea GetAvaliacaoAlinea(int idAlinea)
        {
            // A single query by primary key, so at most one row is expected.
            var rows = Sql.Q(BdItem.basico, "SELECT Valor, Texto FROM Alinea WHERE Pk_Alinea = @p0", idAlinea);
            // No row gives null rather than an empty clause, so callers must check before reading
            // `Valor`.
            return rows.Rows.Count == 0 ? null : new AvaliacaoAlinea { Valor = rows.Rows[0]["Valor"] as string ?? "", Descricao = rows.Rows[0]["Texto"] as string ?? "" };
        }
    }
}

namespace InovarServices.Consulta
{
    /// <summary>A module mark as the global assessment shows it.</summary>
    public partial class NotaModulo
    {
        public string Ano { get; set; }
        public DateTime Data { get; set; }
        public string Nota { get; set; }
        public string Modulo { get; set; }
        /// <summary>
        /// Only the vocational path sets this, from `ModuloAvaliacao.Equivalencia`; regular module
        /// marks keep false.
        /// </summary>
        public bool NotaEquivalencia { get; set; }
        /// <summary>The share of the class's students that passed the module ("--" when no one was marked).</summary>
        public string PercentagemTerminaramModulo { get; set; }
    }

    /// <summary>A subject's marks of the school year: terms (P), semester moments (S, T interim), exams, final and internal marks.</summary>
    public partial class ClassificacaoDisciplina
    {
        public int DisciplinaId { get; set; }
        public string Disciplina { get; set; }
        /// <summary>
        /// Every mark column starts as "" so that moments a path does not fill show empty rather
        /// than null.
        /// </summary>
        public string Situacao { get; set; } = "";
        public string P1 { get; set; } = "";
        public string P2 { get; set; } = "";
        public string P3 { get; set; } = "";
        /// <summary>
        /// S1/S2 and T1–T4 are filled only by the semester loader, and only for regular enrolments.
        /// </summary>
        public string S1 { get; set; } = "";
        public string S2 { get; set; } = "";
        public string T1 { get; set; } = "";
        public string T2 { get; set; } = "";
        public string T3 { get; set; } = "";
        public string T4 { get; set; } = "";
        public string Ex1 { get; set; } = "";
        public string Ex2 { get; set; } = "";
        public string NF { get; set; } = "";
        /// <summary>
        /// On the vocational path CIF is set to the same value as NF.
        /// </summary>
        public string CIF { get; set; } = "";
        public List<NotaModulo> NotasPorModulo { get; set; } = new List<NotaModulo>();
    }

    /// <summary>The marks of each subject of an enrolment.</summary>
    public partial class AvaliacoesPorDisciplinaLoader
    {
        protected readonly TiposEnsino tipoEnsino;

        public AvaliacoesPorDisciplinaLoader(TiposEnsino tipoEnsino) { this.tipoEnsino = tipoEnsino; }

        /// <summary>
        /// Regular enrolments: each subject's term marks (AvaliacaoPeriodo), the secondary internal mark, exam and final mark
        /// (ClassificacaoSecundario: CIF, Ex1, NF; a final of 10 or more passes) and the vocational modules' marks.
        /// Vocational enrolments: each class subject with the student's module marks of every year; the final mark is the rounded
        /// mean of the modules once every module of the subject is passed.
        /// </summary>
        public List<ClassificacaoDisciplina> LoadFromAll(string processo, int turmaId, TiposEnsino tipo, int matriculaId) =>
            BasesDados.De(tipo) == BdItem.profissional ? Profissional(turmaId, matriculaId) : Regular(matriculaId);

        /// <summary>
        /// One query returns a row per subject. A subject is listed if the enrolment has a subject
        /// line for it or a term mark in it, ordered by the subject's `Ordem` and then its name.
        /// Linha is the lowest line id of the subject, and Notas is a JSON object of the
        /// non-interim term marks keyed by term. CIF is null when it is 0. The LEFT JOIN keeps
        /// subjects that have no secondary classification, whose CIF, exam and final then come out
        /// empty.
        /// </summary>
        private static List<ClassificacaoDisciplina> Regular(int matriculaId)
        {
            var rows = Sql.Q(BdItem.basico,
                "WITH l AS (" + InovarDal.DALENSINOBASICO.LinhaMatricula.Linhas + " WHERE l.Fk_Matricula = @p0) " +
                "SELECT d.Pk_Disciplina, d.Designacao, (SELECT min(l.Pk_LinhaMatricula) FROM l WHERE l.Fk_Disciplina = d.Pk_Disciplina) AS Linha, " +
                "(SELECT json_object_agg(a.Periodo, a.Classificacao) FROM AvaliacaoPeriodo a WHERE a.Fk_Matricula = m.Pk_Matricula AND a.Fk_Disciplina = d.Pk_Disciplina AND NOT a.Intercalar)::text AS Notas, " +
                "NULLIF(c.CIF, 0)::text AS CIF, c.Exame, c.Final FROM Matricula m JOIN Disciplina d ON d.Pk_Disciplina IN " +
                "(SELECT Fk_Disciplina FROM l UNION SELECT Fk_Disciplina FROM AvaliacaoPeriodo WHERE Fk_Matricula = m.Pk_Matricula) " +
                "LEFT JOIN ClassificacaoSecundario c ON c.Fk_Aluno = m.Fk_Aluno AND c.AnoLectivo = m.AnoLectivo AND c.Fk_Disciplina = d.Pk_Disciplina " +
                "WHERE m.Pk_Matricula = @p0 ORDER BY d.Ordem, d.Designacao", matriculaId);
            var modulos = new EnsinoBasico.Vocacional.MatriculaService();
            // The year of the enrolment's class, as text, is shared by every module mark of the
            // enrolment. With no row the scalar is null and `Convert.ToString` gives "".
            var ano = Convert.ToString(Sql.Scalar(BdItem.basico, "SELECT t.Fk_Ano FROM Turma t JOIN Matricula m ON m.Fk_Turma = t.Pk_Turma WHERE m.Pk_Matricula = @p0", matriculaId));
            return rows.Rows.Cast<DataRow>().Select(r =>
            {
                // `json_object_agg` over no rows yields NULL, so a subject with no term marks
                // falls back to "{}" and every P column becomes "". For example,
                // {"1":"14","3":"15"} gives P1 "14", P2 "" and P3 "15", because the JSON keys are
                // read as ints.
                var notas = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, string>>(r["Notas"] as string ?? "{}");
                // Turns both a missing term and a null mark into "".
                string P(int p) => notas.TryGetValue(p, out var n) ? n ?? "" : "";
                // Read as the raw text of `ClassificacaoSecundario.Final`, with no reformatting.
                var final = r["Final"] as string ?? "";
                return new ClassificacaoDisciplina
                {
                    DisciplinaId = Convert.ToInt32(r["Pk_Disciplina"]), Disciplina = r["Designacao"] as string ?? "", P1 = P(1), P2 = P(2), P3 = P(3),
                    CIF = r["CIF"] as string ?? "", Ex1 = r["Exame"] as string ?? "", NF = final,
                    Situacao = Numero(final) is double f ? (f >= 10 ? "Aprovado" : "Não aprovado") : "",
                    NotasPorModulo = r["Linha"] == DBNull.Value ? new List<NotaModulo>() : modulos.ListarModulosENotasDoAlunoEDisciplina(Convert.ToInt32(r["Linha"]), true)
                        .Select(x => new NotaModulo { Ano = ano, Data = x.DataNota ?? new DateTime(1900, 1, 1), Nota = x.Nota, Modulo = x.ModuloVocacional, PercentagemTerminaramModulo = "--" }).ToList(),
                };
            }).ToList();
        }

        /// <summary>
        /// For each subject of the class, lists the student's module marks from every year and a
        /// final mark. The pass-share dictionary maps a module id to the rounded percentage of the
        /// class's enrolments with at least one numeric mark of 9.5 or more, so 7 students out of
        /// 20 enrolments gives 35. A module with no mark in the class has no entry and shows "--".
        /// </summary>
        private static List<ClassificacaoDisciplina> Profissional(int turmaId, int matriculaId)
        {
            // Loaded for its Fk_Aluno, so the marks come from all the student's enrolments, not
            // just this one.
            var matricula = new InovarProfissionalDAL.DAL.Matricula(matriculaId);
            // Supplies `OrdemNaturalModulos`, which decides the module order, and
            // `AnoCurricular123`, which decides the year labels, for the module query below.
            var config = new InovarProfissionalDAL.DAL.Configuracao(InovarProfissionalDAL.DAL.Configuracao.Columns.Fk_Escola, 1);
            var servico = new InovarProfissionalDAL.DAL.MatriculaService();
            // Share of the class's students with a pass in each module.
            var aprovados = Sql.Q(BdItem.profissional,
                "SELECT a.Fk_Modulo, round(100.0 * count(DISTINCT m.Fk_Aluno) FILTER (WHERE a.Nota ~ '^[0-9]+([.,][0-9]+)?$' AND replace(a.Nota, ',', '.')::numeric >= 9.5) " +
                "/ (SELECT count(*) FROM Matricula x WHERE x.Fk_Turma = @p0))::int AS Percentagem FROM ModuloAvaliacao a JOIN Matricula m ON m.Pk_Matricula = a.Fk_Matricula " +
                "WHERE m.Fk_Turma = @p0 GROUP BY a.Fk_Modulo", turmaId).Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r[0]), r => Convert.ToInt32(r[1]));
            // The count of each subject's modules is taken from Modulo; the completion check
            // compares the passed modules against it.
            var disciplinas = Sql.Q(BdItem.profissional,
                "SELECT d.Pk_Disciplina, d.Designacao, (SELECT count(*) FROM Modulo mo WHERE mo.Fk_Disciplina = d.Pk_Disciplina)::int AS Modulos FROM TurmaDisciplina td " +
                "JOIN Disciplina d ON d.Pk_Disciplina = td.Fk_Disciplina WHERE td.Fk_Turma = @p0 ORDER BY d.Ordem, d.Designacao", turmaId);
            // Every `ModuloAvaliacao` row of the student, keyed by its id. The per-subject module
            // query selects rows of the same student, so each of its ids is found here when
            // looking up the module id and the equivalence flag.
            var marcas = Sql.Q(BdItem.profissional, "SELECT a.Pk_ModuloAvaliacao, a.Fk_Modulo, a.Equivalencia FROM ModuloAvaliacao a JOIN Matricula m ON m.Pk_Matricula = a.Fk_Matricula " +
                "WHERE m.Fk_Aluno = @p0", matricula.Fk_Aluno).Rows.Cast<DataRow>().ToDictionary(x => Convert.ToInt32(x[0]));
            return disciplinas.Rows.Cast<DataRow>().Select(r =>
            {
                var id = Convert.ToInt32(r["Pk_Disciplina"]);
                // The zero line and offer ids play no part in that query, which selects by student
                // and subject only.
                var notas = servico.DaModulosMatriculaDisciplinaDosAnosTurmas(0, 0, matricula.Fk_Aluno, id, config.OrdemNaturalModulos, config.AnoCurricular123);
                // Non-numeric marks parse to null and fail the >= 9.5 test, so `.Value` is never
                // reached on null. Retries are grouped by module and only the best mark of each is
                // kept: marks 12, 14, 9.8 and 15 on modules A, B, C and C give 12, 14 and 15.
                var passadas = notas.Where(n => Numero(n.Nota) >= 9.5).GroupBy(n => Convert.ToInt32(marcas[n.Pk_LinhaMatriculaModulo]["Fk_Modulo"])).Select(g => g.Max(n => Numero(n.Nota).Value)).ToList();
                // The Count > 0 guard keeps a subject with no modules from counting as concluded
                // and keeps `Average` off an empty list, which would throw.
                var concluida = passadas.Count > 0 && passadas.Count == Convert.ToInt32(r["Modulos"]);
                // The mean is rounded half away from zero, so 13.5 gives 14, and is written with
                // the invariant culture. For 12, 14 and 15 the mean 13.67 rounds to 14.
                var nf = concluida ? Math.Round(passadas.Average(), MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) : "";
                return new ClassificacaoDisciplina
                {
                    DisciplinaId = id, Disciplina = r["Designacao"] as string ?? "", NF = nf, CIF = nf, Situacao = concluida ? "Concluída" : "",
                    NotasPorModulo = notas.Select(n =>
                    {
                        // Marks of modules with no pass in the class have no entry in the
                        // pass-share dictionary and show "--".
                        var marca = marcas[n.Pk_LinhaMatriculaModulo];
                        return new NotaModulo
                        {
                            Ano = n.AnoCurricular, Data = n._DataNota_Date ?? new DateTime(1900, 1, 1), Nota = n.Nota, Modulo = n.NomeModulo, NotaEquivalencia = (bool)marca["Equivalencia"],
                            PercentagemTerminaramModulo = aprovados.TryGetValue(Convert.ToInt32(marca["Fk_Modulo"]), out var p) ? p.ToString() : "--",
                        };
                    }).ToList(),
                };
            }).ToList();
        }

        /// <summary>
        /// Accepts a comma or a point as the decimal mark ("12,5" gives 12.5). Null, empty or
        /// non-numeric text gives null; `NumberStyles.Float` also admits surrounding spaces, a sign
        /// and an exponent.
        /// </summary>
        internal static double? Numero(string nota) =>
            double.TryParse((nota ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : (double?)null;
    }
}

namespace InovarServices.Semestres.Consulta
{
    /// <summary>The marks of each subject of an enrolment of a class evaluated by semesters: also each moment's (S: semesters, T: interims).</summary>
    public partial class AvaliacoesPorDisciplinaLoader : InovarServices.Consulta.AvaliacoesPorDisciplinaLoader
    {
        public AvaliacoesPorDisciplinaLoader(TiposEnsino tipoEnsino) : base(tipoEnsino) { }

        /// <summary>
        /// This `new` method hides the base one rather than overriding it, so it runs only when
        /// called through this derived type. A call through a base-typed reference returns the list
        /// without the semester columns.
        /// </summary>
        public new List<InovarServices.Consulta.ClassificacaoDisciplina> LoadFromAll(string processo, int turmaId, TiposEnsino tipo, int matriculaId)
        {
            var lista = base.LoadFromAll(processo, turmaId, tipo, matriculaId);
            // Only the regular database has semester moments; the vocational list is returned as
            // the base loader built it.
            if (BasesDados.De(tipo) != BdItem.basico) return lista;
            // The moments are ordered by start date, so S1 is the earlier semester and T1 to T4
            // are the interims in date order.
            var momentos = MomentosAvaliacaoHelper.PeriodosDaTurma(turmaId, AppItem.Regular).OrderBy(p => p.Inicio).ToList();
            var semestres = momentos.Where(p => !p.Intercalar).ToList();
            var intercalares = momentos.Where(p => p.Intercalar).ToList();
            foreach (var c in lista)
            {
                // Runs one scalar query per moment and subject, matching the moment's id against
                // Periodo together with its interim flag. A moment that does not exist (null)
                // gives "" without querying.
                string Nota(InovarDal.IdentOrmModel.OrganizacaoPeriodo p) => p == null ? "" : Sql.Scalar(BdItem.basico,
                    "SELECT Classificacao FROM AvaliacaoPeriodo WHERE Fk_Matricula = @p0 AND Fk_Disciplina = @p1 AND Periodo = @p2 AND Intercalar = @p3", matriculaId, c.DisciplinaId, p.Id, p.Intercalar) as string ?? "";
                c.S1 = Nota(semestres.ElementAtOrDefault(0));
                c.S2 = Nota(semestres.ElementAtOrDefault(1));
                // With only three interims, `ElementAtOrDefault(3)` is null and T4 stays "".
                c.T1 = Nota(intercalares.ElementAtOrDefault(0));
                c.T2 = Nota(intercalares.ElementAtOrDefault(1));
                c.T3 = Nota(intercalares.ElementAtOrDefault(2));
                c.T4 = Nota(intercalares.ElementAtOrDefault(3));
            }
            return lista;
        }
    }
}

namespace InovarServices.EnsinoSecundario
{
    /// <summary>An entrance exam: its grades (in points) of each phase and after review.</summary>
    public partial class DTOExameAluno
    {
        public string NomeExame { get; set; }
        /// <summary>
        /// The phase grades keep null when there is no grade, unlike NomeExame, which falls back to
        /// "".
        /// </summary>
        public string NotaExame1F { get; set; }
        public string Reapreciacao1F { get; set; }
        public string NotaExame2F { get; set; }
        public string Reapreciacao2F { get; set; }
    }

    /// <summary>A national exam's grades (in points) of each phase and after review.</summary>
    public partial class DTOExameExterno
    {
        public string Disciplina { get; set; }
        public string Fase1 { get; set; }
        public string Fase1Reapreciacao { get; set; }
        public string Fase2 { get; set; }
        public string Fase2Reapreciacao { get; set; }
    }

    /// <summary>The national exams of the secondary students (ExameNacional).</summary>
    public partial class ExamesSecundarioService
    {
        /// <summary>
        /// When soIngresso is false, (Ingresso OR NOT false) holds for every row, so all the year's
        /// exams are returned. When it is true only entrance exams are returned, and a NULL
        /// Ingresso is left out.
        /// </summary>
        private static DataTable Exames(int idAluno, int anoLectivo, bool soIngresso) => Sql.Q(BdItem.basico,
            "SELECT Exame, Fase1, Fase1Reapreciacao, Fase2, Fase2Reapreciacao FROM ExameNacional WHERE Fk_Aluno = @p0 AND AnoLectivo = @p1 AND (Ingresso OR NOT @p2) ORDER BY Exame",
            idAluno, anoLectivo, soIngresso);

        /// <summary>The exams the student sat as entrance exams in the school year.</summary>
        public List<DTOExameAluno> DaExamesDoAluno(int idAluno, int anoLectivo) => Exames(idAluno, anoLectivo, true).Rows.Cast<DataRow>().Select(r => new DTOExameAluno
        {
            NomeExame = r["Exame"] as string ?? "", NotaExame1F = r["Fase1"] as string, Reapreciacao1F = r["Fase1Reapreciacao"] as string,
            NotaExame2F = r["Fase2"] as string, Reapreciacao2F = r["Fase2Reapreciacao"] as string,
        }).ToList();

        /// <summary>Every national exam the student sat in the school year.</summary>
        public List<DTOExameExterno> GetExamesExternosAluno(int idAluno, int anoLectivo) => Exames(idAluno, anoLectivo, false).Rows.Cast<DataRow>().Select(r => new DTOExameExterno
        {
            Disciplina = r["Exame"] as string ?? "", Fase1 = r["Fase1"] as string, Fase1Reapreciacao = r["Fase1Reapreciacao"] as string,
            Fase2 = r["Fase2"] as string, Fase2Reapreciacao = r["Fase2Reapreciacao"] as string,
        }).ToList();
    }
}

namespace InovarServices.Angola
{
    /// <summary>A subject's Angolan assessment in the three terms.</summary>
    public partial class DisciplinaAngola
    {
        public int DisciplinaId { get; set; }
        public int GrupoId { get; set; }
        public string Disciplina { get; set; }
        public string Componente { get; set; }
        /// <summary>
        /// Each term's fields are null (numbers) or 0 (absences) when the subject has no row for
        /// that term.
        /// </summary>
        public decimal? MAC1 { get; set; }
        public decimal? CPP1 { get; set; }
        public string CT1 { get; set; }
        public int FJ1 { get; set; }
        public int FI1 { get; set; }
        public decimal? MAC2 { get; set; }
        public decimal? CPP2 { get; set; }
        public string CT2 { get; set; }
        public int FJ2 { get; set; }
        public int FI2 { get; set; }
        public decimal? MAC3 { get; set; }
        public decimal? CPP3 { get; set; }
        public string CT3 { get; set; }
        /// <summary>
        /// CAP, CPE and CF exist only for the third term.
        /// </summary>
        public decimal? CAP3 { get; set; }
        public decimal? CPE3 { get; set; }
        public decimal? CF3 { get; set; }
        public int FJ3 { get; set; }
        public int FI3 { get; set; }
    }

    /// <summary>A student's Angolan assessment of a school year: the class and each subject's terms.</summary>
    public partial class AlunoAvaliar
    {
        public int TurmaId { get; set; }
        public List<DisciplinaAngola> Disciplinas { get; set; } = new List<DisciplinaAngola>();
    }

    public partial class AvaliacaoPorAluno
    {
        /// <summary>The student's enrolment of the year (its class) and the terms' assessment (AvaliacaoAngola) of each subject.</summary>
        public AlunoAvaliar GetAluno(int idAluno, int anoLectivo)
        {
            // With no enrolment in the year the result has TurmaId 0 and no subjects.
            var aluno = new AlunoAvaliar();
            // When the student has several enrolments in the year, the one with the highest id is
            // taken.
            var matricula = Sql.Q(BdItem.basico, "SELECT Pk_Matricula, Fk_Turma FROM Matricula WHERE Fk_Aluno = @p0 AND AnoLectivo = @p1 ORDER BY Pk_Matricula DESC LIMIT 1", idAluno, anoLectivo);
            if (matricula.Rows.Count == 0) return aluno;
            aluno.TurmaId = Convert.ToInt32(matricula.Rows[0]["Fk_Turma"]);
            var rows = Sql.Q(BdItem.basico,
                "SELECT a.*, d.Designacao FROM AvaliacaoAngola a JOIN Disciplina d ON d.Pk_Disciplina = a.Fk_Disciplina WHERE a.Fk_Matricula = @p0 ORDER BY d.Ordem, d.Designacao, a.Trimestre",
                matricula.Rows[0]["Pk_Matricula"]).Rows.Cast<DataRow>();
            // Rows are grouped by subject and option group, so the same subject in two option
            // groups yields two entries. The query's ordering keeps the subjects in `Ordem` order.
            foreach (var g in rows.GroupBy(r => Tuple.Create(Convert.ToInt32(r["Fk_Disciplina"]), Convert.ToInt32(r["Fk_GrupoOpcaoDisciplinar"]))))
            {
                DataRow T(int t) => g.FirstOrDefault(r => Convert.ToInt32(r["Trimestre"]) == t);
                // Only decimal column values are used; DBNull or any other type gives null.
                decimal? D(int t, string c) => T(t)?[c] is decimal v ? v : (decimal?)null;
                string S(int t) => T(t)?["CT"] as string;
                // A missing term counts as 0 absences; a term row with a DBNull absence count
                // would make `Convert.ToInt32` throw.
                int I(int t, string c) => T(t) == null ? 0 : Convert.ToInt32(T(t)[c]);
                // The subject name and component come from the group's first row, which is its
                // earliest term.
                aluno.Disciplinas.Add(new DisciplinaAngola
                {
                    DisciplinaId = g.Key.Item1, GrupoId = g.Key.Item2, Disciplina = g.First()["Designacao"] as string ?? "", Componente = g.First()["Componente"] as string ?? "",
                    MAC1 = D(1, "MAC"), CPP1 = D(1, "CPP"), CT1 = S(1), FJ1 = I(1, "FJ"), FI1 = I(1, "FI"),
                    MAC2 = D(2, "MAC"), CPP2 = D(2, "CPP"), CT2 = S(2), FJ2 = I(2, "FJ"), FI2 = I(2, "FI"),
                    MAC3 = D(3, "MAC"), CPP3 = D(3, "CPP"), CT3 = S(3), CAP3 = D(3, "CAP"), CPE3 = D(3, "CPE"), CF3 = D(3, "CF"), FJ3 = I(3, "FJ"), FI3 = I(3, "FI"),
                });
            }
            return aluno;
        }
    }
}

namespace InovarServices.DALDTOs
{
    /// <summary>A kind of assessment (e.g. quantitative, qualitative).</summary>
    public partial class DTOTipoAvaliacao
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}
