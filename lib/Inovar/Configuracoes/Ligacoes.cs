using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;

namespace i9.endpoint.api
{
    public partial class LigacoesAutoService
    {
        public partial class Endereco
        {
            /// <summary>The key the link between the two apps uses.</summary>
            public string Chave { get; set; }
        }

        private static List<Endereco> Guardados() =>
            Sql.Q(BdItem.Ident, "SELECT AppId, URL, Chave FROM LigacaoAutomatica ORDER BY AppId").Rows.Cast<DataRow>()
                .Select(r => new Endereco { AppId = Convert.ToInt32(r["AppId"]), URL = r["URL"] as string, Chave = r["Chave"] as string }).ToList();

        /// <summary>
        /// The stored addresses become the valid ones given (an absolute http or https address); returns the invalid ones, which are
        /// not saved.
        /// </summary>
        public static List<string> SaveEnderecosWithValidation(AppItem origem, LigacoesAutomaticas dados)
        {
            var enderecos = dados?.lEnderecos ?? new List<Endereco>();
            bool Valido(Endereco e) => Uri.TryCreate(e.URL ?? "", UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

            Sql.Execute(BdItem.Ident, "DELETE FROM LigacaoAutomatica");
            foreach (var e in enderecos.Where(Valido))
            {
                Sql.Execute(BdItem.Ident, "INSERT INTO LigacaoAutomatica (AppId, URL, Chave) VALUES (@p0, @p1, @p2)", e.AppId, e.URL, e.Chave ?? "");
            }
            return enderecos.Where(e => !Valido(e)).Select(e => e.URL ?? "").ToList();
        }
    }
}
