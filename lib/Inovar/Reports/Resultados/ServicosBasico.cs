using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices.DALDTOs
{
    public partial class DTOCodigoPostal
    {
        public string CP4 { get; set; }
        public string CP3 { get; set; }
        public string Localidade { get; set; }
    }

    /// <summary>A class director (teacher).</summary>
    public partial class DTODirectorTurma
    {
        public int PK_Professor { get; set; }
        public string Nome { get; set; }
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class UtilService
    {
        /// <summary>The postal code of the MISI list; all empty when unknown.</summary>
        public DTOCodigoPostal DaDadosCodigoPostal(int idCodigoPostal)
        {
            var cp = new MISI.CodigoPostalService().GetCodigoPostal(idCodigoPostal);
            return new DTOCodigoPostal { CP4 = cp.Codigo4Dig ?? "", CP3 = cp.Codigo3Dig ?? "", Localidade = cp.Localidade ?? "" };
        }
    }
}

namespace InovarServices.Consulta
{
    public partial class ReportsService
    {
        /// <summary>The kinship's name (Parentesco of the Ident database); "" when unknown.</summary>
        public string DaNomeParentesco(int idParentesco) =>
            Sql.Scalar(BdItem.Ident, "SELECT Designacao FROM Parentesco WHERE Pk_Parentesco = @p0", idParentesco) as string ?? "";
    }
}

namespace InovarServices.EnsinoSecundario
{
    public partial class MatriculaService
    {
        /// <summary>The guardian's name and address (EncarregadoEducacao of the Ident database); all empty when unknown.</summary>
        public DTOEncEducacao DaDadosEncarregadoEducacao(int idEncarregado)
        {
            var rows = Sql.Q(BdItem.Ident, "SELECT Nome, Residencia, Fk_CodigoPostal FROM EncarregadoEducacao WHERE Pk_EncarregadoEducacao = @p0", idEncarregado);
            if (rows.Rows.Count == 0) return new DTOEncEducacao { Nome = "", Residencia = "", CP4 = "", CP3 = "", Localidade = "" };
            var row = rows.Rows[0];
            var cp = new GLOBAL_.UtilService().DaDadosCodigoPostal(row["Fk_CodigoPostal"] is int id ? id : 0);
            return new DTOEncEducacao { Nome = row["Nome"] as string ?? "", Residencia = row["Residencia"] as string ?? "", CP4 = cp.CP4, CP3 = cp.CP3, Localidade = cp.Localidade };
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class AnoLectivoService
    {
        /// <summary>The three periods of the school year, each to its interim date.</summary>
        public List<DatasPeriodo> DaListaDatasPeriodosAnoLectivoIntercalar(int anoLectivo) => Datas(anoLectivo, true);

        /// <summary>The periods of the school year with their start and end (or interim) dates; periods without both dates set are left out.</summary>
        private static List<DatasPeriodo> Datas(int anoLectivo, bool intercalar)
        {
            var lista = new List<DatasPeriodo>();
            var rows = Sql.Q(BdItem.Ident, "SELECT * FROM AnoLectivo WHERE Ano = @p0", anoLectivo);
            if (rows.Rows.Count == 0) return lista;
            var row = rows.Rows[0];
            for (int p = 1; p <= 3; p++)
            {
                if (!(row[$"P{p}DataInicio"] is DateTime inicio) || !(row[intercalar ? $"P{p}Intercalar" : $"P{p}DataFim"] is DateTime fim)) continue;
                lista.Add(new DatasPeriodo { Periodo = p, Inicio = inicio, Fim = fim });
            }
            return lista;
        }
    }

    /// <summary>The pedagogical team's summary of a student in a period.</summary>
    public partial class EquipaPedagogicaSintese
    {
        public string MedidasApoio { get; set; }
        public string ApreciacaoGlobal { get; set; }
    }

    public partial class TurmaServiceNovoLayout
    {
        /// <summary>The levels of the enrolment's class.</summary>
        public Dictionary<NivelEnsino, bool> VerificaNivelPelaMatricula(int matriculaId) =>
            VerificaAnoTurmaPelaTurma(new InovarDal.DALENSINOBASICO.Matricula(matriculaId).Fk_Turma);
    }

    public partial class TurmaService
    {
        /// <summary>The class name, with its year in front when comAno ("5.º A").</summary>
        public string DaNomeTurmaComAno(int idTurma, bool comAno)
        {
            var turma = new InovarDal.DALENSINOBASICO.Turma(idTurma);
            return comAno ? $"{new InovarDal.DALIDENT.NomeAnoEscolar(turma.Fk_Ano).Designacao}.º {turma.Designacao}" : turma.Designacao ?? "";
        }

        /// <summary>The class director; null when the class has none.</summary>
        public DTODirectorTurma DaDadosDirectorTurma(int idTurma)
        {
            var id = GLOBAL_.TurmaService.GetIdDirectorTurma(AppItem.Crs, idTurma);
            return id == 0 ? null : new DTODirectorTurma { PK_Professor = id, Nome = new InovarDal.DALIDENT.Professor(id).Nome };
        }
    }

    public partial class ImpressoesServiceNovoLayout
    {
        public byte[] ImprimeFotoAluno(int alunoId) => new AlunoService().DaFoto(alunoId);
    }

    /// <summary>The term prints: one row per subject the enrolment was graded in.</summary>
    public partial class ImpressoesService
    {
        /// <summary>Assessment sheet of the period (lessons and absences within the period, or from the year's start).</summary>
        public DataTable ImprimirMapa015(int turmaId, int matriculaId, int periodo, bool totalPorPeriodo, List<DatasPeriodo> datas, bool usaSumarios, bool intercalar) =>
            Mapa(matriculaId, turmaId, periodo, intercalar, totalPorPeriodo, datas, usaSumarios);

        /// <summary>Interim assessment sheet (datas are the interim dates).</summary>
        public DataTable ImprimirMapa015a(int turmaId, int matriculaId, int periodo, bool totalPorPeriodo, List<DatasPeriodo> datas, bool usaSumarios) =>
            Mapa(matriculaId, turmaId, periodo, true, totalPorPeriodo, datas, usaSumarios);

        /// <summary>Results of the period, lessons and absences counted within it.</summary>
        public DataTable ImprimirMapa016(int matriculaId, int periodo, int turmaId, bool usaSumarios, bool intercalar, bool acumulado) =>
            Mapa(matriculaId, turmaId, periodo, intercalar, !acumulado, new AnoLectivoService().DaListaDatasPeriodosAnoLectivo(new InovarDal.DALENSINOBASICO.Turma(turmaId).AnoLectivo), usaSumarios);

        public DataTable ImprimirMapa016a(int matriculaId, int periodo, bool totalPorPeriodo, List<DatasPeriodo> datas, int turmaId, bool usaSumarios, bool intercalar) =>
            Mapa(matriculaId, turmaId, periodo, intercalar, totalPorPeriodo, datas, usaSumarios);

        private static DataTable Mapa(int matriculaId, int turmaId, int periodo, bool intercalar, bool totalPorPeriodo, List<DatasPeriodo> datas, bool usaSumarios)
        {
            var dp = datas?.FirstOrDefault(d => d.Periodo == periodo);
            var inicio = dp == null ? DateTime.MinValue : totalPorPeriodo ? dp.Inicio : datas.Min(d => d.Inicio);
            var fim = dp?.Fim ?? DateTime.MaxValue;
            return MapaAvaliacao.Listar(matriculaId, turmaId, periodo, intercalar, inicio, fim, usaSumarios);
        }
    }

    /// <summary>The rows shared by the term prints.</summary>
    internal static class MapaAvaliacao
    {
        /// <summary>
        /// One row per subject with a grade of the enrolment in the period (Disciplina, Classificacao), its absences
        /// (FJustificadas, FInjustificadas) and lessons given (ADadas) between the dates, and the clause legend (Alinea).
        /// </summary>
        internal static DataTable Listar(int matriculaId, int turmaId, int periodo, bool intercalar, DateTime inicio, DateTime fim, bool usaSumarios)
        {
            return Impressao.Avaliacoes.Q("SELECT av.Disciplina, av.Classificacao, av.FJustificadas, av.FInjustificadas, av.ADadas, av.Alinea FROM av ORDER BY av.Ordem, av.Disciplina",
                Impressao.Avaliacoes.Valores(matriculaId, periodo, periodo, intercalar, inicio, fim, usaSumarios));
        }
    }
}
