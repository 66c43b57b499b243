using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using InovarDal;
using InovarDal.BDsUpdaterCommonObjects;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Nancy.Bootstrapper;

namespace ConsultaAlunos.Tests
{
    /// <summary>
    /// Runs requests through the program's modules in-process, on the PostgreSQL databases scripts/db.sh makes, with the
    /// connection strings and the schema set up as the program does at start.
    /// </summary>
    public static class Program
    {
        private static INancyEngine engine;

        public static readonly BdItem[] Bds = { BdItem.Mensagens, BdItem.basico, BdItem.profissional, BdItem.recorrentes, BdItem.misi, BdItem.imagens, BdItem.utilizadores };

        private static readonly Dictionary<BdItem, string> nomes = new Dictionary<BdItem, string>
        {
            { BdItem.Mensagens, "ident" }, { BdItem.basico, "basico" }, { BdItem.profissional, "profissional" }, { BdItem.recorrentes, "recorrentes" },
            { BdItem.misi, "misi" }, { BdItem.imagens, "imagens" }, { BdItem.utilizadores, "utilizadores" },
        };

        public static INancyEngine Engine
        {
            get
            {
                lock (nomes)
                {
                    if (engine == null)
                    {
                        foreach (var bd in Bds) SQL.SetConnectionString(bd, $"Host=127.0.0.1;Username=consulta;Password=consulta;Database=consulta_{nomes[bd]}");
                        SQL.SetConnectionString(BdItem.Ident, SQL.GetConnectionString(BdItem.Mensagens));
                        new BDsUpdater(SistemaEnum.AgrupamentosEscolas, new[] { BdItem.Mensagens, BdItem.basico }).Run(0);
                        var bootstrapper = new Bootstrapper();
                        bootstrapper.Initialise();
                        engine = bootstrapper.GetEngine();
                    }
                    return engine;
                }
            }
        }

        /// <summary>Empties the tables a test fills.</summary>
        public static void Clear(BdItem bd, params string[] tables)
        {
            var _ = Engine;
            foreach (var table in tables) SQL.Execute(bd, "TRUNCATE " + table + " RESTART IDENTITY");
        }

        public static (HttpStatusCode Status, string Body, Response Response) Send(string method, string path, string json = null, string token = null)
        {
            var headers = new Dictionary<string, IEnumerable<string>> { ["Content-Type"] = new[] { "application/json" } };
            if (token != null) headers["Authorization"] = new[] { "Bearer " + token };
            var ctx = Engine.HandleRequest(new Request(method, path, null, json == null ? null : Encoding.UTF8.GetBytes(json), headers, "127.0.0.1"));
            var body = new MemoryStream();
            ctx.Response.Contents(body);
            return (ctx.Response.StatusCode, Encoding.UTF8.GetString(body.ToArray()), ctx.Response);
        }

        /// <summary>The modules of the program, found as the host finds them, until its own bootstrapper joins the build.</summary>
        private class Bootstrapper : DefaultNancyBootstrapper
        {
            static Bootstrapper()
            {
                // Loads the program's assembly so its modules are found.
                GC.KeepAlive(typeof(ConsultaAlunos.Models.TipoEnsino));
            }
        }
    }
}
