using System.Linq;
using System.Text;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The student's current account in the billing database (api/getInfo, api/getDocumento).</summary>
    [Collection("database")]
    public class FaturacaoTests
    {
        [Fact]
        public void Account_ListsTheStudentsDocumentsWithTheBalance_AndPrintsOnlyTheirOwn()
        {
            LoginTests.Dados();
            MenusControllerTests.Views(("3211D075::1", true));
            Program.Clear(BdItem.Mensagens, "Escola");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (NomeImpressao, Nif, Nib) VALUES ('Escola A', '500000000', 'PT50 0001')");
            Program.Clear(BdItem.FaturacaoTest, "ClienteAluno", "Documento");
            SQL.Execute(BdItem.FaturacaoTest, "INSERT INTO ClienteAluno (CodigoCliente, Fk_Aluno) VALUES ('C1', 1), ('C2', 2)");
            SQL.Execute(BdItem.FaturacaoTest, "INSERT INTO Documento (IdDoc, CodigoCliente, TipoDoc, Documento, DataDoc, Debito, Credito, Pendente) VALUES " +
                "('F7', 'C1', 'FT', 'FT 2024/7', '2024-10-01', 150, 0, 150), ('F1', 'C1', 'FT', 'FT 2024/1', '2024-09-01', 150, 0, 0), ('R1', 'C1', 'RC', 'RC 2024/1', '2024-09-10', 0, 150, 0), " +
                "('F2', 'C2', 'FT', 'FT 2024/2', '2024-09-01', 200, 0, 200)");
            var token = DadosAplicacaoTests.TokenAna();

            var conta = JObject.Parse(Program.Send("GET", "/api/getInfo/1/1/1", token: token).Body);
            Assert.Equal(new[] { "F1 150.00 € True", "R1 0.00 € True", "F7 150.00 € False" }, conta["listagem"].Select(l => $"{l["documentoId"]} {l["saldo"]} {l["pago"]}"));
            Assert.Equal(("300.00 €", "150.00 €", "150.00 €"), ((string)conta["totalDebito"], (string)conta["totalCredito"], (string)conta["totalSaldo"]));

            string Documento(string id) => new JObject { ["documentoId"] = id, ["alunoId"] = 1, ["tipoDocumento"] = "FT", ["documento"] = "FT 2024/7" }.ToString();
            var pdf = JObject.Parse(Program.Send("POST", "/api/getDocumento/", Documento("F7"), token).Body);
            var texto = Encoding.GetEncoding("ISO-8859-1").GetString(System.Convert.FromBase64String((string)pdf["rpt"]));
            Assert.Equal("FT 20247.pdf", (string)pdf["nomeRpt"]);
            Assert.All(new[] { "(Documento: FT 2024/7)", "(Pendente: 150.00)", "(NIB: PT50 0001)" }, s => Assert.Contains(s, texto));
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/getDocumento/", Documento("F2"), token).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/getInfo/2/2/1", token: token).Status);
        }
    }
}
