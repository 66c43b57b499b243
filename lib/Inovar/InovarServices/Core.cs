using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json;

namespace InovarServices.Enumeracoes
{
    /// <summary>The teaching types; the number is the subsystem (1 regular, 2 vocational, 3 adult/recurrent).</summary>
    public enum TiposEnsino
    {
        Regular = 1, EnsinoRegular = 1, Basico = 1, Ensino_Básico = 1, EnsinoBasico = 1, ENSINO_BASICO = 1,
        Profissional = 2, CursosProfissionais = 2, PROFISSIONAL = 2, ENSINO_SECUNDARIO = 2,
        CursosEFA = 3, Efa = 3, Recorrente = 3, Formacao = 3,
        Normal = 1, RegimeRegular = 1, ProfissionalRecorrente = 3,
        BASICO = 1, Ensino_Regular = 1, EREGULAR = 1, Ensino_Recorrente_Por_Unidades_Capitalizaveis = 3, BasicoN1 = 1, Primario = 1,
        EnsinoProfissional = 2, ProfissionalN1 = 2, Curso = 2,
        /// <summary>Secondary education as the exams' access check names it: its enrolments are in the regular database.</summary>
        SECUNDARIO = 1,
        /// <summary>Secondary courses of the regular school (their enrolments are in the regular database).</summary>
        Secundario = 4,
    }
}

namespace InovarServices
{
    /// <summary>Which subsystems this school has: one whose database can be reached. Init.Refresh tests them again.</summary>
    public static partial class SubSistema
    {
        private static readonly Dictionary<BdItem, bool> cache = new Dictionary<BdItem, bool>();

        public static bool TemRegular() => Tem(BdItem.basico, false);

        /// <param name="refresh">true tests the database again instead of the answer kept since the last refresh.</param>
        public static bool TemProfissional(bool refresh = false) => Tem(BdItem.profissional, refresh);

        public static bool TemRecorrente() => Tem(BdItem.recorrentes, false);

        public static void Refresh()
        {
            lock (cache) cache.Clear();
        }

        private static bool Tem(BdItem bd, bool refresh)
        {
            lock (cache)
            {
                if (refresh || !cache.TryGetValue(bd, out var tem))
                {
                    tem = Sql.CanConnectTo(bd);
                    cache[bd] = tem;
                }
                return tem;
            }
        }
    }

    /// <summary>Settings kept as JSON under a key in the Ident database.</summary>
    public static partial class NewModelPersistence
    {
        public static void SerializeModel(object model, string key)
        {
            Sql.Execute(BdItem.Ident,
                "INSERT INTO ModelPersistence (Chave, Valor) VALUES (@p0, @p1) ON CONFLICT (Chave) DO UPDATE SET Valor = EXCLUDED.Valor",
                key, JsonConvert.SerializeObject(model));
        }

        /// <summary>default(T) when nothing is stored under the key.</summary>
        public static T DeSerializeModel<T>(string key)
        {
            var json = Sql.Scalar(BdItem.Ident, "SELECT Valor FROM ModelPersistence WHERE Chave = @p0", key) as string;
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static partial class NIFs
    {
        public const string ColegioGalnozoAngola = "5417045018";
    }
}

namespace InovarServices.SQL.Admin
{
    /// <summary>Start-up refresh of what the services keep between requests.</summary>
    public static partial class Init
    {
        public static void Refresh()
        {
            SubSistema.Refresh();
        }
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class UtilService
    {
        private static readonly string[] meses = { "janeiro", "fevereiro", "março", "abril", "maio", "junho", "julho", "agosto", "setembro", "outubro", "novembro", "dezembro" };

        /// <summary>The month's name (1 = janeiro); abreviatura gives its first three letters.</summary>
        public string DaNomeMes(int mes, bool abreviatura = false)
        {
            if (mes < 1 || mes > 12) return "";
            var nome = meses[mes - 1];
            return abreviatura ? nome.Substring(0, 3) : nome;
        }

        /// <summary>Whole years between birth and the given date.</summary>
        public int CalculaIdade(DateTime nascimento, DateTime data)
        {
            var idade = data.Year - nascimento.Year;
            if (data.Month < nascimento.Month || (data.Month == nascimento.Month && data.Day < nascimento.Day)) idade--;
            return idade;
        }
    }

    public partial class EscolaService
    {
        public InovarDal.DALIDENT.Escola Get_DadosEscola(int idEscola) => new InovarDal.DALIDENT.Escola(idEscola);
    }
}

namespace InovarServices.GLOBAL_.Politicas
{
    /// <summary>A policy document: shown from its HTML, or a link to an external page.</summary>
    public partial class Politica
    {
        public bool LinkExterno { get; set; }
        public string URLExterno { get; set; }
        public string DocumentoHTML { get; set; }
        public bool DisponivelConsulta { get; set; }
    }

    /// <summary>The privacy and terms-of-use policies stored in the Ident database; null when none is stored.</summary>
    public partial class PoliticasController
    {
        public const int Privacidade = 1, Utilizacao = 2;

        public Politica GetPrivacidade() => Get(Privacidade);

        public Politica GetUtilizacao() => Get(Utilizacao);

        private static Politica Get(int tipo)
        {
            var rows = Sql.Q(BdItem.Ident, "SELECT LinkExterno, URLExterno, DocumentoHTML, DisponivelConsulta FROM Politica WHERE Tipo = @p0", tipo);
            if (rows.Rows.Count == 0) return null;
            var row = rows.Rows[0];
            return new Politica
            {
                LinkExterno = row.Field<bool>("LinkExterno"),
                URLExterno = row["URLExterno"] as string,
                DocumentoHTML = row["DocumentoHTML"] as string ?? "",
                DisponivelConsulta = row.Field<bool>("DisponivelConsulta"),
            };
        }
    }
}

namespace InovarServices.GLOBAL_.MISI
{
    public partial class CodigoPostalService
    {
        public partial class CodigoPostal
        {
            public string Codigo4Dig { get; set; }
            public string Codigo3Dig { get; set; }
            public string Localidade { get; set; }
        }

        public CodigoPostal GetCodigoPostal(int idCodigoPostal)
        {
            var cp = new InovarDal.DALMISI.T_Codigos_Postai(idCodigoPostal);
            return new CodigoPostal { Codigo4Dig = cp.Codigo, Codigo3Dig = cp.CP3, Localidade = cp.Localidade };
        }
    }
}
