using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using InovarDal.DataAcessFactorys;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;

namespace InovarServices.DALDTOs
{
    /// <summary>A guardian's name and address.</summary>
    public partial class DTOEncEducacao
    {
        public string CP4 { get; set; } = "";
        public string CP3 { get; set; } = "";
    }

    /// <summary>An assessment parameter and the grade a student got in it.</summary>
    public partial class DTOParametroAvaliacaoNota
    {
        public string Parametro { get; set; }
        public string NotaDescricao { get; set; }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class TurmaService
    {
        public string DaDesignacaoTurma(int idTurma) => new InovarDal.DALENSINOBASICO.Turma(idTurma).Designacao ?? "";

        /// <summary>The class's school year (NomeAnoEscolar).</summary>
        public int GetFKAnoDaTurma(int idTurma) => new InovarDal.DALENSINOBASICO.Turma(idTurma).Fk_Ano;
    }

    public partial class TurmaServiceNovoLayout
    {
        /// <summary>The name of the class's teaching level (e.g. "2.º Ciclo").</summary>
        public string DaNivelEnsinoTurma(int idTurma) =>
            Sql.Scalar(BdItem.Ident, "SELECT n.Designacao FROM NomeAnoEscolar a JOIN NivelEnsino n ON n.Pk_NivelEnsino = a.Fk_NivelEnsino WHERE a.Pk_NomeAnoEscolar = @p0",
                new InovarDal.DALENSINOBASICO.Turma(idTurma).Fk_Ano) as string ?? "";

        /// <summary>Every level, true for the one the given teaching level (NivelEnsino row) is, by its Codigo.</summary>
        public Dictionary<NivelEnsino, bool> VerificaNivel(int idNivelEnsino)
        {
            var codigo = Sql.Scalar(BdItem.Ident, "SELECT Codigo FROM NivelEnsino WHERE Pk_NivelEnsino = @p0", idNivelEnsino) as string ?? "";
            return Enum.GetValues(typeof(NivelEnsino)).Cast<NivelEnsino>().Distinct()
                .ToDictionary(n => n, n => string.Equals(n.ToString(), codigo, StringComparison.OrdinalIgnoreCase));
        }
    }

    public partial class UtilService
    {
        /// <summary>The title of the class's head teacher for a school year: educator, class teacher (1st cycle) or class director.</summary>
        public static string GetDirectorDesignation(int idAno) => Designacao(idAno, "Educador(a)", "Professor(a) Titular de Turma", "Diretor(a) de Turma");

        public static string GetDirectorDesignationMale(int idAno) => Designacao(idAno, "Educador", "Professor Titular de Turma", "Diretor de Turma");

        private static string Designacao(int idAno, string pre, string primeiro, string outro)
        {
            var codigo = Sql.Scalar(BdItem.Ident, "SELECT n.Codigo FROM NomeAnoEscolar a JOIN NivelEnsino n ON n.Pk_NivelEnsino = a.Fk_NivelEnsino WHERE a.Pk_NomeAnoEscolar = @p0", idAno) as string ?? "";
            if (codigo == "PreEscolar" || codigo == "PréEscolar") return pre;
            return codigo == "PrimeiroCiclo" ? primeiro : outro;
        }
    }

    public partial class ProfessorService
    {
        public EquipaPedagogicaSintese DaEquipaPedagogicaSinteses(int idMatricula, int periodo) => Sintese(idMatricula, periodo, false);

        public EquipaPedagogicaSintese DaEquipaPedagogicaSintesesIntercalar(int idMatricula, int periodo) => Sintese(idMatricula, periodo, true);

        private static EquipaPedagogicaSintese Sintese(int idMatricula, int periodo, bool intercalar)
        {
            var rows = Sql.Q(BdItem.basico, "SELECT ApreciacaoGlobal, MedidasApoio FROM EquipaPedagogicaSintese WHERE Fk_Matricula = @p0 AND Periodo = @p1 AND Intercalar = @p2", idMatricula, periodo, intercalar);
            if (rows.Rows.Count == 0) return new EquipaPedagogicaSintese();
            return new EquipaPedagogicaSintese { ApreciacaoGlobal = rows.Rows[0]["ApreciacaoGlobal"] as string ?? "", MedidasApoio = rows.Rows[0]["MedidasApoio"] as string ?? "" };
        }
    }

    /// <summary>The start and end of a term.</summary>
    public partial class DatasPeriodo
    {
        public int Periodo { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
    }

    public partial class AnoLectivoService
    {
        /// <summary>The three terms of the school year with their dates; none when the year is not set up.</summary>
        public List<DatasPeriodo> DaListaDatasPeriodos(int anoLectivo) => Datas(anoLectivo, false);

        public List<DatasPeriodo> DaListaDatasPeriodosAnoLectivo(int anoLectivo) => DaListaDatasPeriodos(anoLectivo);
    }

    public partial class MatriculasNovoLayoutService
    {
        /// <summary>The end-of-year mention (e.g. "Transitou") of the enrolment in that class; "" when none.</summary>
        public string ListarMencaoByIdMatricula(int idMatricula, int idTurma) =>
            Sql.Scalar(BdItem.basico, "SELECT Mencao FROM Matricula WHERE Pk_Matricula = @p0 AND Fk_Turma = @p1", idMatricula, idTurma) as string ?? "";
    }

    public partial class PDAsService
    {
        /// <summary>True when the class counts attendance by days instead of lessons.</summary>
        public bool PorDia(int idTurma) => Sql.Scalar(BdItem.basico, "SELECT PDAsPorDia FROM Turma WHERE Pk_Turma = @p0", idTurma) is bool b && b;
    }
}

// The portal's assessment reads (the term reports' absences and syntheses, the extra activities' assessments).
namespace i9.Services.AtividadesExtra.Services
{
    using InovarMais.Core.Shared;

    public static partial class ConsultaService
    {
        /// <summary>
        /// Writes into each row (matched by the subject name in colDisciplina) the student's absences between the dates and,
        /// with sinteses, the descriptive synthesis and qualitative assessment of the period.
        /// </summary>
        public static void GetAvaliacaoParaReports(ref DataTable tabela, int idAluno, int anoLectivo, int periodo, DateTime inicio, DateTime termo, bool sinteses,
            string colDisciplina, string colSintese, string colQualitativa, string colFJ, string colFI, string colFT)
        {
            var faltas = Sql.Q(BdItem.basico,
                "SELECT d.Designacao, count(*) FILTER (WHERE f.Justificada) AS FJ, count(*) FILTER (WHERE NOT f.Justificada) AS FI FROM Falta f " +
                "JOIN Matricula m ON m.Pk_Matricula = f.Fk_Matricula JOIN Disciplina d ON d.Pk_Disciplina = f.Fk_Disciplina " +
                "WHERE m.Fk_Aluno = @p0 AND m.AnoLectivo = @p1 AND f.Data::date BETWEEN @p2::date AND @p3::date GROUP BY d.Designacao", idAluno, anoLectivo, inicio, termo)
                .Rows.Cast<DataRow>().ToDictionary(r => (string)r["Designacao"], r => new[] { Convert.ToInt32(r["FJ"]), Convert.ToInt32(r["FI"]) });
            var textos = Sql.Q(BdItem.basico,
                "SELECT d.Designacao, a.SinteseDescritiva, a.Mencao FROM AvaliacaoPeriodo a JOIN Matricula m ON m.Pk_Matricula = a.Fk_Matricula JOIN Disciplina d ON d.Pk_Disciplina = a.Fk_Disciplina " +
                "WHERE m.Fk_Aluno = @p0 AND m.AnoLectivo = @p1 AND a.Periodo = @p2 AND NOT a.Intercalar", idAluno, anoLectivo, periodo)
                .Rows.Cast<DataRow>().GroupBy(r => (string)r["Designacao"]).ToDictionary(g => g.Key, g => g.First());
            foreach (var col in new[] { colSintese, colQualitativa, colFJ, colFI, colFT })
                if (!tabela.Columns.Contains(col)) tabela.Columns.Add(col, typeof(string));
            foreach (DataRow row in tabela.Rows)
            {
                var disciplina = Convert.ToString(row[colDisciplina]);
                var f = faltas.TryGetValue(disciplina, out var contagem) ? contagem : new[] { 0, 0 };
                row[colFJ] = f[0].ToString();
                row[colFI] = f[1].ToString();
                row[colFT] = (f[0] + f[1]).ToString();
                if (sinteses && textos.TryGetValue(disciplina, out var texto))
                {
                    row[colSintese] = texto["SinteseDescritiva"] as string ?? "";
                    row[colQualitativa] = texto["Mencao"] as string ?? "";
                }
            }
        }
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class UtilService
    {
        /// <summary>First and last name, each word with a capital first letter.</summary>
        public string ReduzNomeEColocaPriLetraMaiuscula(string nome)
        {
            var partes = (nome ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (partes.Length > 2) partes = new[] { partes[0], partes[partes.Length - 1] };
            return string.Join(" ", partes.Select(p => CultureInfo.GetCultureInfo("pt-PT").TextInfo.ToTitleCase(p.ToLowerInvariant())));
        }

        /// <summary>True when there is a real date (not the empty minimum date).</summary>
        public bool EData(DateTime? data) => data.HasValue && data.Value > DateTime.MinValue && data.Value.Year > 1900;
    }
}

namespace InovarServices.EnsinoBasico
{
    // Belongs to InovarServices.EnsinoBasico.MatriculaService (CS15 names it there): it moves with the rest of the class.
    public partial class MatriculaService
    {
        /// <summary>The guardian's name and address (the Ident database's guardians).</summary>
        public DTOEncEducacao DaDadosEncarregadoEducacao(int idEncarregado) => new EnsinoSecundario.MatriculaService().DaDadosEncarregadoEducacao(idEncarregado);

        /// <summary>The latest record (type, text, date) written on the enrolment up to the period; empty texts when none.</summary>
        public Tuple<string, string, DateTime?> ListarAverbamentoDoAluno(int idMatricula, int periodo)
        {
            var rows = Sql.Q(BdItem.basico, "SELECT Tipo, Descricao, Data FROM Averbamento WHERE Fk_Matricula = @p0 AND Periodo <= @p1 ORDER BY Periodo DESC, Data DESC LIMIT 1", idMatricula, periodo);
            if (rows.Rows.Count == 0) return new Tuple<string, string, DateTime?>("", "", null);
            var r = rows.Rows[0];
            return new Tuple<string, string, DateTime?>(r["Tipo"] as string ?? "", r["Descricao"] as string ?? "", r["Data"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["Data"]));
        }
    }
}
namespace InovarServices.Consulta
{
    public partial class ReportsService
    {
        /// <summary>The student's identification record.</summary>
        public InovarDal.DALIDENT.IdentAluno DaRegistoAluno(int idAluno) => new InovarDal.DALIDENT.IdentAluno(idAluno);
    }
}
