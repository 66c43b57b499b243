using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Caracterizacao.Helpers;
using InovarMais.Core.Shared;
using Newtonsoft.Json;

// Namespaces the characterisation form imports without using any of their types.
namespace InovarMais.Reporting.Interfaces { internal static class NamespaceMarker { } }
namespace InovarServices.DbGeneration { internal static class NamespaceMarker { } }

namespace Caracterizacao.Helpers
{
    /// <summary>How a characterisation question is answered.</summary>
    public enum TiposResposta { Texto = 1, OpcaoUnica = 2, OpcoesMultiplas = 3 }
}

namespace Caracterizacao.Config
{
    /// <summary>The characterisation questionnaire a class answers (kept in Turma.DadosExtra); empty: the general one.</summary>
    public partial class ConfigTurmaCaracterizacao
    {
        public string Questionario { get; set; }

        public string GetQuestionario() => Questionario ?? "";
    }
}

namespace Caracterizacao.ObjectPersister
{
    /// <summary>A question of the characterisation form with the student's answer (multiple choices as a JSON list).</summary>
    public partial class LinhaDadosExtra
    {
        public string Categoria { get; set; }
        public int OrdemCategoria { get; set; }
        public string Legenda { get; set; }
        public string Propriadade { get; set; }
        public int Ordem { get; set; }
        public TiposResposta TipoResposta { get; set; }
        public List<string> OpcoesRespostas { get; set; } = new List<string>();
        public bool Ativo { get; set; }
        public bool ToEdit { get; set; }
        public string Resposta { get; set; }
    }

    /// <summary>
    /// The characterisation forms of a school year (questions in DadosExtra, by questionnaire: "" the general one), the students'
    /// answers (DadosExtraAluno, by process number) and the forms submitted (DadosExtraSubmetido).
    /// </summary>
    public static partial class DadosExtraService
    {
        /// <summary>The questionnaire's questions with the student's answers, by category in order.</summary>
        public static Dictionary<string, List<LinhaDadosExtra>> GetExtrasAgrupados(string processo, int anoLectivo, string questionario)
        {
            var rows = Sql.Q(BdItem.Ident,
                "SELECT d.*, a.Resposta FROM DadosExtra d LEFT JOIN DadosExtraAluno a ON a.Propriedade = d.Propriedade AND a.Processo = @p0 AND a.AnoLectivo = d.AnoLectivo " +
                "WHERE d.AnoLectivo = @p1 AND d.Questionario = @p2 ORDER BY d.OrdemCategoria, d.Categoria, d.Ordem", processo, anoLectivo, questionario ?? "");
            return rows.Rows.Cast<DataRow>().Select(r => new LinhaDadosExtra
            {
                Categoria = r["Categoria"] as string ?? "",
                OrdemCategoria = Convert.ToInt32(r["OrdemCategoria"]),
                Legenda = r["Legenda"] as string ?? "",
                Propriadade = r["Propriedade"] as string ?? "",
                Ordem = Convert.ToInt32(r["Ordem"]),
                TipoResposta = (TiposResposta)Convert.ToInt32(r["TipoResposta"]),
                OpcoesRespostas = JsonConvert.DeserializeObject<List<string>>(r["OpcoesRespostas"] as string ?? "[]") ?? new List<string>(),
                Ativo = (bool)r["Ativo"],
                ToEdit = (bool)r["ToEdit"],
                Resposta = r["Resposta"] as string ?? "",
            }).GroupBy(l => l.Categoria).ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>The text shown above the questionnaire; empty when none is set.</summary>
        public static string GetTextoEnquadramento(int anoLectivo, string questionario) =>
            Sql.Scalar(BdItem.Ident, "SELECT Texto FROM DadosExtraEnquadramento WHERE AnoLectivo = @p0 AND Questionario = @p1", anoLectivo, questionario ?? "") as string ?? "";

        /// <summary>Whether the student has not yet submitted the school year's form.</summary>
        public static bool AlunoPodeResponderQuestionario(string processo, int anoLectivo) =>
            Sql.Scalar(BdItem.Ident, "SELECT 1 FROM DadosExtraSubmetido WHERE Processo = @p0 AND AnoLectivo = @p1", processo, anoLectivo) == null;

        /// <summary>Stores the answers over the ones given before and marks the school year's form submitted.</summary>
        public static void SaveExtrasAndSetSubmetido(string processo, int anoLectivo, List<LinhaDadosExtra> linhas)
        {
            foreach (var l in linhas)
                if (Sql.Execute(BdItem.Ident, "UPDATE DadosExtraAluno SET Resposta = @p3 WHERE Processo = @p0 AND AnoLectivo = @p1 AND Propriedade = @p2",
                        processo, anoLectivo, l.Propriadade, l.Resposta ?? "") == 0)
                    Sql.Execute(BdItem.Ident, "INSERT INTO DadosExtraAluno (Processo, AnoLectivo, Propriedade, Resposta) VALUES (@p0, @p1, @p2, @p3)",
                        processo, anoLectivo, l.Propriadade, l.Resposta ?? "");
            Sql.Execute(BdItem.Ident, "INSERT INTO DadosExtraSubmetido (Processo, AnoLectivo, SubmetidoEm) VALUES (@p0, @p1, now())", processo, anoLectivo);
        }
    }
}

namespace InovarServices.DALDTOs
{
    /// <summary>A parent of a student.</summary>
    public partial class DTOFiliacao
    {
        public string Nome { get; set; }
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class AlunoService
    {
        /// <summary>The student's father; null when none is recorded.</summary>
        public DALDTOs.DTOFiliacao DaDadosPaiAluno(int idAluno) => Filiacao(new InovarDal.DALIDENT.IdentAluno(idAluno).Pai);

        /// <summary>The student's mother; null when none is recorded.</summary>
        public DALDTOs.DTOFiliacao DaDadosMaeAluno(int idAluno) => Filiacao(new InovarDal.DALIDENT.IdentAluno(idAluno).Mae);

        private static DALDTOs.DTOFiliacao Filiacao(string nome) => string.IsNullOrWhiteSpace(nome) ? null : new DALDTOs.DTOFiliacao { Nome = nome };
    }
}

namespace InovarServices.Consulta
{
    public partial class MatriculaService
    {
        public partial class StudentDetail
        {
            /// <summary>The student's process number.</summary>
            public int Processo { get; set; }
        }
    }
}
