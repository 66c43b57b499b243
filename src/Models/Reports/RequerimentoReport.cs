/*
 * Produces request (requerimento) PDFs through one shared EB020 print instance. Get chooses the
 * professional or regular generator from the teaching type. It always uses the active year from
 * the electronic-enrolment configuration and the print name "CS20". GetWithValues rebuilds a
 * report from a stored consultation request, using its deserialized JSON formula, its date and its
 * EmailEE value. GetRequerimentos returns the available request types from a static call.
 */
using InovarServices.EnsinoSecundario;
using InovarServices.EnsinoSecundario.Impressao;
using System;
using System.Collections.Generic;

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
using InovarServices.Consulta;
using ConsultaAlunos.Models.Conf;
using InovarServices.Consulta.Impressao;
using InovarServices.DataRetrieveAndConvertFunctions;
using InovarMais.Core.Shared;
using IProviderProfissional = InovarProfissionalDAL.ImagensProvider.IFicheiroImagemProvider;
using IProvider = InovarDal.ImagensProvider.IFicheiroImagemProvider;
using InovarMais.Reporting;
using Relatorios.Profissional;
using InovarServices.EnsinoSecundario.Impressao;
using Telerik.Reporting.Processing;

namespace ConsultaAlunos.Models.Reports
	{
	internal class RequerimentoReport
		{
      /// <summary>
      /// A single EB020 instance per RequerimentoReport, shared by Get and GetWithValues.
      /// </summary>
      private InovarServices.EnsinoSecundario.Impressao.EB020 sImpressaoEB020 = new InovarServices.EnsinoSecundario.Impressao.EB020();
			public List<InovarServices.EnsinoSecundario.Impressao.EB020.Requerimento> GetRequerimentos()
				{
				// Static call; it does not touch the instance field.
				return InovarServices.EnsinoSecundario.Impressao.EB020.GetTiposRequerimento();
				
				}
			

			public byte[] Get(	bool incluirMotivo, int fkMatricula, int fkAluno, int idTurma, string nomeImpressao, string tipoOrgaoGestao
				, string localidadeEscola, string dataString, string user, DateTime data, string textoMotivo, InovarDal.Tipo tipoRequerimento, TiposEnsino tipoEnsino)
				{
					// The school year comes from the active configuration rather than from a
					// parameter.
					int anoLectivoActivo = new ConfMatriculasElectronicasService().GetAnoLectivoActivo();
					byte[] bPdfData = null;
                    // Only the enum value 2 selects the professional generator; every other value,
                    // including undefined ones, goes to the regular generator.
                    if ((int) tipoEnsino == 2)
                    {
						bPdfData = sImpressaoEB020.GetReportEnsinoProfissional(fkAluno, fkMatricula, tipoRequerimento, idTurma, incluirMotivo, anoLectivoActivo, tipoOrgaoGestao, nomeImpressao, "CS20", localidadeEscola, dataString, user, data, textoMotivo, DownloadContentType.PDF, true, true);
					}
                    else
                    {
						bPdfData = sImpressaoEB020.GetReportEnsinoRegular(fkAluno, fkMatricula, tipoRequerimento, idTurma, incluirMotivo, anoLectivoActivo, tipoOrgaoGestao, nomeImpressao, "CS20", localidadeEscola, dataString, user, data, textoMotivo, DownloadContentType.PDF, true, true);
					}

				return bPdfData;
				}
			/// <summary>
			/// Get the report for requerimentos
			/// </summary>
			/// <param name="idRequerimento"></param>
			/// <returns></returns>
			public byte[] GetWithValues(int idRequerimento)
				{
					// The request record supplies the date and EmailEE shown on the printout.
					var requerimento = PedidosConsultaService.GetPedidoConsulta(idRequerimento);
					var jsonData = PedidosConsultaService.GetDeserializeJsonData<Relatorios.Alunos.EB020.Formula>(idRequerimento);
					// Item1 holds the deserialized formula; the request date is printed as
					// two-digit day and month, four-digit year, then 24-hour time.
					return sImpressaoEB020.GetReportWithValues(jsonData.Item1
						, DownloadContentType.PDF, true
						, new Relatorios.Alunos.EB020.PedidoConsulta(requerimento.Data.ToString("dd-MM-yyyy HH:mm"), requerimento.EmailEE));
				}
		}
	}
