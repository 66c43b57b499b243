using System;
using System.Collections.Generic;
using System.Data;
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
using InovarServices.EnsinoSecundario;
using InovarServices.EnsinoSecundario.Impressao;
using Telerik.Reporting.Processing;

namespace ConsultaAlunos.Models.Reports
	{
  /// <summary>
  /// Report para os pedidos de disciplinas.
  /// Responsável pela consulta das disciplinas por aluno
  /// E pela impressão do requerimento com os dados introduzidos.
  /// </summary>
  internal class RequestDisciplinesReport
  {
    /// <summary>
    /// Builds subject enrolment request PDFs and lists the subjects available for an enrolment.
    /// </summary>
    InovarServices.EnsinoSecundario.Impressao.S08 sImpressaoS08 = new InovarServices.EnsinoSecundario.Impressao.S08();
    /// <summary>
    /// Retorna a lista de disciplinas
    /// </summary>
    /// <param name="matriculaID"></param>
    /// <returns></returns>
    public List<Dados> GetDisciplinas(int matriculaID)
    {
      var dt = sImpressaoS08.GetDisciplinas(matriculaID);
      // Each table row maps to a Dados item by column name.
      return dt.ToTypedList<Dados>();
    }
    /// <summary>
    /// Retorna o relatório para imprimir as disciplinas seleccionadas
    /// </summary>
    /// <param name="dt"></param>
    /// <param name="incluirMotivo"></param>
    /// <param name="fkMatricula"></param>
    /// <param name="fkAluno"></param>
    /// <param name="nomeImpressao"></param>
    /// <param name="tipoOrgaoGestao"></param>
    /// <param name="localidadeEscola"></param>
    /// <param name="dataString"></param>
    /// <param name="user"></param>
    /// <param name="data"></param>
    /// <param name="textoMotivo"></param>
    /// <returns></returns>
	public byte[] Get(DataTable dt
			, bool incluirMotivo, int fkMatricula, int fkAluno, string nomeImpressao, string tipoOrgaoGestao
			, string localidadeEscola, string dataString, string user, DateTime data, string textoMotivo)
		{
			// The request is always dated in the active electronic enrolment school year.
			int anoLectivoActivo = new ConfMatriculasElectronicasService().GetAnoLectivoActivo();

			// dt holds the subjects selected for the request and is printed as given.
			return sImpressaoS08.GetReport(dt, incluirMotivo, fkMatricula, "CS21", fkAluno, anoLectivoActivo, nomeImpressao, tipoOrgaoGestao, localidadeEscola, dataString, user, data, textoMotivo, true, true);

		}
	/// <summary>
	/// Get the report for requerimentos
	/// </summary>
	/// <param name="idRequerimento"></param>
	/// <returns></returns>
	public byte[] GetWithValues(int idRequerimento)
		{
			var requerimento = PedidosConsultaService.GetPedidoConsulta(idRequerimento);
			// Submitted requests are rebuilt from their saved JSON values, so the printed copy
			// matches what was submitted.
			var jsonData = PedidosConsultaService.GetDeserializeJsonData<Relatorios.Alunos.SEC008_RequerimentoV2.Formula>(idRequerimento);
			// The submission stamp is formatted as day-month-year hours:minutes.
			return sImpressaoS08.GetReportWithValues(jsonData.Item1, true, new Relatorios.Alunos.EB020.PedidoConsulta(requerimento.Data.ToString("dd-MM-yyyy HH:mm"), requerimento.EmailEE));
		}
  }
}
