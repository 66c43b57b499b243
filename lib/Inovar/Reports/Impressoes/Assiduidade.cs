using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InovarServices.Enumeracoes;

namespace InovarServices.Consulta
{
    public partial class ConfigInovarAlunos
    {
        /// <summary>The school runs extracurricular activities whose absences the portal shows.</summary>
        public bool UsaAtividadesExtra { get; set; }
    }
}

namespace InovarServices
{
    /// <summary>The portal's student settings as seen from one of the school's applications.</summary>
    public partial class ConfigInovarAlunosManager
    {
        /// <param name="app">The application asking; every one reads the same settings.</param>
        public ConfigInovarAlunosManager(AppItem app) { }

        public bool UsaAtividadesExtra() => Consulta.ConfigInovarAlunos.GetConfig()?.UsaAtividadesExtra ?? false;
    }
}

namespace InovarServices.EnsinoBasico
{
    /// <summary>Data of the basic-education printed maps.</summary>
    public partial class ImpressoesService
    {
        /// <summary>Map 0160: an enrolment's absences between two dates (columns Data, Hora, Disciplina, Faltas), in time order.</summary>
        public DataTable ImprimirMapa0160(int matriculaId, DateTime dataInicio, DateTime dataFim)
        {
            return Sql.Q(BdItem.basico,
                "SELECT to_char(f.Data, 'DD/MM/YYYY') AS Data, COALESCE(f.Hora, '') AS Hora, d.Designacao AS Disciplina, " +
                "CASE WHEN f.Justificada THEN 'Justificada' ELSE 'Injustificada' END AS Faltas " +
                "FROM Falta f LEFT JOIN Disciplina d ON d.Pk_Disciplina = f.Fk_Disciplina " +
                "WHERE f.Fk_Matricula = @p0 AND f.Data >= @p1 AND f.Data < @p2 ORDER BY f.Data, f.Hora", matriculaId, dataInicio.Date, dataFim.Date.AddDays(1));
        }
    }

    public partial class TurmaServiceNovoLayout
    {
        /// <summary>The class director's name; abreviado keeps the first and last names. Empty when the class has none.</summary>
        public string DaNomeDT(int idTurma, bool abreviado)
        {
            var nome = new InovarDal.DALIDENT.Professor(GLOBAL_.TurmaService.GetIdDirectorTurma(AppItem.Crs, idTurma)).Nome ?? "";
            var partes = nome.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return abreviado && partes.Length > 2 ? partes[0] + " " + partes[partes.Length - 1] : nome.Trim();
        }

        /// <summary>Each class's name with its year, e.g. "7º A".</summary>
        public Dictionary<int, string> DaNomeTurmasComAno(List<int> idsTurma)
        {
            return Sql.Q(BdItem.basico, "SELECT Pk_Turma, Fk_Ano, Designacao FROM Turma WHERE Pk_Turma = ANY(@p0)", idsTurma.ToArray()).Rows.Cast<DataRow>()
                .ToDictionary(r => Convert.ToInt32(r["Pk_Turma"]), r => $"{NomeAnoEscolarService.GetNomeAnoAbreviadoTurma(Convert.ToInt32(r["Fk_Ano"]))} {r["Designacao"]}");
        }
    }
}

namespace i9.Services.AtividadesExtra.Types
{
    /// <summary>An absence from an extracurricular activity, as the absence report lists it.</summary>
    public partial class FaltaRelatorio
    {
        public string Data { get; set; }
        public string Hora { get; set; }
        public string Disciplina { get; set; }
        public string Faltas { get; set; }
    }
}

namespace i9.Services.AtividadesExtra.Services
{
    public static partial class ConsultaFaltasService
    {
        /// <summary>A student's absences from extracurricular activities of a school year between two dates.</summary>
        public static List<Types.FaltaRelatorio> GetFaltasRelatorio(int anoLectivo, int alunoId, DateTime dataInicio, DateTime dataFim)
        {
            return Sql.Q(BdItem.basico,
                "SELECT to_char(Data, 'DD/MM/YYYY') AS Data, COALESCE(Hora, '') AS Hora, Atividade, CASE WHEN Justificada THEN 'Justificada' ELSE 'Injustificada' END AS Faltas " +
                "FROM AtividadeExtraFalta WHERE AnoLectivo = @p0 AND Fk_Aluno = @p1 AND Data >= @p2 AND Data < @p3 ORDER BY Data, Hora",
                anoLectivo, alunoId, dataInicio.Date, dataFim.Date.AddDays(1)).Rows.Cast<DataRow>()
                .Select(r => new Types.FaltaRelatorio { Data = r["Data"] as string, Hora = r["Hora"] as string, Disciplina = r["Atividade"] as string ?? "", Faltas = r["Faltas"] as string }).ToList();
        }
    }
}

namespace Relatorios.Alunos.EB166
{
    /// <summary>The absence list of a student between two dates.</summary>
    public partial class Formula
    {
        public partial class Dados
        {
            public string Data { get; set; }
            public string Hora { get; set; }
            public string Disciplina { get; set; }
            public string Faltas { get; set; }
        }

        public string NomeRelatorio { get; set; }
        public string Nome { get; set; }
        public string Turma { get; set; }
        public string DiretorTurma { get; set; }
        public string DataDeXaY { get; set; }
        public List<Dados> ListaDados { get; set; } = new List<Dados>();
    }
}

namespace i9.relatorios.consulta
{
    /// <summary>The student's absence report.</summary>
    public class CS13 : RelatorioBase
    {
        public CS13() : base("CS13") { }
    }
}
