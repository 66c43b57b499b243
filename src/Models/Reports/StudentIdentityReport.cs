/*
 * Builds a student identity sheet (EB220) as a PDF. Get reads name, birth date, birthplace,
 * identity document and parents' names from the identity record of the data layer that matches the
 * teaching type. It also works out the year label and, for regular students, the CEF and
 * pre-school flags. GenerateRPT cleans the birthplace text and renders the report. Any teaching
 * type other than professional or regular yields null.
 */
using System;
using System.Collections.Generic;
using Elmah;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Extensions.Dates;
using InovarMais.Core.Extensions.Enums;
using InovarMais.Core.Extensions.Pages;
using InovarMais.Reporting;
using Relatorios.Profissional.EB020;
using Relatorios.Profissional.EB020;
using InovarDal;
using InovarDal.FiltrosPesquisa;
using InovarDal.ImagensProvider;
using InovarDal.ImagensOrmModel;
using InovarDal.DALSGD;
using InovarDal.DALIDENT;
using InovarMais.Core.HTMLUtils;
using InovarProfissionalDAL.DALIDENT;
using InovarProfissionalDAL.DAL;
using InovarProfissionalDAL.ImagensOrmModel;
using InovarProfissionalDAL.ImagensProvider;
using InovarProfissionalDAL.FiltrosPesquisa;
using InovarProfissionalDAL.ImagensOrmModel.DALImagens;
using InovarServices;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_.Profissional;
using InovarServices.GLOBAL_;
using InovarServices.Profissional;
using ConsultaAlunos.Models.Conf;
using InovarServices.Consulta.Impressao;
using InovarServices.DataRetrieveAndConvertFunctions;
using InovarMais.Core.Shared;
using IProviderProfissional = InovarProfissionalDAL.ImagensProvider.IFicheiroImagemProvider;
using IProvider = InovarDal.ImagensProvider.IFicheiroImagemProvider;
using InovarMais.Reporting;
using InovarServices.RoteiroService;

namespace ConsultaAlunos.Models.Reports
	{
	internal class StudentIdentityReport
		{
			/// <summary>
			/// idAno is read differently per type: professional maps 14, 15 and 16 to "1.º", "2.º"
			/// and "3.º" and leaves other values empty, while regular appends ".º" to the
			/// NomeAnoEscolar designation.
			/// </summary>
			public byte[] Get(int alunoId, int matriculaId, TiposEnsino tipoEnsino, int anoLectivo, int idAno)
				{
					string ano = "";
					string anoLetivo = string.Format("{0}/{1}", anoLectivo, anoLectivo + 1);
					string idRelatorio = "CS23";
					string dataNascimento = "";
					string naturalidade = "";
					string nomeAluno = "";
					string nomeDocIdent = "";
					string numeroDocIdent = "";
					string nomeMae = "";
					string nomePai = "";

					bool isProfissional = false;
					bool isCEF = false;
					bool isPre = false;

					TiposEnsino tipo = tipoEnsino;
					var sParamsAluno = new InovarServices.EnsinoBasico.AlunoService();
					// This DTO only decides whether the birthplace is foreign and supplies the
					// country text; all other fields come from the identity record.
					InovarServices.DALDTOs.DTOMoradaNaturalidadeAluno aluno = sParamsAluno.Get_DadosMoradaNaturalidade(alunoId);

					// Maps each TipoIdentificacaoEnum numeric value to its description, so a
					// stored document-type id can be shown by name.
					var nomesDocumento = new Dictionary<int, string>();
					foreach (TipoIdentificacaoEnum value in Enum.GetValues(typeof(TipoIdentificacaoEnum)))
						{
						nomesDocumento.Add((int)value, value.GetDescription());
						}

					if (tipo == TiposEnsino.Profissional)
						{
							InovarProfissionalDAL.DALIDENT.IdentAluno sAluno = new InovarProfissionalDAL.DALIDENT.IdentAluno(alunoId);

							if (idAno == 14)
								ano = "1.º";
							if (idAno == 15)
								ano = "2.º";
							if (idAno == 16)
								ano = "3.º";

							nomeAluno = sAluno.Nome;
							dataNascimento = sAluno.Nascimento.To_ddmmyyyy_ZeroPadded();
							// Foreign students get the country; otherwise the freguesia name is
							// used when Id_Naturalidade is positive, or an empty string when it is
							// not.
							naturalidade = aluno.Naturalidade.Estrangeiro ? aluno.Naturalidade.NaturalidadePais : sAluno.Id_Naturalidade > 0 ? new InovarDal.DALMISI.Freguesias_Misi(sAluno.Id_Naturalidade).Freguesia : "";
							// A document-type id with no enum value gives an empty name instead of
							// a lookup error.
							nomeDocIdent = nomesDocumento.ContainsKey(sAluno.Id_TipoDocIdent) ? nomesDocumento[sAluno.Id_TipoDocIdent] : "";
							numeroDocIdent = sAluno.OutroDocIdent;
							nomeMae = sAluno.Mae;
							nomePai = sAluno.Pai;

							isProfissional = true;
						}
					else if (tipo == TiposEnsino.Regular)
						{
							InovarDal.DALIDENT.IdentAluno sAluno = new InovarDal.DALIDENT.IdentAluno(alunoId);

							// Levels are looked up from the enrolment, not from idAno.
							var niveis = new InovarServices.EnsinoBasico.TurmaServiceNovoLayout().VerificaNivelPelaMatricula(matriculaId);
							ano = new InovarDal.DALIDENT.NomeAnoEscolar(idAno).Designacao + ".º";

							nomeAluno = sAluno.Nome;
							dataNascimento = sAluno.Nascimento.To_ddmmyyyy_ZeroPadded();
							naturalidade = aluno.Naturalidade.Estrangeiro ? aluno.Naturalidade.NaturalidadePais : sAluno.Id_Naturalidade > 0 ? new InovarDal.DALMISI.Freguesias_Misi(sAluno.Id_Naturalidade).Freguesia : "";
							nomeDocIdent = nomesDocumento.ContainsKey(sAluno.Id_TipoDocIdent) ? nomesDocumento[sAluno.Id_TipoDocIdent] : "";
							numeroDocIdent = sAluno.OutroDocIdent;
							nomeMae = sAluno.Mae;
							nomePai = sAluno.Pai;

							// Try with default false means a level missing from niveis counts as
							// not CEF or not pre-school.
							isCEF = niveis.Try(InovarServices.EnsinoBasico.NivelEnsino.CEF, false);
							isPre = niveis.Try(InovarServices.EnsinoBasico.NivelEnsino.PREscolar, false);
						}

					return GenerateRPT(
						tipo,
						ano,
						anoLetivo,
						dataNascimento,
						idRelatorio,
						naturalidade,
						nomeAluno,
						nomeDocIdent,
						numeroDocIdent,
						nomeMae,
						nomePai,
						isProfissional,
						isCEF,
						isPre);
				}

			private byte[] GenerateRPT(
				TiposEnsino tipoEnsino,
				string ano,
				string anoLetivo,
				string dataNascimento,
				string idRelatorio,
				string naturalidade,
				string nomeAluno,
				string nomeDocIdent,
				string numeroDocIdent,
				string nomeMae,
				string nomePai,
				bool isProfissional,
				bool isCEF,
				bool isPre
				)
				{
					// Guards direct calls; any other type produces no report.
					if (tipoEnsino != TiposEnsino.Profissional && tipoEnsino != TiposEnsino.Regular) return null;

					// The exact text "<Por preencher>" becomes empty. Otherwise only the angle
					// brackets are removed, e.g. "<Lisboa>" becomes "Lisboa". Null stays null.
					naturalidade = naturalidade != null ? (naturalidade == "<Por preencher>" ? "" : naturalidade).Replace("<", "").Replace(">", "") : naturalidade;

					var report = new Relatorios.Alunos.EB220.Relatorio();
					var relatorioObject = new Relatorios.Alunos.EB220.Relatorio.Formula
						{
							Ano = ano,
							AnoLetivo = anoLetivo,
							DataNascimento = dataNascimento,
							IDRelatorio = idRelatorio,
							Naturalidade = naturalidade,
							NomeAluno = nomeAluno,
							NomeDocIdent = nomeDocIdent,
							NumeroDocIdent = numeroDocIdent,
							NomeMae = nomeMae,
							NomePai = nomePai,
							IsProfissional = isProfissional,
							IsCEF = isCEF,
							IsPre = isPre,
						};
					// The single formula object is the report's only data source; ToPDF then
					// renders it.
					report.AddSource(relatorioObject);

					return report.ToPDF();
				}
		}
	}
