/*
 * Counts a student's absences by kind, per subject, support group or activity, in the regular and
 * vocational databases. Most loaders group query rows and then count them with ContagemFaltas:
 * Conta counts one kind, and PorDisciplina turns one subject's group into a FaltasPorDisciplina.
 * FaltasApoio.Linhas is the shared query over support absences, and callers can narrow it with
 * extra conditions and parameters. Absence kinds come from the TipoFalta table through
 * TiposFalta.Descricoes, and TipoFaltum maps that table for SubSonic. Each loader queries once per
 * call, and any limits are merged in after counting.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;
using SubSonic;

namespace InovarServices
{
    /// <summary>An enrolment's absences in one subject (or support group) by kind, with the subject's limits.</summary>
    public partial class FaltasPorDisciplina
    {
        /// <summary>
        /// The subject id that the rows were grouped by.
        /// </summary>
        public int IdDisciplina { get; set; }
        public string Disciplina { get; set; }
        /// <summary>
        /// Null for class subjects (Load passes none); for support absences, the group name, or ""
        /// when a row has no group.
        /// </summary>
        public string GrupoApoio { get; set; }
        /// <summary>
        /// The unexcused and excused counts cover the Presenca kind only; the other kinds below
        /// count excused and unexcused rows together.
        /// </summary>
        public double FaltasInjustificadas { get; set; }
        public double FaltasJustificadas { get; set; }
        public double FaltasMaterial { get; set; }
        public double FaltasDisciplinares { get; set; }
        public double Faltas_Pontualidade { get; set; }
        public double Faltas_TPC { get; set; }
        /// <summary>Unexcused and excused absences the student has since recovered.</summary>
        public double Faltas_RecuperaI { get; set; }
        public double Faltas_RecuperaJ { get; set; }
        /// <summary>
        /// Stays 0 when the class has no LimiteFaltas row for the subject, and for support groups,
        /// whose loader never sets the limits.
        /// </summary>
        public double MaximoFaltas { get; set; }
        public double MaximoFaltasInjustificadas { get; set; }
    }

    /// <summary>Absence counts by kind over rows with Fk_TipoFalta and Justificada.</summary>
    internal static class ContagemFaltas
    {
        /// <summary>
        /// With justificada null, the Justificada column is never read and both states count;
        /// otherwise, only rows whose flag matches count. Example: for rows (1, false), (1, true),
        /// (2, false), Presenca with false gives 1, and FaltaMaterial with null gives 1.
        /// </summary>
        public static int Conta(IEnumerable<DataRow> faltas, TipoFalta tipo, bool? justificada = null) =>
            faltas.Count(f => Convert.ToInt32(f["Fk_TipoFalta"]) == (int)tipo && (justificada == null || (bool)f["Justificada"] == justificada));

        /// <summary>
        /// GroupBy groups are never empty, so First is always safe here; a subject missing from
        /// Disciplina (left join) gives "". The recovered counts first check that the row's table
        /// has a Recuperada column, so a row set without that column yields 0 instead of failing on
        /// the lookup. The limits stay at 0 for the caller to fill.
        /// </summary>
        public static FaltasPorDisciplina PorDisciplina(IGrouping<int, DataRow> g, string grupo = null) => new FaltasPorDisciplina
        {
            IdDisciplina = g.Key,
            Disciplina = g.First()["Designacao"] as string ?? "",
            GrupoApoio = grupo,
            FaltasInjustificadas = Conta(g, TipoFalta.Presenca, false),
            FaltasJustificadas = Conta(g, TipoFalta.Presenca, true),
            FaltasMaterial = Conta(g, TipoFalta.FaltaMaterial),
            FaltasDisciplinares = Conta(g, TipoFalta.ParticipaçãoDisciplinar),
            Faltas_Pontualidade = Conta(g, TipoFalta.Pontualidade),
            Faltas_TPC = Conta(g, TipoFalta.TPC),
            Faltas_RecuperaI = g.Count(f => f.Table.Columns.Contains("Recuperada") && (bool)f["Recuperada"] && !(bool)f["Justificada"]),
            Faltas_RecuperaJ = g.Count(f => f.Table.Columns.Contains("Recuperada") && (bool)f["Recuperada"] && (bool)f["Justificada"]),
        };
    }
}

namespace InovarServices.Consulta
{
    /// <summary>An enrolment's absences per subject (Falta of each teaching type's database), with the class's limits (LimiteFaltas).</summary>
    public partial class FaltasPorDisciplinaLoader
    {
        /// <summary>
        /// Counts every Falta row of the enrolment, with no date filter, against the class's
        /// limits.
        /// </summary>
        public List<FaltasPorDisciplina> LoadFromSession(int turmaId, int matriculaId) => Load(BdItem.basico, turmaId, matriculaId);

        /// <summary>The same count for a secondary enrolment (regular database).</summary>
        public List<FaltasPorDisciplina> LoadFromSessionPro(int alunoId, int turmaId, int anoLectivo, int matriculaId) => Load(BdItem.basico, turmaId, matriculaId);

        /// <summary>Each of the student's vocational enrolments of the year, with its absences per subject.</summary>
        public Dictionary<int, List<FaltasPorDisciplina>> LoadFromSessionRecorrente(int alunoId, int turmaId, int anoLectivo, List<int> matriculas) =>
            matriculas.ToDictionary(m => m, m => Load(BdItem.profissional, Convert.ToInt32(Sql.Scalar(BdItem.profissional, "SELECT Fk_Turma FROM Matricula WHERE Pk_Matricula = @p0", m)), m));

        /// <summary>A vocational student's absences from support lessons, per subject and support group.</summary>
        public List<FaltasPorDisciplina> LoadFaltasApoiosPro(int alunoId, int turmaId, int anoLectivo, int matriculaId) =>
            FaltasApoio.Linhas(BdItem.profissional, alunoId, anoLectivo).GroupBy(r => (Disciplina: Convert.ToInt32(r["Fk_Disciplina"]), Grupo: r["Grupo"] as string ?? ""))
                .Select(g => ContagemFaltas.PorDisciplina(new Grupo(g.Key.Disciplina, g), g.Key.Grupo)).ToList();

        /// <summary>
        /// Only subjects with at least one absence appear in the list. Subjects are read from
        /// Falta, not from the class's subject list.
        /// </summary>
        private static List<FaltasPorDisciplina> Load(BdItem bd, int turmaId, int matriculaId)
        {
            // One LimiteFaltas row per subject is expected: a second row for the same subject in
            // the class makes ToDictionary throw.
            var limites = Sql.Q(bd, "SELECT Fk_Disciplina, MaximoFaltas, MaximoFaltasInjustificadas FROM LimiteFaltas WHERE Fk_Turma = @p0", turmaId).Rows.Cast<DataRow>()
                .ToDictionary(r => Convert.ToInt32(r["Fk_Disciplina"]));
            // GroupBy keeps the order in which keys first appear, so the ORDER BY on the subject
            // name also sorts the resulting list.
            return Sql.Q(bd, "SELECT f.Fk_Disciplina, f.Fk_TipoFalta, f.Justificada, f.Recuperada, d.Designacao FROM Falta f LEFT JOIN Disciplina d ON d.Pk_Disciplina = f.Fk_Disciplina " +
                             "WHERE f.Fk_Matricula = @p0 ORDER BY d.Designacao", matriculaId).Rows.Cast<DataRow>()
                .GroupBy(r => Convert.ToInt32(r["Fk_Disciplina"])).Select(g =>
                {
                    // Counting comes first; the limits are copied in only when the class defines
                    // them for this subject.
                    var faltas = ContagemFaltas.PorDisciplina(g);
                    if (limites.TryGetValue(g.Key, out var limite))
                    {
                        faltas.MaximoFaltas = Convert.ToDouble(limite["MaximoFaltas"]);
                        faltas.MaximoFaltasInjustificadas = Convert.ToDouble(limite["MaximoFaltasInjustificadas"]);
                    }
                    return faltas;
                }).ToList();
        }

        /// <summary>
        /// A minimal IGrouping. It lets rows grouped by the (subject, group) pair go to
        /// PorDisciplina, which wants an int key; Key carries only the subject id, and the group
        /// name travels as the separate argument.
        /// </summary>
        private class Grupo : List<DataRow>, IGrouping<int, DataRow>
        {
            public Grupo(int key, IEnumerable<DataRow> rows) : base(rows) { Key = key; }
            public int Key { get; }
        }
    }

    public partial class MatriculaService
    {
        /// <summary>The student's vocational enrolments in the school year.</summary>
        public List<int> DaPKMatriculaRecorrente(int alunoId, int anoLectivo) =>
            Sql.Q(BdItem.profissional, "SELECT Pk_Matricula FROM Matricula WHERE Fk_Aluno = @p0 AND AnoLectivo = @p1 ORDER BY Pk_Matricula", alunoId, anoLectivo)
                .Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToList();
    }

    /// <summary>Absences from support lessons (FaltaApoio of the regular and vocational databases).</summary>
    internal static class FaltasApoio
    {
        public static List<DataRow> Linhas(BdItem bd, int alunoId, int anoLectivo, string filtro = "", params object[] valores) =>
            Sql.Q(bd, "SELECT f.*, d.Designacao FROM FaltaApoio f LEFT JOIN Disciplina d ON d.Pk_Disciplina = f.Fk_Disciplina " +
                      "WHERE f.Fk_Aluno = @p0 AND f.AnoLectivo = @p1 " + filtro + " ORDER BY d.Designacao, f.Grupo, f.Data, f.HoraInicio",
                new object[] { alunoId, anoLectivo }.Concat(valores).ToArray())
                .Rows.Cast<DataRow>().ToList();
    }
}

namespace InovarServices.DALDTOs
{
    /// <summary>A student's absences from the support lessons of a subject, as the class director sees them.</summary>
    public partial class DTOFaltasAlunoDirectorTurma
    {
        public int IDDisciplina { get; set; }
        public string Disciplina { get; set; }
        /// <summary>
        /// In GetFaltasApoio, FaltaI and FaltaJ hold unexcused and excused Presenca absences;
        /// FaltaM, FaltaD, FaltaP and Falta_TPC hold the material, disciplinary, punctuality and
        /// homework kinds, whatever their excused state.
        /// </summary>
        public double FaltaI { get; set; }
        public double FaltaJ { get; set; }
        public double FaltaM { get; set; }
        public double FaltaD { get; set; }
        public double FaltaP { get; set; }
        public double Falta_TPC { get; set; }
        /// <summary>
        /// The teacher and group parts of the grouping key; the subject part is IDDisciplina.
        /// </summary>
        public Apoio InformacaoApoio { get; set; }

        public partial class Apoio
        {
            /// <summary>
            /// The Fk_ProfessorApoio the rows were grouped by.
            /// </summary>
            public int IDProfessorApoio { get; set; }
            public string Grupo { get; set; }
        }
    }

    /// <summary>An absence from a support lesson.</summary>
    public partial class DTOFaltaApoio
    {
        public DateTime DataFalta { get; set; }
        public string HoraInicio { get; set; }
        public string HoraTermo { get; set; }
        public int FK_TipoFalta { get; set; }
        /// <summary>
        /// The kind's description, or "" when the id has no TipoFalta row.
        /// </summary>
        public string TipoFalta { get; set; }
    }
}

namespace InovarProfissionalDAL.DALDTOs
{
    /// <summary>An absence from a vocational support lesson.</summary>
    public partial class DTOFaltaApoioDiscriminado
    {
        public DateTime Data_Falta { get; set; }
        public string HoraInicio { get; set; }
        public string HoraFim { get; set; }
        public int FK_TipoFalta { get; set; }
        /// <summary>
        /// The kind's description, or "" when the id is unknown; HoraFim above comes from the
        /// HoraTermo column.
        /// </summary>
        public string DescricaoFalta { get; set; }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class ApoiosService
    {
        /// <summary>The enrolment's student's absences in the subject's support lessons with the teacher and group, in the enrolment's school year.</summary>
        public List<DTOFaltaApoio> DaListaFaltasApoioAluno(int idDisciplina, int idProfessorApoio, string grupo, int idMatricula)
        {
            // The enrolment is read only for its student and school year, because FaltaApoio rows
            // are keyed by student and year, not by enrolment.
            var matricula = new InovarDal.DALENSINOBASICO.Matricula(idMatricula);
            var tipos = Consulta.TiposFalta.Descricoes();
            // The three values fill @p2 to @p4 in order, and a null group is sent as "".
            return Consulta.FaltasApoio.Linhas(BdItem.basico, matricula.Fk_Aluno, matricula.AnoLectivo, "AND f.Fk_Disciplina = @p2 AND f.Fk_ProfessorApoio = @p3 AND f.Grupo = @p4",
                    idDisciplina, idProfessorApoio, grupo ?? "")
                .Select(r => new DTOFaltaApoio
                {
                    DataFalta = (DateTime)r["Data"],
                    HoraInicio = r["HoraInicio"] as string ?? "",
                    HoraTermo = r["HoraTermo"] as string ?? "",
                    FK_TipoFalta = Convert.ToInt32(r["Fk_TipoFalta"]),
                    TipoFalta = tipos.TryGetValue(Convert.ToInt32(r["Fk_TipoFalta"]), out var d) ? d : "",
                }).ToList();
        }
    }

    public partial class MatriculasNovoLayoutService
    {
        /// <summary>The school year of a regular enrolment; 0 when there is none.</summary>
        public int DaAnoLectivoDaMatricula(int idMatricula) => new InovarDal.DALENSINOBASICO.Matricula(idMatricula).AnoLectivo;
    }
}

namespace InovarProfissionalDAL.DAL
{
    public partial class ApoiosService
    {
        /// <summary>The student's absences in the subject's support group between the dates.</summary>
        public List<DALDTOs.DTOFaltaApoioDiscriminado> GetFaltasApoioAlunoDisciplinaDiscriminado(int idAluno, int idDisciplina, string grupo, DateTime dataInicio, DateTime dataFim)
        {
            var tipos = InovarServices.Consulta.TiposFalta.Descricoes();
            // The range runs from midnight of dataInicio to just before midnight after dataFim, so
            // any time of day on dataFim still includes that whole day.
            return Sql.Q(BdItem.profissional,
                "SELECT Data, HoraInicio, HoraTermo, Fk_TipoFalta FROM FaltaApoio WHERE Fk_Aluno = @p0 AND Fk_Disciplina = @p1 AND Grupo = @p2 AND Data >= @p3 AND Data < @p4 ORDER BY Data, HoraInicio",
                idAluno, idDisciplina, grupo ?? "", dataInicio.Date, dataFim.Date.AddDays(1)).Rows.Cast<DataRow>().Select(r => new DALDTOs.DTOFaltaApoioDiscriminado
                {
                    Data_Falta = (DateTime)r["Data"],
                    HoraInicio = r["HoraInicio"] as string ?? "",
                    HoraFim = r["HoraTermo"] as string ?? "",
                    FK_TipoFalta = Convert.ToInt32(r["Fk_TipoFalta"]),
                    DescricaoFalta = tipos.TryGetValue(Convert.ToInt32(r["Fk_TipoFalta"]), out var d) ? d : "",
                }).ToList();
        }
    }
}

namespace InovarServices.AtividadesNaoLetivas
{
    /// <summary>A non-teaching activity the student is signed up to, with the sessions attended and the absences.</summary>
    public partial class AtividadeComFalta
    {
        public partial class Registo
        {
            public DateTime Data { get; set; }
            public string Hora { get; set; }
            /// <summary>
            /// The raw Fk_TipoFalta id; the description is not looked up here.
            /// </summary>
            public int IdTipo { get; set; }
        }

        public string nomeAtividade { get; set; }
        /// <summary>
        /// These counts cover only the sessions marked not present.
        /// </summary>
        public int numFI { get; set; }
        public int numFJ { get; set; }
        public int numFM { get; set; }
        public int numFD { get; set; }
        public int numFP { get; set; }
        public int numTPC { get; set; }
        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public List<Registo> lPresencas { get; set; } = new List<Registo>();
        public List<Registo> lFaltas { get; set; } = new List<Registo>();
    }

    /// <summary>A regular student's absences from support lessons (FaltaApoio) and from non-teaching activities (PresencaActividadeNaoLectiva).</summary>
    public partial class FaltasApoioAtivLoader
    {
        /// <summary>Per subject, support teacher and group, the student's support absences of the school year by kind.</summary>
        public List<DTOFaltasAlunoDirectorTurma> GetFaltasApoio(int idAluno, int anoLectivo) =>
            Consulta.FaltasApoio.Linhas(BdItem.basico, idAluno, anoLectivo)
                .GroupBy(r => (Disciplina: Convert.ToInt32(r["Fk_Disciplina"]), Professor: Convert.ToInt32(r["Fk_ProfessorApoio"]), Grupo: r["Grupo"] as string ?? ""))
                .Select(g => new DTOFaltasAlunoDirectorTurma
                {
                    IDDisciplina = g.Key.Disciplina,
                    Disciplina = g.First()["Designacao"] as string ?? "",
                    FaltaI = ContagemFaltas.Conta(g, TipoFalta.Presenca, false),
                    FaltaJ = ContagemFaltas.Conta(g, TipoFalta.Presenca, true),
                    FaltaM = ContagemFaltas.Conta(g, TipoFalta.FaltaMaterial),
                    FaltaD = ContagemFaltas.Conta(g, TipoFalta.ParticipaçãoDisciplinar),
                    FaltaP = ContagemFaltas.Conta(g, TipoFalta.Pontualidade),
                    Falta_TPC = ContagemFaltas.Conta(g, TipoFalta.TPC),
                    InformacaoApoio = new DTOFaltasAlunoDirectorTurma.Apoio { IDProfessorApoio = g.Key.Professor, Grupo = g.Key.Grupo },
                }).ToList();

        /// <summary>Each non-teaching activity of the school year with the student's registered sessions: those attended and the absences by kind.</summary>
        public List<AtividadeComFalta> GetFaltasAtividades(int idAluno, int anoLectivo) =>
            Sql.Q(BdItem.basico,
                "SELECT a.Actividade, p.Pk_ProfessorActividadeNaoLectiva, r.Data, r.Hora, r.Presente, r.Fk_TipoFalta, r.Justificada FROM PresencaActividadeNaoLectiva r " +
                "JOIN ProfessorActividadesNaoLectiva p ON p.Pk_ProfessorActividadeNaoLectiva = r.Fk_ProfessorActividadeNaoLectiva " +
                "LEFT JOIN ActividadesNaoLectiva a ON a.Pk_ActividadeNaoLectiva = p.Fk_ActividadeNaoLectiva " +
                "WHERE r.Fk_Aluno = @p0 AND p.AnoLectivo = @p1 ORDER BY a.Actividade, r.Data, r.Hora", idAluno, anoLectivo).Rows.Cast<DataRow>()
                .GroupBy(r => Convert.ToInt32(r["Pk_ProfessorActividadeNaoLectiva"])).Select(g =>
                {
                    // The kind counts use only the rows with Presente false, so a present row that
                    // carries a Fk_TipoFalta is never counted.
                    var faltas = g.Where(r => !(bool)r["Presente"]).ToList();
                    // A local function shared by both lists; it reads Fk_TipoFalta from present
                    // rows too.
                    AtividadeComFalta.Registo Registo(DataRow r) => new AtividadeComFalta.Registo { Data = (DateTime)r["Data"], Hora = r["Hora"] as string ?? "", IdTipo = Convert.ToInt32(r["Fk_TipoFalta"]) };
                    // Rows are grouped by the teacher-activity link key, so one activity run by
                    // two teachers gives two entries that share a name.
                    return new AtividadeComFalta
                    {
                        nomeAtividade = g.First()["Actividade"] as string ?? "",
                        numFI = ContagemFaltas.Conta(faltas, TipoFalta.Presenca, false),
                        numFJ = ContagemFaltas.Conta(faltas, TipoFalta.Presenca, true),
                        numFM = ContagemFaltas.Conta(faltas, TipoFalta.FaltaMaterial),
                        numFD = ContagemFaltas.Conta(faltas, TipoFalta.ParticipaçãoDisciplinar),
                        numFP = ContagemFaltas.Conta(faltas, TipoFalta.Pontualidade),
                        numTPC = ContagemFaltas.Conta(faltas, TipoFalta.TPC),
                        lPresencas = g.Where(r => (bool)r["Presente"]).Select(Registo).ToList(),
                        lFaltas = faltas.Select(Registo).ToList(),
                    };
                }).ToList();
    }
}

namespace InovarDal.DALMISI
{
    /// <summary>A kind of absence (TipoFalta table).</summary>
    public partial class TipoFaltum : ActiveRecord<TipoFaltum>
    {
        /// <summary>
        /// Built once per type, as a static, for the TipoFalta table, with Pk_TipoFalta as its key
        /// and Descricao as a string column.
        /// </summary>
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("TipoFalta", DB.Provider, "Pk_TipoFalta", (DbType.String, new[] { "Descricao" }));
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>
        /// TiposFalta.Descricoes keys its dictionary on this id.
        /// </summary>
        public int Pk_TipoFalta => GetColumnValue<int>("Pk_TipoFalta");
        public string Descricao => GetColumnValue<string>("Descricao");
    }

    public partial class TipoFaltumCollection : ActiveList<TipoFaltum, TipoFaltumCollection> { }
}

namespace i9.Services.AtividadesExtra.Services
{
    /// <summary>An absence from an extracurricular activity.</summary>
    public partial class FaltaAtivExtra
    {
        public DateTime Data { get; set; }
        public string Hora { get; set; }
        /// <summary>
        /// The raw kind id; the row's Justificada flag is not kept here, but the FI and FJ counts
        /// use it.
        /// </summary>
        public int IdTipoFalta { get; set; }
    }

    /// <summary>A student's absences from one extracurricular activity, by kind.</summary>
    public partial class AtividadeExtraAssiduidade
    {
        public string NomeAtividade { get; set; }
        /// <summary>
        /// FI and FJ count unexcused and excused Presenca rows; FM, FD, FP and TPC count their
        /// kinds whatever the excused state.
        /// </summary>
        public int FI { get; set; }
        public int FJ { get; set; }
        public int FM { get; set; }
        public int FD { get; set; }
        public int FP { get; set; }
        public int TPC { get; set; }
        /// <summary>
        /// Holds every row of the activity, of any kind, in date and time order.
        /// </summary>
        public List<FaltaAtivExtra> Faltas { get; set; } = new List<FaltaAtivExtra>();
    }

    public static partial class ConsultaFaltasService
    {
        /// <summary>Per extracurricular activity, the student's absences of the school year.</summary>
        public static List<AtividadeExtraAssiduidade> GetAssiduidade(int anoLectivo, int alunoId) =>
            Sql.Q(BdItem.basico, "SELECT Atividade, Data, Hora, Fk_TipoFalta, Justificada FROM AtividadeExtraFalta WHERE AnoLectivo = @p0 AND Fk_Aluno = @p1 ORDER BY Atividade, Data, Hora",
                anoLectivo, alunoId).Rows.Cast<DataRow>().GroupBy(r => r["Atividade"] as string ?? "").Select(g => new AtividadeExtraAssiduidade
                {
                    NomeAtividade = g.Key,
                    FI = InovarServices.ContagemFaltas.Conta(g, TipoFalta.Presenca, false),
                    FJ = InovarServices.ContagemFaltas.Conta(g, TipoFalta.Presenca, true),
                    FM = InovarServices.ContagemFaltas.Conta(g, TipoFalta.FaltaMaterial),
                    FD = InovarServices.ContagemFaltas.Conta(g, TipoFalta.ParticipaçãoDisciplinar),
                    FP = InovarServices.ContagemFaltas.Conta(g, TipoFalta.Pontualidade),
                    TPC = InovarServices.ContagemFaltas.Conta(g, TipoFalta.TPC),
                    Faltas = g.Select(r => new FaltaAtivExtra { Data = (DateTime)r["Data"], Hora = r["Hora"] as string ?? "", IdTipoFalta = Convert.ToInt32(r["Fk_TipoFalta"]) }).ToList(),
                }).ToList();
    }
}
