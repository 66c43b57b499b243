using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices
{
    /// <summary>Identification document types.</summary>
    public enum TipoIdentificacaoEnum
    {
        [Description("Bilhete de Identidade")] BilheteIdentidade = 1,
        [Description("Cartão de Cidadão")] CartaoCidadao = 2,
        [Description("Passaporte")] Passaporte = 3,
        [Description("Autorização de Residência")] AutorizacaoResidencia = 4,
        [Description("Outro")] Outro = 5,
    }
}

namespace InovarServices.EnumsIgefe
{
    /// <summary>An IGeFE framing code of a guardian (table Enquadramento of the Ident database).</summary>
    public partial class Enquadramento
    {
        public string Id { get; set; }
        public string Descricao { get; set; }

        /// <summary>All framing codes, by code.</summary>
        public static List<Enquadramento> Lista() =>
            Sql.Q(BdItem.Ident, "SELECT Codigo, Descricao FROM Enquadramento ORDER BY Codigo").Rows.Cast<DataRow>()
                .Select(r => new Enquadramento { Id = r["Codigo"] as string, Descricao = r["Descricao"] as string }).ToList();
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class UtilService
    {
        /// <summary>Copies into destino every readable property of origem that destino has with the same name and type; returns destino.</summary>
        public TDestino CopyValues<TOrigem, TDestino>(TOrigem origem, TDestino destino)
        {
            foreach (var source in typeof(TOrigem).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var target = typeof(TDestino).GetProperty(source.Name, BindingFlags.Public | BindingFlags.Instance);
                if (target != null && target.CanWrite && target.PropertyType.IsAssignableFrom(source.PropertyType))
                    target.SetValue(destino, source.GetValue(origem));
            }
            return destino;
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class MatriculaService
    {
        /// <summary>The guardian of the enrolment (Matricula.Fk_EncarregadoEducacao); an empty one when none is stored.</summary>
        public DTOEncEducacao DaDadosEncarregadoEducacaoPelaMatricula(int idMatricula)
        {
            var idEncarregado = new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Fk_EncarregadoEducacao;
            var rows = Sql.Q(BdItem.Ident,
                "SELECT Tipo, Nome, Telefone, Telemovel, DataNascimento, IdTipoDoc, DocIdent, Niss, Sns, CodigoEnquadramento, Residencia, Fk_CodigoPostal " +
                "FROM EncarregadoEducacao WHERE Pk_EncarregadoEducacao = @p0", idEncarregado);
            if (rows.Rows.Count == 0) return new DTOEncEducacao();
            var r = rows.Rows[0];
            return new DTOEncEducacao
            {
                Tipo = r["Tipo"] is int tipo ? tipo : 0,
                Nome = r["Nome"] as string,
                Telefone = r["Telefone"] as string,
                Telemovel = r["Telemovel"] as string,
                DataNascimento = r["DataNascimento"] as DateTime?,
                IdTipoDoc = r["IdTipoDoc"] is int tipoDoc ? tipoDoc : 0,
                DocIdent = r["DocIdent"] as string,
                Niss = r["Niss"] as string,
                Sns = r["Sns"] as string,
                CodigoEnquadramento = r["CodigoEnquadramento"] as string,
                Residencia = r["Residencia"] as string,
                Fk_CodigoPostal = r["Fk_CodigoPostal"] is int cp ? cp : 0,
            };
        }

        /// <summary>Whether the student of the enrolment passed the year.</summary>
        public bool VerificaAlunoTransitouPelaMatricula(int idMatricula) => new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Transita;
    }

    public partial class TurmaService
    {
        /// <summary>The class's school year as printed ("7º"); "" for an unknown class.</summary>
        public string DaNomeAnoTurma(int idTurma)
        {
            var ano = Sql.Scalar(BdItem.basico, "SELECT Fk_Ano FROM Turma WHERE Pk_Turma = @p0", idTurma);
            return ano == null ? "" : ano + "º";
        }
    }

    public partial class AlunoService
    {
        /// <summary>The student's residence (parish) as kept in the identification.</summary>
        public DTOMoradaNaturalidadeAluno Get_DadosMoradaNaturalidade(int idAluno)
        {
            var freguesia = Sql.Scalar(BdItem.Ident, "SELECT FreguesiaResidencia FROM IdentAluno WHERE Pk_IdentAluno = @p0", idAluno) as string;
            return new DTOMoradaNaturalidadeAluno { Residencia = new DTOMoradaNaturalidadeAluno_Residencia { Freguesia = freguesia ?? "" } };
        }
    }

    public partial class ImpressoesServiceNovoLayout
    {
        /// <summary>The foreign languages I and II the enrolment takes (subject types 25 and 26), under "LEI" and "LEII"; "" when none.</summary>
        public Dictionary<string, string> DaDadosParaEB017eEB100(int idMatricula)
        {
            string Lingua(int tipo) => Sql.Scalar(BdItem.basico,
                "SELECT d.NomeExtenso FROM MatriculaDisciplina md JOIN Disciplina d ON d.Pk_Disciplina = md.Fk_Disciplina " +
                "WHERE md.Fk_Matricula = @p0 AND md.Fk_TipoDisciplina = @p1 ORDER BY md.Fk_Disciplina LIMIT 1", idMatricula, tipo) as string ?? "";
            return new Dictionary<string, string> { { "LEI", Lingua(25) }, { "LEII", Lingua(26) } };
        }
    }

    public partial class ImpressoesService
    {
        /// <summary>The printed forms, by code.</summary>
        public enum REP { EB100 }

        /// <summary>
        /// The student's secondary grades up to the school year, one row per subject (option group and type):
        /// idDisciplina, IdGrupo, IdTipo, Disciplina, Ano10, Ano11, Ano12, Exame, Final.
        /// </summary>
        public DataTable DaHabilitacoesParaImpressaoNovaConsulta(int idAluno, int anoLectivo)
        {
            return Sql.Q(BdItem.basico,
                "SELECT c.Fk_Disciplina AS idDisciplina, c.Fk_GrupoOpcaoDisciplinar AS IdGrupo, c.Fk_TipoDisciplina AS IdTipo, d.NomeExtenso AS Disciplina, " +
                "MAX(CASE WHEN c.AnoEscolar = 10 THEN c.Nota END) AS Ano10, MAX(CASE WHEN c.AnoEscolar = 11 THEN c.Nota END) AS Ano11, " +
                "MAX(CASE WHEN c.AnoEscolar = 12 THEN c.Nota END) AS Ano12, MAX(c.Exame) AS Exame, MAX(c.Final) AS Final " +
                "FROM ClassificacaoSecundario c JOIN Disciplina d ON d.Pk_Disciplina = c.Fk_Disciplina " +
                "WHERE c.Fk_Aluno = @p0 AND c.AnoLectivo <= @p1 " +
                "GROUP BY c.Fk_Disciplina, c.Fk_GrupoOpcaoDisciplinar, c.Fk_TipoDisciplina, d.NomeExtenso ORDER BY d.NomeExtenso",
                idAluno, anoLectivo);
        }
    }
}

namespace InovarServices.EnsinoSecundario
{
    public partial class CurriculosService
    {
        /// <summary>The course of the class (Turma.Fk_Curso); an empty name when it has none.</summary>
        public DTOCursoTurma DaCursoDaTurma(int idTurma)
        {
            var nome = Sql.Scalar(BdItem.basico, "SELECT c.Nome FROM Turma t JOIN Curso c ON c.Pk_Curso = t.Fk_Curso WHERE t.Pk_Turma = @p0", idTurma) as string;
            return new DTOCursoTurma { Nome = nome ?? "" };
        }
    }
}

namespace InovarServices.Consulta
{
    /// <summary>The electronic-enrolment periods of each curricular year (table EpocaMatriculaElectronica of the Ident database).</summary>
    public partial class ConfMatriculasElectronicasService
    {
        /// <summary>The school year in progress: the newest one with classes, else the one of today's date (it starts in September).</summary>
        public int GetAnoLectivoActivo()
        {
            var ano = Sql.Scalar(BdItem.basico, "SELECT MAX(AnoLectivo) FROM Turma");
            return ano != null ? Convert.ToInt32(ano) : (DateTime.Today.Month >= 9 ? DateTime.Today.Year : DateTime.Today.Year - 1);
        }

        /// <summary>The periods set for the school year, by curricular year; a date not set reads 1900-01-01.</summary>
        public List<DTODatasMatElec> GetDatasParaMatElec(int anoLectivo)
        {
            string Data(object valor) => (valor as DateTime? ?? new DateTime(1900, 1, 1)).ToString("yyyy-MM-dd");
            return Sql.Q(BdItem.Ident, "SELECT AnoCurricular, Inicio, Fim, FimAvaliacoes FROM EpocaMatriculaElectronica WHERE AnoLectivo = @p0 ORDER BY Pk_EpocaMatriculaElectronica", anoLectivo)
                .Rows.Cast<DataRow>().Select(r => new DTODatasMatElec
                {
                    AnoCurricular = r["AnoCurricular"] as string,
                    Inicio = Data(r["Inicio"]),
                    Fim = Data(r["Fim"]),
                    FimAvaliacoes = Data(r["FimAvaliacoes"]),
                }).ToList();
        }

        /// <summary>Stores the periods of the school year, replacing those of the same curricular year; an empty or unreadable date is kept as not set.</summary>
        public void SaveListaEpocas(List<DTODatasMatElec> epocas, int anoLectivo)
        {
            object Data(string valor) => InovarMais.Core.Extensions.StringExt.ToDate(valor) is DateTime d ? (object)d : null;
            foreach (var epoca in epocas ?? new List<DTODatasMatElec>())
            {
                Sql.Execute(BdItem.Ident, "DELETE FROM EpocaMatriculaElectronica WHERE AnoLectivo = @p0 AND AnoCurricular = @p1", anoLectivo, epoca.AnoCurricular);
                Sql.Execute(BdItem.Ident, "INSERT INTO EpocaMatriculaElectronica (AnoLectivo, AnoCurricular, Inicio, Fim, FimAvaliacoes) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    anoLectivo, epoca.AnoCurricular, Data(epoca.Inicio), Data(epoca.Fim), Data(epoca.FimAvaliacoes));
            }
        }
    }
}

namespace InovarServices.Consulta.Administracao
{
    public partial class Preferences
    {
        // What the electronic enrolment and renewal forms show.
        public bool MostraAnoBoletimMatricula { get; set; }
        public bool MostraEMRRenovacao { get; set; }
        public bool MostraEmailDT { get; set; }
        public bool MostraAtualizacaoDadosRenovacao { get; set; }
        public bool MostraTransferenciaDeEscola { get; set; }
        public bool MostraAutorizacaoSaida { get; set; }
        public bool MostraAutorizacaoSaidaRenovacao { get; set; }
        public bool ValidaCamposRenovacao { get; set; }
        public bool MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario { get; set; }
        public bool MostrarEnquadramento { get; set; }
        public bool MostrarConsentimentos { get; set; }
    }

    public partial class API
    {
        /// <summary>Stores the electronic-enrolment options with the other preferences.</summary>
        public void SaveMatriculasElectronicas(bool mostraAnoBoletimMatricula, bool mostraEmailDT, bool mostraEMRRenovacao, bool mostraAtualizacaoDadosRenovacao,
            bool mostraTransferenciaDeEscola, bool mostraAutorizacaoSaida, bool mostraAutorizacaoSaidaRenovacao, bool validaCamposRenovacao,
            bool mostrarOpcoesDisciplinasOpcionaisEnsinoSecundario, bool mostrarEnquadramento, bool mostrarConsentimentos)
        {
            var prefs = Load();
            prefs.MostraAnoBoletimMatricula = mostraAnoBoletimMatricula;
            prefs.MostraEmailDT = mostraEmailDT;
            prefs.MostraEMRRenovacao = mostraEMRRenovacao;
            prefs.MostraAtualizacaoDadosRenovacao = mostraAtualizacaoDadosRenovacao;
            prefs.MostraTransferenciaDeEscola = mostraTransferenciaDeEscola;
            prefs.MostraAutorizacaoSaida = mostraAutorizacaoSaida;
            prefs.MostraAutorizacaoSaidaRenovacao = mostraAutorizacaoSaidaRenovacao;
            prefs.ValidaCamposRenovacao = validaCamposRenovacao;
            prefs.MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario = mostrarOpcoesDisciplinasOpcionaisEnsinoSecundario;
            prefs.MostrarEnquadramento = mostrarEnquadramento;
            prefs.MostrarConsentimentos = mostrarConsentimentos;
            NewModelPersistence.SerializeModel(prefs, Chave);
        }
    }
}
