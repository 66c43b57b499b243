using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using InovarDal.BDsUpdaterCommonObjects;
using InovarMais.Core;
using InovarMais.Core.Shared;

namespace InovarDal.BDsUpdaterCommonObjects
{
    public enum SistemaEnum { AgrupamentosEscolas }
}

namespace InovarDal.SubSonicHelper.ConnString
{
    /// <summary>The connection strings Web.config names, one a database.</summary>
    public static partial class SubsonicProviderHelpers
    {
        public static string Sase => Get("sase");
        public static string Efa => Get("efa");
        public static string FModulares => Get("fmodulares");
        public static string Ident => Get("Ident");
        public static string Imagens => Get("imagens");
        public static string Misi => Get("misi");
        public static string Pessoal => Get("pessoal");
        public static string Profissional => Get("profissional");
        public static string Recorrente => Get("recorrentes");
        public static string Basico => Get("basico");

        private static string Get(string name) => ConfigurationManager.ConnectionStrings[name]?.ConnectionString;
    }
}

namespace InovarDal
{
    /// <summary>
    /// Brings the databases of a system up to the shipped schema: App_Data/BDsUpdater/{database}/NNN.sql, each script run once,
    /// in order, and recorded in the database's BDsVersao table. The system's own databases are updated with the ones given.
    /// </summary>
    public partial class BDsUpdater
    {
        private static readonly Dictionary<SistemaEnum, BdItem[]> proprias = new Dictionary<SistemaEnum, BdItem[]>
        {
            { SistemaEnum.AgrupamentosEscolas, new[] { BdItem.misi, BdItem.imagens, BdItem.utilizadores, BdItem.profissional, BdItem.recorrentes, BdItem.FaturacaoTest } },
        };

        private readonly BdItem[] bds;

        public BDsUpdater(SistemaEnum sistema, BdItem[] bds)
        {
            this.bds = bds.Concat(proprias[sistema]).Distinct().ToArray();
        }

        /// <summary>Runs the scripts numbered above fromVersion that a database has not run yet; a database that can't be reached is skipped.</summary>
        public void Run(int fromVersion)
        {
            var root = Path.Combine(new Nancy.DefaultRootPathProvider().GetRootPath(), "App_Data", "BDsUpdater");
            foreach (var bd in bds.Where(Sql.CanConnectTo))
            {
                var folder = Path.Combine(root, bd.ToString());
                if (!Directory.Exists(folder)) continue;
                Sql.Execute(bd, "CREATE TABLE IF NOT EXISTS BDsVersao (Versao int PRIMARY KEY, Aplicada timestamp NOT NULL)");
                var feitas = new HashSet<int>(Sql.Q(bd, "SELECT Versao FROM BDsVersao").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
                foreach (var script in Directory.GetFiles(folder, "*.sql").OrderBy(f => f))
                {
                    var versao = int.Parse(Path.GetFileNameWithoutExtension(script));
                    if (versao <= fromVersion || feitas.Contains(versao)) continue;
                    Sql.Execute(bd, File.ReadAllText(script));
                    Sql.Execute(bd, "INSERT INTO BDsVersao (Versao, Aplicada) VALUES (@p0, @p1)", versao, DateTime.Now);
                }
            }
        }
    }
}

namespace i9.endpoint.api
{
    /// <summary>The addresses of the sibling school apps and the key each link uses.</summary>
    public partial class LigacoesAutomaticas
    {
        public List<LigacoesAutoService.Endereco> lEnderecos { get; set; } = new List<LigacoesAutoService.Endereco>();
    }

    /// <summary>
    /// The addresses of the sibling school apps: those the admin saved (table LigacaoAutomatica of the Ident database), else
    /// the app's appSettings "Ligacoes.{App}"; and the key this portal sends them.
    /// </summary>
    public partial class LigacoesAutoService
    {
        public partial class Endereco
        {
            public int AppId { get; set; }
            public string URL { get; set; }
        }

        public static LigacoesAutomaticas GetEnderecos(AppItem origem)
        {
            var enderecos = new LigacoesAutomaticas { lEnderecos = Guardados() };
            foreach (var app in Enum.GetValues(typeof(AppItem)).Cast<AppItem>().Distinct())
            {
                var url = ConfigurationManager.AppSettings["Ligacoes." + app];
                if (!string.IsNullOrWhiteSpace(url) && !enderecos.lEnderecos.Any(x => x.AppId == (int)app)) enderecos.lEnderecos.Add(new Endereco { AppId = (int)app, URL = url });
            }
            return enderecos;
        }

        /// <summary>The key that identifies the origin app to the destination: the shared secret signed with both apps' names.</summary>
        public static string GetMyKeyToSend(AppItem origem, AppItem destino)
        {
            var secret = ConfigurationManager.AppSettings["Ligacoes.Chave"] ?? "";
            using (var hmac = new System.Security.Cryptography.HMACSHA256(System.Text.Encoding.UTF8.GetBytes(secret)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(origem + ":" + destino)));
            }
        }
    }
}
