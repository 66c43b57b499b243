/*
 * Nancy module with two billing routes that share the connection string from BdItem.FaturacaoTest.
 * The GET route runs menu and student-access checks and looks up the client codes linked to a
 * student. It gathers each code's current-account data and flattens the detail lines into display
 * rows with currency-formatted amounts plus header totals. The POST route binds one such row and
 * confirms the document belongs to the given student. It then returns the printed document as a
 * PDF built by RelatoriosController.
 */
using Faturacao;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.Services;
using InovarDal;
using InovarDal.DALIDENT;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ConsultaAlunos.Controllers
{
    public class FaturacaoController : SecureNancyModule
    {
        /// <summary>
        /// One display row of the current account; the POST route binds this same shape from the
        /// request body and reads only alunoId, documentoId, tipoDocumento and documento.
        /// </summary>
        public class registo
        {
            public string documentoId { get; set; }
            public int alunoId { get; set; }
            public string tipoDocumento { get; set; }
            public string data { get; set; }
            public string documento { get; set; }
            public string debito { get; set; }
            public string credito { get; set; }
            public string saldo { get; set; }
            public bool pago { get; set; }
        }

        /// <summary>
        /// Response of the GET route; totals are preformatted strings carrying the same currency
        /// suffix as the rows.
        /// </summary>
        public class InfoResult
        {
            public List<registo> listagem { get; set; }
            public string totalDebito { get; set; }
            public string totalCredito { get; set; }
            public string totalSaldo { get; set; }
        }
        public FaturacaoController()
        {
            Get["api/getInfo/{alunoId:int}/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int aluno = (int)p.alunoId;
                int matricula = (int)p.matriculaId;
                TiposEnsino ensino = (TiposEnsino)(int)p.tipoEnsino;

                // Both checks run before any billing query, so a refused request never touches the
                // billing data.
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Faturacao, ensino);

                AllowedStudent.ByIdMatricula(matricula, aluno, (UserIdentity)Context.CurrentUser, ensino);

                FaturacaoService service = new FaturacaoService();
                string connDB = SQL.GetConnectionString(BdItem.FaturacaoTest);

                List<string> codigosCCrente = service.GetCodigosClientesParaContaCorrente(connDB, aluno);
                // With no client codes the result is an InfoResult whose list and totals are all
                // null.
                if (codigosCCrente.Count == 0)
                    return new InfoResult();

                List<ContaCorrenteEstruturada> contas = new List<ContaCorrenteEstruturada>();
                foreach (string codigoCCrente in codigosCCrente)
                {
                    // Failed calls are skipped without error, so the result may cover only some of
                    // the client codes.
                    APIResponse<List<ContaCorrenteEstruturada>> apiResult = service.GetContaCorrenteGeralByNIF(connDB, codigoCCrente);
                    if (apiResult.Success)
                        contas.AddRange(apiResult.Dados);
                }

                if (!contas.Any())
                    return new List<InfoResult>();

                List<registo> stuff = new List<registo>();

                // Totals come from each account's header line, not from summing the detail rows
                // below.
                double totaldebito = contas.Select(x => x.LinhaCabecalho).Sum(x => x.Debito);
                double totalcredito = contas.Select(x => x.LinhaCabecalho).Sum(x => x.Credito);
                double totalsaldo = contas.Select(x => x.LinhaCabecalho).Sum(x => x.Saldo);

                var data = contas.SelectMany(x => x.LinhasDetalhe);

                string[] escolasExcecao = { "5417120529" };

                string escola = new EscolaService().Get_DadosEscola(1).Nif;
                // A school whose NIF is in escolasExcecao gets an empty suffix, so a debit of 12.5
                // becomes "12.50 " instead of "12.50 €"; the decimal separator follows the current
                // culture.
                string moeda = escolasExcecao.Contains(escola) ? "" : "€";

                foreach (var item in data)
                {
                    registo reginfo = new registo();
                    reginfo.documentoId = item.IdDoc;
                    reginfo.alunoId = aluno;
                    reginfo.tipoDocumento = item.TipoDoc;
                    reginfo.data = item.DataDoc.To_ddmmyyyy_ZeroPadded();
                    reginfo.documento = item.Documento;
                    reginfo.debito = String.Format("{0} {1}", item.Debito.ToString("0.00"), moeda);
                    reginfo.credito = String.Format("{0} {1}", item.Credito.ToString("0.00"), moeda);
                    reginfo.saldo = String.Format("{0} {1}", item.Saldo.ToString("0.00"), moeda);
                    // A row counts as paid only when its pending amount is exactly zero.
                    reginfo.pago = item.Pendente == 0;
                    stuff.Add(reginfo);
                }

                return new InfoResult() { listagem = stuff, totalCredito = String.Format("{0} {1}", totalcredito.ToString("0.00"), moeda), totalDebito = String.Format("{0} {1}", totaldebito.ToString("0.00"), moeda), totalSaldo = String.Format("{0} {1}", totalsaldo.ToString("0.00"), moeda) };
            };

            Post["api/getDocumento/"] = p =>
            {
                registo reg = this.Bind<registo>();
                // A missing body yields a null response rather than an error status.
                if (reg == null)
                {
                    return null;
                }
                string connDB = SQL.GetConnectionString(BdItem.FaturacaoTest);
                // Ownership is checked against the student id sent by the client, before any
                // printing is done.
                bool docnotmine = !new FaturacaoService().DocumentoPertenceAoAluno(connDB, reg.alunoId, reg.documentoId);
                if (docnotmine)
                {
                    throw new ConsultaAppException(HttpStatusCode.Unauthorized, "Unauthorized");
                }

                string nib = new Escola(1).Nib;
                var file = new FaturacaoService().ImprimirDocumentos(connDB, reg.documentoId, reg.tipoDocumento, false, true, nib, 1);
                // The file name is the document reference with every slash removed, so "FT A/15"
                // becomes "FT A15.pdf".
                return new RelatoriosController().BuildResponse(file, $"{reg.documento.Replace("/", "")}.pdf", new Models.CustomResponse(), Context.CurrentUser.UserName);
            };
        }
    }
}
