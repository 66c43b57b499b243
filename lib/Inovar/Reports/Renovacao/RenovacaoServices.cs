/*
 * DTOs and data-access methods behind enrolment renewals. They read and save electronic-enrolment
 * periods per curricular year, read back stored identification-change requests, and look up
 * enrolment, guardian, place-of-birth, language and questionnaire data. They also save the related
 * preferences. Queries go through Sql.Q and Sql.Execute against the Ident or basico databases with
 * positional @p0, @p1... parameters. Rows map to DTOs through casts that turn database nulls into
 * 0, "" or null. Newtonsoft.Json turns JSON column values into request and questionnaire objects.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarServices.AtualizarInformacaoRenovacaoService;
using InovarServices.DALDTOs;
using Newtonsoft.Json;

namespace InovarServices.DALDTOs
{
    /// <summary>The electronic-enrolment period of one curricular year ("5º"...): dates as yyyy-MM-dd, empty when unset.</summary>
    public partial class DTODatasMatElec
    {
        /// <summary>
        /// Together with the school year, AnoCurricular is the key SaveListaEpocas updates by. It
        /// is "" when the column is null.
        /// </summary>
        public string AnoCurricular { get; set; }
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public string FimAvaliacoes { get; set; }
    }

    /// <summary>A guardian's request to change a student's identification data, made with an enrolment renewal.</summary>
    public partial class PedidoAlteracaoIdentificacaoRenovacao
    {
        /// <summary>
        /// DadosAluno and each of its four parts start as new objects, so a request deserialised
        /// from JSON that omits them still has non-null parts.
        /// </summary>
        public DadosAlunoRenovacao DadosAluno { get; set; } = new DadosAlunoRenovacao();
    }

    /// <summary>A student's place of birth.</summary>
    public partial class DTOMoradaNaturalidadeAluno
    {
        public DTOMoradaNaturalidadeAluno_Naturalidade Naturalidade { get; set; }
    }

    public partial class DTOMoradaNaturalidadeAluno_Naturalidade
    {
        /// <summary>
        /// The stored ids. Get_DadosMoradaNaturalidade looks up the names beside them from these
        /// ids.
        /// </summary>
        public int Cod_Distrito { get; set; }
        public int Cod_Concelho { get; set; }
        public int Cod_Freguesia { get; set; }
        public string Distrito { get; set; }
        public string Concelho { get; set; }
        public string Freguesia { get; set; }
        /// <summary>Born abroad, in NaturalidadePais.</summary>
        public bool Estrangeiro { get; set; }
        /// <summary>
        /// Get_DadosMoradaNaturalidade fills this with "" rather than null.
        /// </summary>
        public string NaturalidadePais { get; set; }
    }

    /// <summary>The guardian of an enrolment.</summary>
    public partial class DTOEncEducacao
    {
        /// <summary>The relationship (parentesco id) to the student.</summary>
        public int Tipo { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// This is not nullable, so a null column comes back as default(DateTime), and callers have
        /// to test against that value instead of null.
        /// </summary>
        public DateTime DataNascimento { get; set; }
        public int IdTipoDoc { get; set; }
        public string DocIdent { get; set; }
        /// <summary>
        /// An int, which reads as 0 when the column is null.
        /// </summary>
        public int Nif { get; set; }
        public string Niss { get; set; }
        public string Sns { get; set; }
        public string Residencia { get; set; }
        public int Fk_CodigoPostal { get; set; }
        /// <summary>
        /// Not a column of the guardian row. It is looked up from Fk_CodigoPostal.
        /// </summary>
        public string Localidade { get; set; }
        public string Telefone { get; set; }
        public string Telemovel { get; set; }
        public string Email { get; set; }
        public string CodigoEnquadramento { get; set; }
    }
}

namespace InovarServices.AtualizarInformacaoRenovacaoService
{
    /// <summary>The data a family asks to change with a renewal.</summary>
    public partial class DadosAlunoRenovacao
    {
        public InfoEE InfoEE { get; set; } = new InfoEE();
        public InfoMorada InfoMorada { get; set; } = new InfoMorada();
        public InfoOutros InfoOutros { get; set; } = new InfoOutros();
        public InfoNaturalidade InfoNaturalidade { get; set; } = new InfoNaturalidade();
    }

    public partial class InfoEE
    {
        /// <summary>The relationship (parentesco id) to the student.</summary>
        public int IDTipo { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Nullable, unlike DTOEncEducacao.DataNascimento; DateExt's nullable overload prints
        /// semValor for it when it is empty.
        /// </summary>
        public DateTime? DataNasc { get; set; }
        public int IdTipoDocIdent { get; set; }
        public string NumDocIdent { get; set; }
        public string Niss { get; set; }
        public string Sns { get; set; }
        public string Morada { get; set; }
        /// <summary>The postal code as "1234-567".</summary>
        public string CP { get; set; }
        public string Localidade { get; set; }
        public string Telefone { get; set; }
        public string Telemovel { get; set; }
        public string Enquadramento { get; set; }
        /// <summary>
        /// Starts empty rather than null, so it can be enumerated straight after deserialisation
        /// when the JSON omits it.
        /// </summary>
        public List<ConsentimentoEE> Consentimentos { get; set; } = new List<ConsentimentoEE>();
    }

    public partial class ConsentimentoEE
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public bool Checked { get; set; }
    }

    public partial class InfoMorada
    {
        public string Residencia { get; set; }
        /// <summary>The postal code as "1234-567".</summary>
        public string CodigoPostal { get; set; }
        public string Localidade { get; set; }
    }

    public partial class InfoOutros
    {
        public string Telefone { get; set; }
        public string Telemovel { get; set; }
        public string EMail { get; set; }
        public bool AutorizaSairAcompanhado { get; set; }
        public bool AutorizaSairFuros { get; set; }
        public bool AutorizaSairIntervalos { get; set; }
        public bool AutorizaSairLivre { get; set; }
        public bool AutorizaSairTempo { get; set; }
        public bool AutorizaSairAlmoco { get; set; }
        public SaidasAlmoco SaidasAHoraDeAlmoco { get; set; } = new SaidasAlmoco();
    }

    /// <summary>Whether the student may leave at lunch time, per weekday.</summary>
    public partial class SaidasAlmoco
    {
        /// <summary>
        /// Keyed by DayOfWeek. A day with no entry is just absent, so reading it needs TryGetValue
        /// or ContainsKey.
        /// </summary>
        public Dictionary<DayOfWeek, bool> SaidasParaAlmoco { get; set; } = new Dictionary<DayOfWeek, bool>();
    }

    public partial class InfoNaturalidade
    {
        public int IDDistrito { get; set; }
        public int IDConcelho { get; set; }
        public int IDFregesia { get; set; }
    }
}

namespace InovarServices.Consulta
{
    /// <summary>The electronic enrolments' school year and periods, in the Ident database.</summary>
    public partial class ConfMatriculasElectronicasService
    {
        /// <summary>The active school year (its first calendar year); 0 when none is active.</summary>
        public int GetAnoLectivoActivo() => new InovarServices.EnsinoBasico.AnoLectivoService().GetAnoLectivoActivo(1);

        /// <summary>The enrolment periods of each curricular year of the school year.</summary>
        public List<DTODatasMatElec> GetDatasParaMatElec(int anoLectivo)
        {
            // One DTO per row, ordered by AnoCurricular as text, so "10º" sorts before "5º". Date
            // columns pass through Data, and a null AnoCurricular becomes "".
            return Sql.Q(BdItem.Ident, "SELECT AnoCurricular, Inicio, Fim, FimAvaliacoes FROM DatasMatriculasElectronicas WHERE AnoLectivo = @p0 ORDER BY AnoCurricular", anoLectivo)
                .Rows.Cast<DataRow>().Select(r => new DTODatasMatElec
                {
                    AnoCurricular = r["AnoCurricular"] as string ?? "",
                    Inicio = Data(r["Inicio"]),
                    Fim = Data(r["Fim"]),
                    FimAvaliacoes = Data(r["FimAvaliacoes"]),
                }).ToList();
        }

        /// <summary>Saves the periods of the school year, one row a curricular year.</summary>
        public void SaveListaEpocas(List<DTODatasMatElec> epocas, int anoLectivo)
        {
            // A null list saves nothing.
            foreach (var e in epocas ?? new List<DTODatasMatElec>())
            {
                // Each date string goes through ToDate, and wherever that yields null the
                // parameter becomes DBNull, so the column is written as SQL NULL.
                object inicio = (object)e.Inicio.ToDate() ?? DBNull.Value, fim = (object)e.Fim.ToDate() ?? DBNull.Value, fimAvaliacoes = (object)e.FimAvaliacoes.ToDate() ?? DBNull.Value;
                // Tries an update keyed by school year and curricular year first. Execute returns
                // the number of rows it touched.
                var n = Sql.Execute(BdItem.Ident, "UPDATE DatasMatriculasElectronicas SET Inicio = @p2, Fim = @p3, FimAvaliacoes = @p4 WHERE AnoLectivo = @p0 AND AnoCurricular = @p1",
                    anoLectivo, e.AnoCurricular, inicio, fim, fimAvaliacoes);
                // Zero rows means the year has no row yet, so the same five values are inserted
                // instead.
                if (n == 0)
                    Sql.Execute(BdItem.Ident, "INSERT INTO DatasMatriculasElectronicas (AnoLectivo, AnoCurricular, Inicio, Fim, FimAvaliacoes) VALUES (@p0, @p1, @p2, @p3, @p4)",
                        anoLectivo, e.AnoCurricular, inicio, fim, fimAvaliacoes);
            }
        }

        /// <summary>
        /// A DateTime becomes yyyy-MM-dd. DBNull or any other value becomes "", which matches the
        /// DTO's empty-when-unset rule.
        /// </summary>
        private static string Data(object value) => value is DateTime d ? d.ToString("yyyy-MM-dd") : "";
    }

    /// <summary>The identification changes families asked for, kept as JSON in ModelPersistence.</summary>
    public static partial class AtualizarInformacaoRenovacaoService
    {
        /// <summary>The requests stored under the key or under "key#...", by their full key.</summary>
        public static Dictionary<string, PedidoAlteracaoIdentificacaoRenovacao> GetUpdateRequestByKey(string key)
        {
            // The pattern is built in SQL from the key and '#%', so key "X" matches "X", "X#1" and
            // "X#abc". Rows with a null or empty Valor are skipped before deserialising. Each
            // remaining row is keyed by its full Chave, and a repeated Chave would make
            // ToDictionary throw.
            return Sql.Q(BdItem.Ident, "SELECT Chave, Valor FROM ModelPersistence WHERE Chave = @p0 OR Chave LIKE @p0 || '#%' ORDER BY Chave", key)
                .Rows.Cast<DataRow>().Where(r => !string.IsNullOrEmpty(r["Valor"] as string))
                .ToDictionary(r => (string)r["Chave"], r => JsonConvert.DeserializeObject<PedidoAlteracaoIdentificacaoRenovacao>((string)r["Valor"]));
        }
    }

    /// <summary>The general values of an enrolment being renewed.</summary>
    public partial class DTOValoresGeraisRenovacao
    {
        public int IdMatricula { get; set; }
        public int IdEscola { get; set; }
        public int AnoLectivo { get; set; }
        public int IdAluno { get; set; }
        public int IdNivel { get; set; }
        public string Turma { get; set; }
    }

    public partial class RenovaMatriculaService
    {
        /// <summary>The enrolment's student, level and class for the school and year given.</summary>
        public DTOValoresGeraisRenovacao GetValoresGeraisDTO(int idMatricula, int idEscola, int anoLectivo)
        {
            // The school and year are carried into the DTO as given. The query selects by
            // idMatricula alone.
            var dto = new DTOValoresGeraisRenovacao { IdMatricula = idMatricula, IdEscola = idEscola, AnoLectivo = anoLectivo };
            // The LEFT JOIN keeps an enrolment that has no class; Designacao is then null and
            // Turma becomes "".
            var rows = Sql.Q(BdItem.basico, "SELECT m.Fk_Aluno, m.Fk_Nivel, t.Designacao FROM Matricula m LEFT JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE m.Pk_Matricula = @p0", idMatricula);
            // When no row matches, IdAluno and IdNivel stay 0 and Turma stays null.
            if (rows.Rows.Count > 0)
            {
                // Convert.ToInt32 accepts any numeric column type here. Fk_Nivel is taken only
                // when it arrives as an int, and is 0 otherwise.
                dto.IdAluno = Convert.ToInt32(rows.Rows[0]["Fk_Aluno"]);
                dto.IdNivel = rows.Rows[0]["Fk_Nivel"] is int nivel ? nivel : 0;
                dto.Turma = rows.Rows[0]["Designacao"] as string ?? "";
            }
            return dto;
        }
    }
}

namespace InovarServices.Consulta.Administracao
{
    public partial class Preferences
    {
        public bool MostraAnoBoletimMatricula { get; set; }
        public bool MostraEmailDT { get; set; }
        public bool MostraEMRRenovacao { get; set; }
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
        /// <summary>Saves the electronic-enrolment preferences.</summary>
        public void SaveMatriculasElectronicas(bool mostraAnoBoletimMatricula, bool mostraEmailDT, bool mostraEMRRenovacao, bool mostraAtualizacaoDadosRenovacao,
            bool mostraTransferenciaDeEscola, bool mostraAutorizacaoSaida, bool mostraAutorizacaoSaidaRenovacao, bool validaCamposRenovacao,
            bool mostrarOpcoesDisciplinasOpcionaisEnsinoSecundario, bool mostrarEnquadramento, bool mostrarConsentimentos)
        {
            // Starts from what Load returns, so any Preferences fields not assigned below keep
            // that value when the whole object is serialised under Chave.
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

namespace InovarServices
{
    /// <summary>The identification document types.</summary>
    public enum TipoIdentificacaoEnum
    {
        /// <summary>
        /// The Description attributes carry the printed labels. The values run from 1 to 5 and then
        /// jump to 9 for Outro, so they must not be treated as a contiguous range.
        /// </summary>
        [Description("Bilhete de Identidade")] BilheteIdentidade = 1,
        [Description("Cartão de Cidadão")] CartaoCidadao = 2,
        [Description("Passaporte")] Passaporte = 3,
        [Description("Título de Residência")] TituloResidencia = 4,
        [Description("Certidão de Nascimento")] CertidaoNascimento = 5,
        [Description("Outro")] Outro = 9,
    }

    /// <summary>What a printed renewal records: the enrolment, student, level and class.</summary>
    public partial class RenovacaoDeMatriculaAlunoLoger
    {
        /// <summary>
        /// DTOValoresGeraisRenovacao's IdEscola has no counterpart here.
        /// </summary>
        public int IdMatricula { get; set; }
        public int IdAluno { get; set; }
        public int IdNivel { get; set; }
        public int AnoLectivo { get; set; }
        public string Turma { get; set; }

        /// <summary>
        /// A field-by-field copy that drops IdEscola.
        /// </summary>
        public static RenovacaoDeMatriculaAlunoLoger GetModel(Consulta.DTOValoresGeraisRenovacao valores) => new RenovacaoDeMatriculaAlunoLoger
        {
            IdMatricula = valores.IdMatricula,
            IdAluno = valores.IdAluno,
            IdNivel = valores.IdNivel,
            AnoLectivo = valores.AnoLectivo,
            Turma = valores.Turma,
        };
    }

    public static partial class PreMatriculaService
    {
        /// <summary>The student's questionnaire answers of the school year; null when none.</summary>
        public static InovarDal.DALIDENT.PreMatricula GetPreMatriculaByIdAluno(int idAluno, int anoLetivo)
        {
            // Both the student and the school year must match.
            return InovarDal.DALIDENT.DB.Select().From(InovarDal.DALIDENT.PreMatricula.Schema)
                .Where(InovarDal.DALIDENT.PreMatricula.Columns.Fk_Aluno).IsEqualTo(idAluno)
                .And(InovarDal.DALIDENT.PreMatricula.Columns.AnoLetivo).IsEqualTo(anoLetivo)
                .ExecuteSingle<InovarDal.DALIDENT.PreMatricula>();
        }
    }

    public static partial class NomeAnoEscolarService
    {
        /// <summary>The short name of a year level as classes show it ("5º", "10º"...).</summary>
        public static string GetNomeAnoAbreviadoTurma(int idNivel) => new InovarDal.DALIDENT.NomeAnoEscolar(idNivel).NomeAbreviadoParaTurma ?? "";
    }
}

namespace InovarServices.EnumsIgefe
{
    /// <summary>A guardian's framing code (IGeFE) and its meaning, from the Ident database.</summary>
    public partial class Enquadramento
    {
        public string Id { get; set; }
        public string Descricao { get; set; }

        public static List<Enquadramento> Lista()
        {
            // Ordered by Codigo. Id or Descricao is null when its column is not a string.
            return Sql.Q(BdItem.Ident, "SELECT Codigo, Descricao FROM Enquadramento ORDER BY Codigo")
                .Rows.Cast<DataRow>().Select(r => new Enquadramento { Id = r["Codigo"] as string, Descricao = r["Descricao"] as string }).ToList();
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class AlunoService
    {
        /// <summary>The student's place of birth, with its MISI names.</summary>
        public DTOMoradaNaturalidadeAluno Get_DadosMoradaNaturalidade(int idAluno)
        {
            // Reads the student record once, then resolves each of the three codes with its own
            // lookup. The foreign-birth fields are read by column name.
            var aluno = new InovarDal.DALIDENT.IdentAluno(idAluno);
            return new DTOMoradaNaturalidadeAluno
            {
                Naturalidade = new DTOMoradaNaturalidadeAluno_Naturalidade
                {
                    Cod_Distrito = aluno.Fk_DistritoNaturalidade,
                    Cod_Concelho = aluno.Fk_ConcelhoNaturalidade,
                    Cod_Freguesia = aluno.Fk_FreguesiaNaturalidade,
                    Distrito = new InovarDal.DALMISI.Distritos_Misi(aluno.Fk_DistritoNaturalidade).Distrito,
                    Concelho = new InovarDal.DALMISI.Concelhos_Misi(aluno.Fk_ConcelhoNaturalidade).Concelho,
                    Freguesia = new InovarDal.DALMISI.Freguesias_Misi(aluno.Fk_FreguesiaNaturalidade).Freguesia,
                    Estrangeiro = aluno.GetColumnValue<bool>("NaturalidadeEstrangeiro"),
                    NaturalidadePais = aluno.GetColumnValue<string>("NaturalidadePais") ?? "",
                },
            };
        }
    }

    public partial class MatriculaService
    {
        /// <summary>The guardian recorded for the enrolment; empty when none is.</summary>
        public DTOEncEducacao DaDadosEncarregadoEducacaoPelaMatricula(int idMatricula)
        {
            // Only the first matching row is used.
            var rows = Sql.Q(BdItem.basico,
                "SELECT Tipo, Nome, DataNascimento, IdTipoDoc, DocIdent, Nif, Niss, Sns, Residencia, Fk_CodigoPostal, Telefone, Telemovel, Email, CodigoEnquadramento " +
                "FROM EncarregadoEducacao WHERE Fk_Matricula = @p0", idMatricula);
            // With no guardian row, every field keeps its default, and Localidade is not looked
            // up.
            if (rows.Rows.Count == 0) return new DTOEncEducacao();
            var r = rows.Rows[0];
            var ee = new DTOEncEducacao
            {
                Tipo = r["Tipo"] is int tipo ? tipo : 0,
                Nome = r["Nome"] as string,
                DataNascimento = r["DataNascimento"] is DateTime nascimento ? nascimento : default(DateTime),
                IdTipoDoc = r["IdTipoDoc"] is int tipoDoc ? tipoDoc : 0,
                DocIdent = r["DocIdent"] as string,
                Nif = r["Nif"] is int nif ? nif : 0,
                Niss = r["Niss"] as string,
                Sns = r["Sns"] as string,
                Residencia = r["Residencia"] as string,
                Fk_CodigoPostal = r["Fk_CodigoPostal"] is int cp ? cp : 0,
                Telefone = r["Telefone"] as string,
                Telemovel = r["Telemovel"] as string,
                Email = r["Email"] as string,
                CodigoEnquadramento = r["CodigoEnquadramento"] as string,
            };
            // Looked up even when Fk_CodigoPostal fell back to 0.
            ee.Localidade = new InovarDal.DALMISI.T_Codigos_Postai(ee.Fk_CodigoPostal).Localidade;
            return ee;
        }
    }

    public partial class ImpressoesServiceNovoLayout
    {
        /// <summary>The data EB017 and EB100 print from the enrolment: its foreign languages (LEI, LEII; empty when unset).</summary>
        public Dictionary<string, string> DaDadosParaEB017eEB100(int idMatricula)
        {
            var dados = new Dictionary<string, string>();
            var rows = Sql.Q(BdItem.basico,
                "SELECT d1.NomeExtenso AS LEI, d2.NomeExtenso AS LEII FROM Matricula m LEFT JOIN Disciplina d1 ON d1.Pk_Disciplina = m.Fk_LEI " +
                "LEFT JOIN Disciplina d2 ON d2.Pk_Disciplina = m.Fk_LEII WHERE m.Pk_Matricula = @p0", idMatricula);
            // Both keys are always present. For example, an enrolment with a first language and no
            // Fk_LEII gives LEI as the discipline's name and LEII as "". A missing enrolment row
            // gives "" for both.
            foreach (var chave in new[] { "LEI", "LEII" })
                dados[chave] = rows.Rows.Count > 0 ? rows.Rows[0][chave] as string ?? "" : "";
            return dados;
        }
    }
}

namespace InovarDal.QuestionariosCommonObjects
{
    /// <summary>A section of a questionnaire.</summary>
    public partial class QSeccao
    {
        public string Nome { get; set; }
        public List<QPergunta> Perguntas { get; set; } = new List<QPergunta>();
    }

    /// <summary>A question of a questionnaire.</summary>
    public partial class QPergunta
    {
        public string ID { get; set; }
        public string Texto { get; set; }
        public bool Ativo { get; set; }
    }
}

namespace InovarServices.MatriculaQuestionarios
{
    using InovarDal.QuestionariosCommonObjects;

    public static partial class MatriculasDadosExtra_Service
    {
        /// <summary>
        /// The persistence key under which UsaDadosExtra reads its flag.
        /// </summary>
        public const string Chave = "MATRICULASDADOSEXTRA";

        /// <summary>Whether enrolments collect the extra-data questionnaire (setting kept under MATRICULASDADOSEXTRA).</summary>
        public static bool UsaDadosExtra() => NewModelPersistence.DeSerializeModel<bool>(Chave);
    }

    /// <summary>An enrolment questionnaire of a teaching level and school year; its sections are kept as JSON.</summary>
    public partial class MatriculaDadosExtraQuestionario
    {
        public string ID { get; set; }
        public List<QSeccao> Seccoes { get; set; } = new List<QSeccao>();

        /// <summary>The questions of all sections, in order.</summary>
        public List<QPergunta> GetPerguntas() => Seccoes.SelectMany(s => s.Perguntas ?? new List<QPergunta>()).ToList();
    }

    public static partial class Matricula_QuestionarioService
    {
        /// <summary>The active questionnaire of the teaching level and school year; null when none.</summary>
        public static MatriculaDadosExtraQuestionario LoadAtivo(EnsinoBasico.NivelEnsino nivel, int anoLetivo)
        {
            // Among active questionnaires of the level and year, DESC with LIMIT 1 picks the one
            // with the highest key. The level is passed as its int value.
            var rows = Sql.Q(BdItem.Ident,
                "SELECT Pk_MatriculaDadosExtraQuestionario, Seccoes FROM MatriculaDadosExtraQuestionario WHERE NivelEnsino = @p0 AND AnoLetivo = @p1 AND Ativo " +
                "ORDER BY Pk_MatriculaDadosExtraQuestionario DESC LIMIT 1", (int)nivel, anoLetivo);
            if (rows.Rows.Count == 0) return null;
            var seccoes = rows.Rows[0]["Seccoes"] as string;
            return new MatriculaDadosExtraQuestionario
            {
                ID = Convert.ToString(rows.Rows[0]["Pk_MatriculaDadosExtraQuestionario"]),
                Seccoes = string.IsNullOrEmpty(seccoes) ? new List<QSeccao>() : JsonConvert.DeserializeObject<List<QSeccao>>(seccoes),
            };
        }
    }
}
