using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Shared;
using Newtonsoft.Json;

namespace InovarDal.QuestionariosCommonObjects
{
    /// <summary>A questionnaire: its id, title and sections of questions (kept as JSON in its table's Seccoes column).</summary>
    public partial class QQuestionario
    {
        public string ID { get; set; }
        public string Titulo { get; set; }
        public List<QSeccao> Seccoes { get; set; } = new List<QSeccao>();
    }

    /// <summary>The answers given to a questionnaire, by question id (kept as JSON in the answer table's Respostas column).</summary>
    public partial class QQuestionarioRespostas
    {
        public int Id { get; set; }
        public string IDQuestionario { get; set; }
        public Dictionary<string, List<QResposta>> Respostas { get; set; } = new Dictionary<string, List<QResposta>>();
    }

    public partial class QSeccao
    {
        public int Ordem { get; set; }
    }

    public partial class QPergunta
    {
        public int Ordem { get; set; }
        public bool RespostaObrigatoria { get; set; }
        /// <summary>The kind of answer (6: a whole number).</summary>
        public int TipoDeResposta { get; set; }
    }

    /// <summary>Reading and writing questionnaires and their answers in the Ident database.</summary>
    internal static class QStore
    {
        internal static T Questionario<T>(DataRow r, string pk) where T : QQuestionario, new() => new T
        {
            ID = Convert.ToString(r[pk]),
            Titulo = r["Titulo"] as string ?? "",
            Seccoes = JsonConvert.DeserializeObject<List<QSeccao>>(r["Seccoes"] as string ?? "[]") ?? new List<QSeccao>(),
        };

        internal static T Respostas<T>(DataRow r, string pk, string fkQuestionario) where T : QQuestionarioRespostas, new() => new T
        {
            Id = Convert.ToInt32(r[pk]),
            IDQuestionario = Convert.ToString(r[fkQuestionario]),
            Respostas = JsonConvert.DeserializeObject<Dictionary<string, List<QResposta>>>(r["Respostas"] as string ?? "{}") ?? new Dictionary<string, List<QResposta>>(),
        };

        internal static int Id(string id) => int.TryParse(id, out var n) ? n : 0;

        internal static string Json(object value) => JsonConvert.SerializeObject(value);
    }
}

namespace InovarServices
{
    using static UtilzadoresService;

    public static partial class UtilzadoresService
    {
        /// <summary>Whom a questionnaire lookup is for: the account (0: any) and the students it covers.</summary>
        public partial class UserApp
        {
            public int UserId { get; set; }
            public List<UserData> PermissoesAlunos { get; set; } = new List<UserData>();
        }
    }

    /// <summary>A questionnaire of the school year, open for answers from Inicio to Termo.</summary>
    public partial class QGeneris : QQuestionario
    {
        public DateTime Inicio { get; set; }
        public DateTime Termo { get; set; }
        public bool Anonimo { get; set; }

        /// <summary>Open today: started on or before today and ending today or later.</summary>
        public bool IsDisponivelParaResposta() => Inicio.Date <= DateTime.Now.Date && Termo >= DateTime.Now.Date;
    }

    /// <summary>The answers of an account for a student to a questionnaire.</summary>
    public partial class QGenerisResponse : QQuestionarioRespostas
    {
        public int IdUser { get; set; }
        public int IdAluno { get; set; }

        public QGenerisResponse() { }

        public QGenerisResponse(int idUser, int idAluno, string idQuestionario)
        {
            IdUser = idUser;
            IdAluno = idAluno;
            IDQuestionario = idQuestionario;
        }
    }

    /// <summary>The school year's questionnaires (table QGeneris) and the answers given to them (QGenerisResposta).</summary>
    public partial class QGenerisService
    {
        private static List<QGeneris> Questionarios(int anoLetivo, bool apenasDisponiveis) =>
            Sql.Q(BdItem.Ident, "SELECT * FROM QGeneris WHERE AnoLetivo = @p0 ORDER BY Termo, Pk_QGeneris", anoLetivo).Rows.Cast<DataRow>()
                .Select(Ler).Where(q => !apenasDisponiveis || q.IsDisponivelParaResposta()).ToList();

        private static QGeneris Ler(DataRow r)
        {
            var q = QStore.Questionario<QGeneris>(r, "Pk_QGeneris");
            q.Inicio = Convert.ToDateTime(r["Inicio"]);
            q.Termo = Convert.ToDateTime(r["Termo"]);
            q.Anonimo = r["Anonimo"] is bool anonimo && anonimo;
            return q;
        }

        /// <summary>Whether the student was answered for: by the account, or by anyone when the lookup is for no account (0).</summary>
        private static bool Respondido(string idQ, int userId, int idAluno) =>
            Sql.Scalar(BdItem.Ident, "SELECT 1 FROM QGenerisResposta WHERE Fk_QGeneris = @p0 AND Fk_Aluno = @p1 AND (@p2 = 0 OR Fk_Utilizador = @p2) LIMIT 1",
                QStore.Id(idQ), idAluno, userId) != null;

        private static bool Respondido(QGeneris q, UserApp user) => user.PermissoesAlunos.Any(a => Respondido(q.ID, user.UserId, a.idAluno));

        /// <summary>The questionnaires of the school year (only the open ones when asked) with whether they were answered; none for no student.</summary>
        public Dictionary<QGeneris, bool> GetQuestionariosComEstadoResposta(int anoLetivo, UserApp user, bool apenasDisponiveis)
        {
            if (!user.PermissoesAlunos.Any()) return new Dictionary<QGeneris, bool>();
            return Questionarios(anoLetivo, apenasDisponiveis).ToDictionary(q => q, q => Respondido(q, user));
        }

        /// <summary>The questionnaires not yet answered (only the open ones when asked).</summary>
        public List<QGeneris> GetQuestionariosPorResponder(int anoLetivo, UserApp user, bool apenasDisponiveis) =>
            GetQuestionariosComEstadoResposta(anoLetivo, user, apenasDisponiveis).Where(x => !x.Value).Select(x => x.Key).ToList();

        /// <summary>For each student, how many questionnaires are still to answer.</summary>
        public Dictionary<int, int> GetTotalQuestionariosPorResponderPorAluno(int anoLetivo, UserApp user, bool apenasDisponiveis)
        {
            var questionarios = Questionarios(anoLetivo, apenasDisponiveis);
            return user.PermissoesAlunos.GroupBy(a => a.idAluno)
                .ToDictionary(g => g.Key, g => questionarios.Count(q => !Respondido(q.ID, user.UserId, g.Key)));
        }

        /// <summary>The questionnaire of that id; null when there is none.</summary>
        public QGeneris GetQuestionario(string idQ) =>
            Sql.Q(BdItem.Ident, "SELECT * FROM QGeneris WHERE Pk_QGeneris = @p0", QStore.Id(idQ)).Rows.Cast<DataRow>().Select(Ler).FirstOrDefault();

        /// <summary>The account's answers for the student; null when none were given.</summary>
        public QGenerisResponse GetResposta(string idQ, int idUser, int idAluno)
        {
            var rows = Sql.Q(BdItem.Ident, "SELECT * FROM QGenerisResposta WHERE Fk_QGeneris = @p0 AND Fk_Utilizador = @p1 AND Fk_Aluno = @p2", QStore.Id(idQ), idUser, idAluno);
            if (rows.Rows.Count == 0) return null;
            var r = QStore.Respostas<QGenerisResponse>(rows.Rows[0], "Pk_QGenerisResposta", "Fk_QGeneris");
            r.IdUser = idUser;
            r.IdAluno = idAluno;
            return r;
        }

        /// <summary>Stores the answers, replacing the ones the account gave before for the student.</summary>
        public void SaveResposta(QGenerisResponse resposta)
        {
            var json = QStore.Json(resposta.Respostas);
            if (Sql.Execute(BdItem.Ident, "UPDATE QGenerisResposta SET Respostas = @p3, ModifiedOn = now() WHERE Fk_QGeneris = @p0 AND Fk_Utilizador = @p1 AND Fk_Aluno = @p2",
                    QStore.Id(resposta.IDQuestionario), resposta.IdUser, resposta.IdAluno, json) == 0)
                Sql.Execute(BdItem.Ident, "INSERT INTO QGenerisResposta (Fk_QGeneris, Fk_Utilizador, Fk_Aluno, Respostas, ModifiedOn) VALUES (@p0, @p1, @p2, @p3, now())",
                    QStore.Id(resposta.IDQuestionario), resposta.IdUser, resposta.IdAluno, json);
        }
    }

    /// <summary>The enrolment-renewal questionnaire of a school year (for one year level, or all).</summary>
    public partial class QRenovacao : QQuestionario
    {
    }

    /// <summary>A student's answers to the enrolment-renewal questionnaire.</summary>
    public partial class QRenovacaoResponse : QQuestionarioRespostas
    {
        public int IdAluno { get; set; }

        public QRenovacaoResponse() { }

        public QRenovacaoResponse(int idAluno, string idQuestionario)
        {
            IdAluno = idAluno;
            IDQuestionario = idQuestionario;
        }
    }

    /// <summary>The enrolment-renewal questionnaires (table QRenovacao) and the students' answers (QRenovacaoResposta).</summary>
    public partial class QRenovacaoService
    {
        public enum TipoResposta : byte { Inteiro = 6 }

        /// <summary>
        /// The active questionnaire of the school year for the year level of the student's enrolment that year: one made for
        /// that level before one for all levels; null when there is none.
        /// </summary>
        public QRenovacao GetQuestionarioParaAluno(int idAluno, int anoLetivo)
        {
            var nivel = Sql.Scalar(BdItem.basico, "SELECT Fk_Nivel FROM Matricula WHERE Fk_Aluno = @p0 AND AnoLectivo = @p1 ORDER BY Pk_Matricula DESC LIMIT 1", idAluno, anoLetivo);
            var rows = Sql.Q(BdItem.Ident,
                "SELECT * FROM QRenovacao WHERE AnoLetivo = @p0 AND Ativo AND (Fk_Nivel IS NULL OR Fk_Nivel = @p1) ORDER BY Fk_Nivel NULLS LAST, Pk_QRenovacao DESC LIMIT 1",
                anoLetivo, nivel is int n ? n : 0);
            return rows.Rows.Count == 0 ? null : QStore.Questionario<QRenovacao>(rows.Rows[0], "Pk_QRenovacao");
        }

        /// <summary>The student's answers to the questionnaire; null when none were given.</summary>
        public QRenovacaoResponse GetResposta(string idQ, int idAluno)
        {
            var rows = Sql.Q(BdItem.Ident, "SELECT * FROM QRenovacaoResposta WHERE Fk_QRenovacao = @p0 AND Fk_Aluno = @p1", QStore.Id(idQ), idAluno);
            if (rows.Rows.Count == 0) return null;
            var r = QStore.Respostas<QRenovacaoResponse>(rows.Rows[0], "Pk_QRenovacaoResposta", "Fk_QRenovacao");
            r.IdAluno = idAluno;
            return r;
        }

        /// <summary>Stores the student's answers, replacing any given before.</summary>
        public void SaveResposta(QRenovacaoResponse resposta)
        {
            var json = QStore.Json(resposta.Respostas);
            if (Sql.Execute(BdItem.Ident, "UPDATE QRenovacaoResposta SET Respostas = @p2, ModifiedOn = now() WHERE Fk_QRenovacao = @p0 AND Fk_Aluno = @p1",
                    QStore.Id(resposta.IDQuestionario), resposta.IdAluno, json) == 0)
                Sql.Execute(BdItem.Ident, "INSERT INTO QRenovacaoResposta (Fk_QRenovacao, Fk_Aluno, Respostas, ModifiedOn) VALUES (@p0, @p1, @p2, now())",
                    QStore.Id(resposta.IDQuestionario), resposta.IdAluno, json);
        }
    }

    public static partial class PreMatriculaService
    {
        /// <summary>Stores the student's answers to the enrolment questionnaire of the school year, with the name and document given.</summary>
        public static void SavePreMatricula(int idAluno, int anoLetivo, string nome, string numIdent, MatriculaQuestionarios.MatriculaDadosExtra dados)
        {
            var json = QStore.Json(dados);
            if (Sql.Execute(BdItem.Ident, "UPDATE PreMatricula SET Respostas = @p2, Nome = @p3, NumIdent = @p4 WHERE Fk_Aluno = @p0 AND AnoLetivo = @p1",
                    idAluno, anoLetivo, json, nome ?? "", numIdent ?? "") == 0)
                Sql.Execute(BdItem.Ident, "INSERT INTO PreMatricula (Fk_Aluno, AnoLetivo, Respostas, Nome, NumIdent) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    idAluno, anoLetivo, json, nome ?? "", numIdent ?? "");
        }
    }
}

namespace InovarServices.MatriculaQuestionarios
{
    public partial class MatriculaDadosExtra
    {
        public int IdAluno { get; set; }
        public int AnoLetivo { get; set; }

        public MatriculaDadosExtra() { }

        public MatriculaDadosExtra(int idAluno, int anoLetivo, string idQuestionario)
        {
            IdAluno = idAluno;
            AnoLetivo = anoLetivo;
            IDQuestionario = idQuestionario;
        }
    }

    public static partial class MatriculasDadosExtra_Service
    {
        /// <summary>The student's answers of the school year (PreMatricula); null when none were given.</summary>
        public static MatriculaDadosExtra GetRegisto(int idAluno, int anoLetivo)
        {
            var json = PreMatriculaService.GetPreMatriculaByIdAluno(idAluno, anoLetivo)?.Respostas;
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<MatriculaDadosExtra>(json);
        }
    }

    public static partial class Matricula_QuestionarioService
    {
        /// <summary>The enrolment questionnaire of that id (active or not); null when there is none.</summary>
        public static MatriculaDadosExtraQuestionario LoadByID(string id)
        {
            var seccoes = Sql.Q(BdItem.Ident, "SELECT Seccoes FROM MatriculaDadosExtraQuestionario WHERE Pk_MatriculaDadosExtraQuestionario = @p0", QStore.Id(id));
            if (seccoes.Rows.Count == 0) return null;
            return new MatriculaDadosExtraQuestionario
            {
                ID = id,
                Seccoes = JsonConvert.DeserializeObject<List<QSeccao>>(seccoes.Rows[0]["Seccoes"] as string ?? "[]") ?? new List<QSeccao>(),
            };
        }
    }
}

namespace InovarMais.Core.Extensions
{
    public static partial class StringExt
    {
        /// <summary>Whether the text is made of digits only (and not empty).</summary>
        public static bool IsOnlyNumeric(this string value) => !string.IsNullOrEmpty(value) && value.All(char.IsDigit);
    }
}
