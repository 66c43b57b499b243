/*
 * Plain data holder with two settable string properties and no behaviour.
 * RequestDisciplinesReport.GetDisciplinas produces a list of these by passing the discipline table
 * that the S08 print service returns for one enrolment to ToTypedList<Dados>. Each instance
 * therefore stands for one row of that table.
 */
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

namespace ConsultaAlunos.Models.Reports
	{
	/// <summary>
	/// In the shown code, instances are only produced by the table conversion in
	/// RequestDisciplinesReport and are never built by hand.
	/// </summary>
	public class Dados
		{
			public string Disciplinas { get; set; }
			public string Turma { get; set; }
		}
	}
