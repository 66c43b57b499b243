using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;
using InovarDal.DataStructRegular;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InovarServices.Enumeracoes
{
    public enum SituacaoMatricula { Normal = 1, MudouTurma = 2, Transferido = 3, AnuladaAnoLectivo = 4 }

    public enum SituacaoMatriculaCLT { Normal = 1, MudouTurma = 2 }
}

namespace InovarServices
{
    /// <summary>The database of each teaching type.</summary>
    public static partial class BasesDados
    {
        public static BdItem De(TiposEnsino tipo) => tipo == TiposEnsino.Profissional ? BdItem.profissional : tipo == TiposEnsino.CursosEFA ? BdItem.recorrentes : BdItem.basico;
    }

    public interface IDadosExtraTurmaService
    {
        /// <summary>The kinds of settings a class's extra data (Turma.DadosExtra) holds.</summary>
        enum Key { ConfigSumariosFuturos, ConfigTurmaAvaliacao, ConfigMomentosAvTurma, Comportamento }

        T Get<T>(int idTurma) where T : class, new();
        T Get<T>(string dadosExtra) where T : class, new();
        bool Exists(int idTurma, Key key);
        bool Exists(string dadosExtra, Key key);
    }

    /// <summary>
    /// Extra settings of a regular class, kept in its Turma.DadosExtra column as one JSON object with an entry per kind (Key);
    /// a kind the class hasn't set reads as its defaults.
    /// </summary>
    public partial class DadosExtraTurmaService : IDadosExtraTurmaService
    {
        protected virtual BdItem Bd => BdItem.basico;

        /// <summary>The key each settings class is kept under.</summary>
        private static string Chave(Type tipo) =>
            tipo == typeof(ConfigTurmaSumario) ? nameof(IDadosExtraTurmaService.Key.ConfigSumariosFuturos)
            : tipo == typeof(ConfigTurmaAvaliacaoSemestres) ? nameof(IDadosExtraTurmaService.Key.ConfigMomentosAvTurma)
            : tipo == typeof(ConfigTurmaComportamento) ? nameof(IDadosExtraTurmaService.Key.Comportamento) : tipo.Name;

        private string DadosExtra(int idTurma) => Sql.Scalar(Bd, "SELECT DadosExtra FROM Turma WHERE Pk_Turma = @p0", idTurma) as string;

        private static JToken Entrada(string dadosExtra, string chave) => string.IsNullOrWhiteSpace(dadosExtra) ? null : JObject.Parse(dadosExtra)[chave];

        public T Get<T>(int idTurma) where T : class, new() => Get<T>(DadosExtra(idTurma));

        public T Get<T>(string dadosExtra) where T : class, new() => Entrada(dadosExtra, Chave(typeof(T)))?.ToObject<T>() ?? new T();

        public bool Exists(int idTurma, IDadosExtraTurmaService.Key key) => Exists(DadosExtra(idTurma), key);

        public bool Exists(string dadosExtra, IDadosExtraTurmaService.Key key) => Entrada(dadosExtra, key.ToString()) != null;
    }

    public partial class DadosExtraTurmaProfissionalService : DadosExtraTurmaService
    {
        protected override BdItem Bd => BdItem.profissional;
    }
}

namespace InovarDal.DataStructRegular
{
    public partial class ConfigTurmaSMS
    {
        public bool EEPodeSolicitarReuniaoComDT { get; set; }
    }
}

namespace InovarServices.Consulta
{
    public partial class MatriculaService
    {
        public partial class MatriculaAno
        {
            public TiposEnsino TipoEnsino { get; set; }
            public int IDMatricula { get; set; }
            public int IDTurma { get; set; }
            public int IDAno { get; set; }
            public int IDSituacao { get; set; }
            public int AnoLetivo { get; set; }
            public string AnoTurmaDesignacao { get; set; }
            public string Escalao { get; set; }
            public DateTime DataMatricula { get; set; }
            public bool Transita { get; set; }
        }

        /// <summary>The student's enrolments of that school year in each of the given teaching types' databases.</summary>
        public List<MatriculaAno> DaListaMatriculasAnoDiversosTipos(int alunoId, int anoLectivo, TiposEnsino[] tipos)
        {
            var lista = new List<MatriculaAno>();
            foreach (var tipo in tipos.Distinct())
            {
                var rows = Sql.Q(BasesDados.De(tipo),
                    "SELECT m.Pk_Matricula, m.Fk_Turma, m.Fk_Situacao, m.AnoLectivo, m.Escalao, m.DataMatricula, m.Transita, t.Fk_Ano, t.Designacao " +
                    "FROM Matricula m JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE m.Fk_Aluno = @p0 AND m.AnoLectivo = @p1", alunoId, anoLectivo);
                foreach (DataRow row in rows.Rows)
                {
                    lista.Add(new MatriculaAno
                    {
                        TipoEnsino = tipo,
                        IDMatricula = Convert.ToInt32(row["Pk_Matricula"]),
                        IDTurma = Convert.ToInt32(row["Fk_Turma"]),
                        IDAno = Convert.ToInt32(row["Fk_Ano"]),
                        IDSituacao = Convert.ToInt32(row["Fk_Situacao"]),
                        AnoLetivo = Convert.ToInt32(row["AnoLectivo"]),
                        AnoTurmaDesignacao = $"{row["Fk_Ano"]}º {row["Designacao"]}",
                        Escalao = row["Escalao"] as string ?? "",
                        DataMatricula = Convert.ToDateTime(row["DataMatricula"]),
                        Transita = row["Transita"] is bool b && b,
                    });
                }
            }
            return lista;
        }
    }
}

namespace InovarServices.Consulta.Administracao
{
    /// <summary>The portal's preferences, set by the school's admin.</summary>
    public partial class Preferences
    {
        public partial class AnosLetvos
        {
            public int Ano { get; set; }
            public TiposEnsino Tipo { get; set; }
        }

        public List<AnosLetvos> AnoLetivosDisponiveis { get; set; } = new List<AnosLetvos>();
    }

    /// <summary>Reads the preferences kept under PREFERENCIASCONSULTA; none stored gives the defaults.</summary>
    public partial class API
    {
        public const string Chave = "PREFERENCIASCONSULTA";

        public Preferences Load() => NewModelPersistence.DeSerializeModel<Preferences>(Chave) ?? new Preferences();

        public List<Preferences.AnosLetvos> LoadAnosLectivos(TiposEnsino tipo) => Load().AnoLetivosDisponiveis.Where(x => x.Tipo == tipo).ToList();
    }
}

namespace InovarServices.Consulta.Atendimento
{
    public static partial class AtendimentoService
    {
        /// <summary>The newest school year available for each teaching type.</summary>
        public static Dictionary<TiposEnsino, int> GetDCAnoLetivoAtivo()
        {
            return new Administracao.API().Load().AnoLetivosDisponiveis.GroupBy(x => x.Tipo).ToDictionary(g => g.Key, g => g.Max(x => x.Ano));
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public enum NivelEnsino
    {
        Basico = 1, Secundario = 2, CursosVocacionais = 3, O_1_FLUENCIA = 4, O_2_QUALQUER_TIPO = 5, C_VOCACIONAL = 6,
        Pre = 7, Jardim = 8, PREscolar = 9, CEF = 10, ENSINO_BASICO_3_CICLO = 11, ENSINO_BASICO_SECUNDARIO_3CICLO = 12,
        PreEscolar = 13, PréEscolar = 13, PrimeiroCiclo = 14, SegundoCiclo = 15, TerceiroCiclo = 16, CATL = 17,
        OpçãoCiclo9anos = 18, Opção10anos = 19, CursoIndividual__EAVCompetencias = 20,
        Preparatorio3Ano = 21,
    }

    public partial class TurmaServiceNovoLayout
    {
        /// <summary>The levels the class is of, by its year (0 is pre-school) and its course flags; every level has an entry.</summary>
        public Dictionary<NivelEnsino, bool> VerificaAnoTurmaPelaTurma(int idTurma)
        {
            var rows = Sql.Q(BdItem.basico, "SELECT * FROM Turma WHERE Pk_Turma = @p0", idTurma);
            var row = rows.Rows.Count > 0 ? rows.Rows[0] : null;
            var ano = row == null ? -1 : Convert.ToInt32(row["Fk_Ano"]);
            bool Flag(string column) => row != null && row.Table.Columns.Contains(column) && row[column] is bool b && b;
            var niveis = Enum.GetValues(typeof(NivelEnsino)).Cast<NivelEnsino>().Distinct().ToDictionary(n => n, n => false);
            niveis[NivelEnsino.Pre] = niveis[NivelEnsino.Jardim] = niveis[NivelEnsino.PREscolar] = niveis[NivelEnsino.PreEscolar] = ano == 0;
            niveis[NivelEnsino.PrimeiroCiclo] = ano >= 1 && ano <= 4;
            niveis[NivelEnsino.SegundoCiclo] = ano >= 5 && ano <= 6;
            niveis[NivelEnsino.TerceiroCiclo] = ano >= 7 && ano <= 9;
            niveis[NivelEnsino.CATL] = Flag("CATL");
            // The class's own kind of course (Turma.Fk_NivelEnsino) marks the course options.
            var nivel = row != null && row.Table.Columns.Contains("Fk_NivelEnsino") && row["Fk_NivelEnsino"] is int n ? n : 0;
            foreach (var opcao in new[] { NivelEnsino.OpçãoCiclo9anos, NivelEnsino.Opção10anos, NivelEnsino.CursoIndividual__EAVCompetencias })
                niveis[opcao] = nivel == (int)opcao;
            niveis[NivelEnsino.Basico] = ano >= 1 && ano <= 9;
            niveis[NivelEnsino.ENSINO_BASICO_3_CICLO] = ano >= 7 && ano <= 9;
            niveis[NivelEnsino.Secundario] = ano >= 10 && ano <= 12;
            niveis[NivelEnsino.ENSINO_BASICO_SECUNDARIO_3CICLO] = ano >= 7 && ano <= 12;
            niveis[NivelEnsino.CursosVocacionais] = niveis[NivelEnsino.C_VOCACIONAL] = Flag("Vocacional");
            niveis[NivelEnsino.CEF] = Flag("CEF");
            niveis[NivelEnsino.O_1_FLUENCIA] = Flag("OfertaFluencia");
            niveis[NivelEnsino.O_2_QUALQUER_TIPO] = Flag("OfertaQualquerTipo");
            return niveis;
        }
    }

    public partial class AlunoService
    {
        public byte[] DaFoto(int alunoId) => new InovarDal.DALIDENT.IdentAluno(alunoId).Fotografia;
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class AlunoService
    {
        public InovarDal.DALIDENT.IdentAluno DaDadosAluno(int processo) => new InovarDal.DALIDENT.IdentAluno(InovarDal.DALIDENT.IdentAluno.Columns.NumeroProcesso, processo);

        public InovarDal.DALIDENT.IdentAluno LerIdentificacao(int alunoId) => new InovarDal.DALIDENT.IdentAluno(alunoId);
    }

    public partial class TurmaService
    {
        /// <summary>The class director (a teacher id) of a regular (Crs) or vocational (Clt) class; 0 when none.</summary>
        public static int GetIdDirectorTurma(AppItem app, int idTurma)
        {
            var bd = app == AppItem.Clt ? BdItem.profissional : BdItem.basico;
            var value = Sql.Scalar(bd, "SELECT Fk_DirectorTurma FROM Turma WHERE Pk_Turma = @p0", idTurma);
            return value == null ? 0 : Convert.ToInt32(value);
        }
    }

    public static partial class UtilizadoresService
    {
        /// <summary>The user account of a teacher; 0 when the teacher has none.</summary>
        public static int GetIdUtilizador(int idProfessor)
        {
            var value = Sql.Scalar(BdItem.utilizadores, "SELECT Pk_Utilizador FROM Utilizadores WHERE Fk_Professor = @p0", idProfessor);
            return value == null ? 0 : Convert.ToInt32(value);
        }
    }
}

namespace InovarServices.GLOBAL_.Mensagens
{
    public static partial class MensagensService
    {
        /// <summary>E-mail of each of the given users that has one.</summary>
        public static Dictionary<int, string> DaEMailPeloIdUtilizador(int[] idsUtilizador)
        {
            var emails = new Dictionary<int, string>();
            foreach (DataRow row in Sql.Q(BdItem.utilizadores, "SELECT Pk_Utilizador, Email FROM Utilizadores WHERE Pk_Utilizador = ANY(@p0)", idsUtilizador).Rows)
            {
                emails[Convert.ToInt32(row["Pk_Utilizador"])] = row["Email"] as string;
            }
            return emails;
        }
    }
}

namespace InovarServices.GLOBAL_.MISI
{
    public partial class NivelEnsino
    {
        /// <summary>True for the last year of a cycle: 4th, 6th, 9th and 12th.</summary>
        public bool GetSeUltimoAnoDoCiclo(int idAno) => idAno == 4 || idAno == 6 || idAno == 9 || idAno == 12;
    }
}
