/*
 * Keeps one in-process Nancy engine that every test class sends its requests to. Engine builds it
 * on first read, under a lock, by applying the configuration, starting the outside servers' host
 * and initialising the bootstrapper. Clear empties tables through SQL, and Send wraps a method,
 * path, optional JSON body and bearer token into a request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;

namespace ConsultaAlunos.Tests
{
    /// <summary>
    /// Runs requests in-process through the program as its host starts it (CustomBootstrapper, Web.config), on the
    /// PostgreSQL databases scripts/db.sh makes, with the outside servers' stand-in serving where Web.config points.
    /// </summary>
    public static class Program
    {
        private static INancyEngine engine;

        public static INancyEngine Engine
        {
            get
            {
                lock (typeof(Program))
                {
                    if (engine == null)
                    {
                        AspNetConfig.Apply();
                        OutsideServersHost.Start();
                        var bootstrapper = new CustomBootstrapper();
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
            // Reading Engine first makes sure the one-time setup has run before any SQL is
            // executed.
            var _ = Engine;
            // RESTART IDENTITY resets the tables' sequences, so the rows inserted next get ids
            // from 1, which the tests' literal foreign keys rely on.
            foreach (var table in tables) SQL.Execute(bd, "TRUNCATE " + table + " RESTART IDENTITY");
        }

        public static (HttpStatusCode Status, string Body, Response Response) Send(string method, string path, string json = null, string token = null)
        {
            var headers = new Dictionary<string, IEnumerable<string>> { ["Content-Type"] = new[] { "application/json" } };
            if (token != null) headers["Authorization"] = new[] { "Bearer " + token };
            var ctx = Engine.HandleRequest(new Request(method, path, null, json == null ? null : Encoding.UTF8.GetBytes(json), headers, "127.0.0.1"));
            var body = new MemoryStream();
            ctx.Response.Contents(body);
            // The response itself is returned too, so tests can read headers such as Location.
            return (ctx.Response.StatusCode, Encoding.UTF8.GetString(body.ToArray()), ctx.Response);
        }
    }
}
