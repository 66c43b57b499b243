/*
 * Builds the school's header data as JSON. The teaching types are checked in the order Regular,
 * Profissional, Recorrente, and only the first whose TipoEnsino check is true supplies the name,
 * address, phone, e-mail and postal-code key. The postal code is then appended to the address, and
 * on request the logo is attached as a data URI. GetNomeEscola follows the same order but reads
 * only the name column.
 */
using ConsultaAlunos.Controllers.Aluno;
using ConsultaAlunos.Models;
using InovarDal.DALIDENT;
using InovarDal.DALIMAGENS;
using InovarDal.DALMISI;
using InovarMais.Core.Extensions;
using InovarProfissionalDAL.DAL;
using InovarRecorrenteDAL.DAL;
using Nancy;
using SubSonic;
using System;
using StringExt = InovarMais.Core.Extensions.StringExt;

namespace ConsultaAlunos.Controllers.Entidade
{
    public class EscolaController : NoCacheNancyModule
    {
        public EscolaController()
        {
            Get["api/entidade/escola"] = p =>
            {
                return Response.AsJson(this.GetEscola());
            };

            Get["api/entidade/escolaComlogotipo"] = p =>
            {
                return Response.AsJson(this.GetEscola(true));
            };

            Get["api/entidade/escola/nome"] = p =>
            {
                return Response.AsJson(this.GetNomeEscola());
            };
        }

        private Escola GetEscola(bool loadLogotipo = false)
        {
            Escola escola = new Escola();
            // Stays 0 when no teaching type matches, which skips the postal-code step below.
            int codigoPostal = 0;

            if (TipoEnsino.TemRegular())
            {
                var escolaData = new InovarDal.DALIDENT.Escola(1);

                escola.Nome = escolaData.NomeImpressao;
                escola.Morada = escolaData.Morada;
                // Telefone is used when it has text; a null or empty Telefone falls back to
                // Telemovel.
                escola.Telefone = StringExt.NullOrEmpty(escolaData.Telefone) ? escolaData.Telemovel : escolaData.Telefone;
                escola.Email = escolaData.Email;
                codigoPostal = escolaData.Fk_CodigoPostal;
            }
            else if (TipoEnsino.TemProfissional())
            {
                var escolaData = new InovarProfissionalDAL.DAL.Escola(1);

                escola.Nome = escolaData.NomeImpressao;
                escola.Morada = escolaData.Morada;
                escola.Telefone = StringExt.NullOrEmpty(escolaData.Telefone) ? escolaData.Telemovel : escolaData.Telefone;
                escola.Email = escolaData.Email;
                codigoPostal = escolaData.Fk_CodigoPostal;
            }
            else if (TipoEnsino.TemRecorrente())
            {
                var escolaData = new InovarRecorrenteDAL.DAL.Escola(1);

                escola.Nome = escolaData.NomeImpressao;
                escola.Morada = escolaData.Morada;
                escola.Telefone = StringExt.NullOrEmpty(escolaData.Telefone) ? escolaData.Telemovel : escolaData.Telefone;
                escola.Email = escolaData.Email;
                codigoPostal = escolaData.Fk_CodigoPostal;
            }

            // Only a positive key is looked up. The address then gains a new line formatted as
            // Codigo, " - ", CP3, a space and Localidade.
            if (codigoPostal > 0)
            {
                var CodigoPostal = new T_Codigos_Postai(codigoPostal);
                escola.Morada += $"{Environment.NewLine}{CodigoPostal.Codigo} - {CodigoPostal.CP3} {CodigoPostal.Localidade}";
            }

            // When loadLogotipo is true, the logo row is read from LogotiposRelatoriosEnsinoBasico
            // with Fk_Escola 1, whichever branch filled the other fields.
            if (loadLogotipo)
            {
                var logotipoData = new LogotiposRelatoriosEnsinoBasico(LogotiposRelatoriosEnsinoBasico.Columns.Fk_Escola, 1);

                // A null logo leaves Request_Logo at its empty default.
                if (logotipoData.LogotipoEscola != null)
                {
                    // The rpt text is appended after a PNG base64 prefix, forming a data URI whose
                    // declared type is PNG.
                    escola.Request_Logo = "data:image/png;base64," + (new RelatoriosController()).BuildResponse(logotipoData.LogotipoEscola, "logo_escola.png", new CustomResponse()).rpt;
                }
            }

            return escola;
        }

        /// <summary>
        /// Each branch runs one scalar SELECT of NomeImpressao for the row whose Pk_Escola equals
        /// 1. When no teaching type matches, an empty string is returned without any query.
        /// </summary>
        public string GetNomeEscola()
        {
            if (TipoEnsino.TemRegular())
            {
                return InovarDal.DALIDENT.DB.Select(InovarDal.DALIDENT.Escola.Columns.NomeImpressao).
                    From(InovarDal.DALIDENT.Escola.Schema).
                    Where(InovarDal.DALIDENT.Escola.Columns.Pk_Escola).IsEqualTo(1).
                    ExecuteScalar<string>();
            }
            else if (TipoEnsino.TemProfissional())
            {
                return InovarProfissionalDAL.DAL.DB.Select(InovarProfissionalDAL.DAL.Escola.Columns.NomeImpressao).
                    From(InovarProfissionalDAL.DAL.Escola.Schema).
                    Where(InovarProfissionalDAL.DAL.Escola.Columns.Pk_Escola).IsEqualTo(1).
                    ExecuteScalar<string>();
            }
            else if (TipoEnsino.TemRecorrente())
            {
                return InovarRecorrenteDAL.DAL.DB.Select(InovarRecorrenteDAL.DAL.Escola.Columns.NomeImpressao).
                    From(InovarRecorrenteDAL.DAL.Escola.Schema).
                    Where(InovarRecorrenteDAL.DAL.Escola.Columns.Pk_Escola).IsEqualTo(1).
                    ExecuteScalar<string>();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Every property defaults to an empty string, so fields that no branch assigns serialise
        /// as "" rather than null.
        /// </summary>
        class Escola
        {
            public string Nome { get; set; } = "";
            public string Morada { get; set; } = "";
            public string Telefone { get; set; } = "";
            public string Email { get; set; } = "";
            public string Request_Logo { get; set; } = "";
        }
    }
}
