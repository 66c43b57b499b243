using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices.DALDTOs
{
    /// <summary>A guardian's name and address.</summary>
    public partial class DTOEncEducacao
    {
        public string CP4 { get; set; }
        public string CP3 { get; set; }
    }
}

namespace InovarServices.Enumeracoes
{
    /// <summary>Kinds of assessment parameter (the Tipo of ParametroAvaliacao); Avaliacao is the global evaluation of the period.</summary>
    public enum TipoParametro { Avaliacao = 4 }
}

namespace InovarServices.EnsinoBasico.ParametroAvaliacao
{
    public partial class ParametroAvaliacaoService
    {
        public List<ParametroNota> DaListaParametrosPossiveisMatricula(int matriculaId, int disciplinaId, int turmaId, Enumeracoes.TipoParametro tipo, int periodo) =>
            DaListaParametrosPossiveisMatricula(matriculaId, disciplinaId, turmaId, (Pedagogico.Common.TipoParametro)(int)tipo, periodo);
    }
}

namespace InovarServices.Consulta
{
    public partial class ReportsService
    {
        /// <summary>The student's identification record.</summary>
        public IdentAluno DaRegistoAluno(int alunoId) => new IdentAluno(alunoId);
    }
}

namespace InovarServices.Angola
{
    /// <summary>When the annotation is made: at a term's end, at the year's end or at the end of a cycle.</summary>
    public enum MomentoAverbamento { Periodica = 1, Final = 2, FinalDeCiclo = 3 }

    /// <summary>The annotations of the Angolan reports; the description is the printed text.</summary>
    public enum AverbAngola
    {
        [Description("Transita")] TransitaAngola = 1,
        [Description("Não Transita")] NaoTransitaAngola = 2,
        /// <summary>No annotation recorded, on the 0-100 scale.</summary>
        [Description("")] Cem = 100,
    }

    public partial class CalculoDeAverbamentosAngola
    {
        /// <summary>The annotation recorded for the enrolment in the class at that moment; the given one when none is recorded.</summary>
        public AverbAngola GetAverbamento(int idMatricula, int idTurma, MomentoAverbamento momento, AverbAngola averbamento)
        {
            var valor = Sql.Scalar(BdItem.basico, "SELECT Averbamento FROM AverbamentoAngola WHERE Fk_Matricula = @p0 AND Fk_Turma = @p1 AND Momento = @p2", idMatricula, idTurma, (int)momento);
            return valor == null ? averbamento : (AverbAngola)Convert.ToInt32(valor);
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class TurmaServiceNovoLayout
    {
        /// <summary>The name of the level of education of the class's year, e.g. "2.º Ciclo do Ensino Básico".</summary>
        public string DaNivelEnsinoTurma(int idTurma)
        {
            var ano = new Turma(idTurma).Fk_Ano;
            return Sql.Scalar(BdItem.Ident, "SELECT n.Designacao FROM NomeAnoEscolar a JOIN NivelEnsino n ON n.Pk_NivelEnsino = a.Fk_NivelEnsino WHERE a.Pk_NomeAnoEscolar = @p0", ano) as string ?? "";
        }

        /// <summary>Which kind (NivelEnsino) the level of education is.</summary>
        public Dictionary<NivelEnsino, bool> VerificaNivel(int idNivelEnsino)
        {
            var tipo = Sql.Scalar(BdItem.Ident, "SELECT Tipo FROM NivelEnsino WHERE Pk_NivelEnsino = @p0", idNivelEnsino);
            return Enum.GetValues(typeof(NivelEnsino)).Cast<NivelEnsino>().ToDictionary(n => n, n => tipo != null && Convert.ToInt32(tipo) == (int)n);
        }
    }

    public partial class TurmaService
    {

        public string DaDesignacaoTurma(int idTurma) => new Turma(idTurma).Designacao ?? "";
    }

    public partial class ProfessorService
    {
        /// <summary>What the class's teaching team wrote about a student in a period.</summary>
        /// <summary>The teaching team's synthesis of the enrolment at the end of the period (or semester moment).</summary>
        public EquipaPedagogicaSintese DaEquipaPedagogicaSinteses(int idMatricula, int periodo) => Sintese(idMatricula, periodo, false);

        /// <summary>The teaching team's synthesis of the enrolment at the period's interim evaluation.</summary>
        public EquipaPedagogicaSintese DaEquipaPedagogicaSintesesIntercalar(int idMatricula, int periodo) => Sintese(idMatricula, periodo, true);

        private static EquipaPedagogicaSintese Sintese(int idMatricula, int periodo, bool intercalar)
        {
            var rows = Sql.Q(BdItem.basico, "SELECT ApreciacaoGlobal, MedidasApoio FROM SinteseEquipaPedagogica WHERE Fk_Matricula = @p0 AND Periodo = @p1 AND Intercalar = @p2", idMatricula, periodo, intercalar);
            if (rows.Rows.Count == 0) return new EquipaPedagogicaSintese();
            return new EquipaPedagogicaSintese { ApreciacaoGlobal = rows.Rows[0]["ApreciacaoGlobal"] as string ?? "", MedidasApoio = rows.Rows[0]["MedidasApoio"] as string ?? "" };
        }
    }

    public partial class AnoLectivoService
    {
        /// <summary>The start and end of each period of the school year.</summary>
        public List<DatasPeriodo> DaListaDatasPeriodos(int anoLectivo) => DaListaDatasPeriodosAnoLectivo(anoLectivo);
    }

    public partial class MatriculaService
    {
        /// <summary>The guardian's name and address (postal code from the MISI database).</summary>
        public DTOEncEducacao DaDadosEncarregadoEducacao(int idEncarregadoEducacao)
        {
            var rows = Sql.Q(BdItem.Ident, "SELECT Nome, Residencia, Fk_CodigoPostal FROM EncarregadoEducacao WHERE Pk_EncarregadoEducacao = @p0", idEncarregadoEducacao);
            if (rows.Rows.Count == 0) return new DTOEncEducacao { Nome = "", Residencia = "", CP4 = "", CP3 = "", Localidade = "" };
            var row = rows.Rows[0];
            var cp = new GLOBAL_.MISI.CodigoPostalService().GetCodigoPostal(row["Fk_CodigoPostal"] is int id ? id : 0);
            return new DTOEncEducacao { Nome = row["Nome"] as string ?? "", Residencia = row["Residencia"] as string ?? "", CP4 = cp.Codigo4Dig ?? "", CP3 = cp.Codigo3Dig ?? "", Localidade = cp.Localidade ?? "" };
        }
    }

    public partial class MatriculasNovoLayoutService
    {
        /// <summary>The qualitative mention recorded on the enrolment in the class; "" when none.</summary>
        public string ListarMencaoByIdMatricula(int idMatricula, int idTurma) =>
            Sql.Scalar(BdItem.basico, "SELECT Mencao FROM Matricula WHERE Pk_Matricula = @p0 AND Fk_Turma = @p1", idMatricula, idTurma) as string ?? "";
    }

    public partial class PDAsService
    {
        /// <summary>True when the class records lessons and absences per school day rather than per lesson.</summary>
        public bool PorDia(int idTurma) => Sql.Scalar(BdItem.basico, "SELECT FaltasPorDia FROM Turma WHERE Pk_Turma = @p0", idTurma) is bool b && b;
    }

    public static partial class UtilService
    {
        /// <summary>How the class's head teacher signs for the school year's level of education (e.g. "O(A) Diretor(a) de Turma").</summary>
        public static string GetDirectorDesignation(int idAno) =>
            Sql.Scalar(BdItem.Ident, "SELECT n.TituloDocente FROM NomeAnoEscolar a JOIN NivelEnsino n ON n.Pk_NivelEnsino = a.Fk_NivelEnsino WHERE a.Pk_NomeAnoEscolar = @p0", idAno) as string ?? "";
    }
}
