using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices
{
    /// <summary>Kinds of identification document (the id stored with the guardian's data).</summary>
    public enum TipoIdentificacaoEnum
    {
        [Description("Bilhete de Identidade")] BilheteIdentidade = 1,
        [Description("Cartão de Cidadão")] CartaoCidadao = 2,
        [Description("Passaporte")] Passaporte = 3,
        [Description("Título de Residência")] TituloResidencia = 4,
        [Description("Autorização de Residência")] AutorizacaoResidencia = 5,
        [Description("Outro")] Outro = 6,
    }

    public static partial class NomeAnoEscolarService
    {
        /// <summary>The abbreviated name of a school year (NomeAnoEscolar), e.g. "5"; "" when unknown.</summary>
        public static string GetNomeAnoAbreviadoTurma(int idNivel)
            => Sql.Scalar(BdItem.Ident, "SELECT NomeAbreviado FROM NomeAnoEscolar WHERE Pk_NomeAnoEscolar = @p0", idNivel) as string ?? "";
    }
}

namespace InovarServices.DALDTOs
{
    /// <summary>The electronic-enrolment dates of one curricular year ("5º"); dates as text, "1900" ones meaning unset.</summary>
    public partial class DTODatasMatElec
    {
        public string AnoCurricular { get; set; }
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public string FimAvaliacoes { get; set; }
    }

    /// <summary>The guardian of a student, as stored.</summary>
    public partial class DTOEncEducacao
    {
        /// <summary>Relationship to the student (a parentesco id).</summary>
        public int Tipo { get; set; }
        public string Nome { get; set; }
        public string Telefone { get; set; }
        public string Telemovel { get; set; }
        public DateTime? DataNascimento { get; set; }
        public int IdTipoDoc { get; set; }
        public string DocIdent { get; set; }
        public string Niss { get; set; }
        public string Sns { get; set; }
        public string CodigoEnquadramento { get; set; }
        public string Residencia { get; set; }
        public int Fk_CodigoPostal { get; set; }
    }

    public partial class DTOMoradaNaturalidadeAluno
    {
        public DTOMoradaNaturalidadeAluno_Residencia Residencia { get; set; } = new DTOMoradaNaturalidadeAluno_Residencia();
    }

    public partial class DTOMoradaNaturalidadeAluno_Residencia
    {
        public string Freguesia { get; set; }
    }
}

namespace InovarServices.Consulta
{
    /// <summary>Settings of the electronic enrolments: the active school year and each curricular year's dates.</summary>
    public partial class ConfMatriculasElectronicasService
    {
        /// <summary>The school year the electronic enrolments are open for; 0 when none is set.</summary>
        public int GetAnoLectivoActivo()
        {
            var ano = Sql.Scalar(BdItem.Ident, "SELECT AnoLectivoActivo FROM ConfMatriculasElectronicas ORDER BY Pk_ConfMatriculasElectronicas DESC LIMIT 1");
            return ano == null ? 0 : Convert.ToInt32(ano);
        }

        public List<DTODatasMatElec> GetDatasParaMatElec(int anoLectivo)
        {
            string Texto(object d) => d is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss") : "";
            return Sql.Q(BdItem.Ident, "SELECT AnoCurricular, Inicio, Fim, FimAvaliacoes FROM DatasMatElec WHERE AnoLectivo = @p0 ORDER BY AnoCurricular", anoLectivo)
                .Rows.Cast<DataRow>().Select(r => new DTODatasMatElec
                {
                    AnoCurricular = r["AnoCurricular"] as string ?? "",
                    Inicio = Texto(r["Inicio"]),
                    Fim = Texto(r["Fim"]),
                    FimAvaliacoes = Texto(r["FimAvaliacoes"]),
                }).ToList();
        }

        /// <summary>Replaces the school year's dates by the given ones (empty text stores no date).</summary>
        public void SaveListaEpocas(List<DTODatasMatElec> epocas, int anoLectivo)
        {
            object Data(string s) => DateTime.TryParse(s, out var d) ? (object)d : DBNull.Value;
            Sql.Execute(BdItem.Ident, "DELETE FROM DatasMatElec WHERE AnoLectivo = @p0", anoLectivo);
            foreach (var e in epocas ?? new List<DTODatasMatElec>())
            {
                Sql.Execute(BdItem.Ident, "INSERT INTO DatasMatElec (AnoLectivo, AnoCurricular, Inicio, Fim, FimAvaliacoes) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    anoLectivo, e.AnoCurricular ?? "", Data(e.Inicio), Data(e.Fim), Data(e.FimAvaliacoes));
            }
        }
    }
}

namespace InovarServices.Consulta.Administracao
{
    public partial class Preferences
    {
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
        public void SaveMatriculasElectronicas(bool mostraAnoBoletimMatricula, bool mostraEmailDT, bool temMoralNaRenovacao, bool mostraAtualizacaoDadosRenovacao,
            bool mostraTransferencia, bool mostraAutorizacaoSaida, bool mostraAutorizacaoSaidaRenovacao, bool validaCamposRenovacao,
            bool mostrarOpcoesDisciplinasOpcionaisEnsinoSecundario, bool mostraEnquadramento, bool mostraConsentimentos)
        {
            var p = Load();
            p.MostraAnoBoletimMatricula = mostraAnoBoletimMatricula;
            p.MostraEmailDT = mostraEmailDT;
            p.MostraEMRRenovacao = temMoralNaRenovacao;
            p.MostraAtualizacaoDadosRenovacao = mostraAtualizacaoDadosRenovacao;
            p.MostraTransferenciaDeEscola = mostraTransferencia;
            p.MostraAutorizacaoSaida = mostraAutorizacaoSaida;
            p.MostraAutorizacaoSaidaRenovacao = mostraAutorizacaoSaidaRenovacao;
            p.ValidaCamposRenovacao = validaCamposRenovacao;
            p.MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario = mostrarOpcoesDisciplinasOpcionaisEnsinoSecundario;
            p.MostrarEnquadramento = mostraEnquadramento;
            p.MostrarConsentimentos = mostraConsentimentos;
            NewModelPersistence.SerializeModel(p, Chave);
        }
    }
}

namespace InovarServices.EnumsIgefe
{
    /// <summary>The guardian's employment framing (IGeFE codes), from the Enquadramento table.</summary>
    public partial class Enquadramento
    {
        public string Id { get; set; }
        public string Descricao { get; set; }

        public static List<Enquadramento> Lista()
            => Sql.Q(BdItem.Ident, "SELECT Codigo, Descricao FROM Enquadramento ORDER BY Codigo")
                .Rows.Cast<DataRow>().Select(r => new Enquadramento { Id = r["Codigo"] as string, Descricao = r["Descricao"] as string ?? "" }).ToList();
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class MatriculaService
    {
        /// <summary>The guardian of the enrolment's student; empty when none is stored.</summary>
        public DTOEncEducacao DaDadosEncarregadoEducacaoPelaMatricula(int idMatricula)
        {
            var aluno = new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Fk_Aluno;
            var rows = Sql.Q(BdItem.Ident,
                "SELECT Tipo, Nome, Telefone, Telemovel, DataNascimento, IdTipoDoc, DocIdent, Niss, Sns, CodigoEnquadramento, Residencia, Fk_CodigoPostal " +
                "FROM EncarregadoEducacao WHERE Fk_IdentAluno = @p0", aluno);
            if (rows.Rows.Count == 0) return new DTOEncEducacao();
            var r = rows.Rows[0];
            return new DTOEncEducacao
            {
                Tipo = r["Tipo"] is int t ? t : 0,
                Nome = r["Nome"] as string,
                Telefone = r["Telefone"] as string,
                Telemovel = r["Telemovel"] as string,
                DataNascimento = r["DataNascimento"] as DateTime?,
                IdTipoDoc = r["IdTipoDoc"] is int d ? d : 0,
                DocIdent = r["DocIdent"] as string,
                Niss = r["Niss"] as string,
                Sns = r["Sns"] as string,
                CodigoEnquadramento = r["CodigoEnquadramento"] as string,
                Residencia = r["Residencia"] as string,
                Fk_CodigoPostal = r["Fk_CodigoPostal"] is int c ? c : 0,
            };
        }

        /// <summary>True when the enrolment's year result is a pass (Transita).</summary>
        public bool VerificaAlunoTransitouPelaMatricula(int idMatricula) => new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Transita;
    }

    public partial class AlunoService
    {
        public DTOMoradaNaturalidadeAluno Get_DadosMoradaNaturalidade(int alunoId)
        {
            var aluno = new InovarDal.DALIDENT.IdentAluno(alunoId);
            return new DTOMoradaNaturalidadeAluno { Residencia = { Freguesia = aluno.GetColumnValue<string>("FreguesiaResidencia") } };
        }
    }

    public partial class TurmaService
    {
        /// <summary>The class's school year as printed, e.g. "5º Ano".</summary>
        public string DaNomeAnoTurma(int idTurma)
        {
            var ano = new InovarDal.DALENSINOBASICO.Turma(idTurma).Fk_Ano;
            return ano == 0 ? "" : ano + "º Ano";
        }
    }

    public partial class ImpressoesServiceNovoLayout
    {
        /// <summary>The names of the enrolment's first and second foreign languages, under "LEI" and "LEII" ("" when none).</summary>
        public Dictionary<string, string> DaDadosParaEB017eEB100(int idMatricula)
        {
            var linguas = Sql.Q(BdItem.basico,
                "SELECT md.Lingua, d.NomeExtenso FROM MatriculaDisciplina md JOIN Disciplina d ON d.Pk_Disciplina = md.Fk_Disciplina " +
                "WHERE md.Fk_Matricula = @p0 AND md.Lingua IN ('LEI', 'LEII')", idMatricula)
                .Rows.Cast<DataRow>().ToLookup(r => (string)r["Lingua"], r => r["NomeExtenso"] as string ?? "");
            return new Dictionary<string, string> { { "LEI", linguas["LEI"].FirstOrDefault() ?? "" }, { "LEII", linguas["LEII"].FirstOrDefault() ?? "" } };
        }
    }
}
