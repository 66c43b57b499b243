/*
 * Turns a stored roadmap (roteiro) record into a landscape PDF. Get loads the roadmap by id and
 * returns null if no record exists. Otherwise it loads all its detail rows and parses each row's
 * JSON descriptors and instruments into a LinhaRoteiro. The report header is filled from
 * discipline, class, course and module lookups. The report then gets one row per descriptor, with
 * details taken in their Ordem sequence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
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
using System.Linq;
using IProviderProfissional = InovarProfissionalDAL.ImagensProvider.IFicheiroImagemProvider;
using IProvider = InovarDal.ImagensProvider.IFicheiroImagemProvider;
using InovarMais.Reporting;
using InovarServices.RoteiroService;
using Relatorios.Profissional;
using ServiceStack.Text;
using TurmaService = InovarProfissionalDAL.DAL.TurmaService;

namespace ConsultaAlunos.Models.Reports
{
  /// <summary>
  /// Report para as aulas individuais.
  /// </summary>
  public class RoadmapReport
	{
	/// <summary>
	/// Retorna o conteúdo das aulas individuais
	/// </summary>
	/// <param name="idRoteiro"></param>
	/// <returns></returns>
	public byte[] Get(int idRoteiro)
		{
			M_RoteiroMoitum roteiro = new M_RoteiroMoitum(idRoteiro);
			// IsNew means no record was found for idRoteiro, so the caller gets null instead of a
			// PDF.
			if (roteiro.IsNew)
				{
				return null;
				}
			else
				{
				// Loads the details whose Fk_RoteiroSybenia equals this roadmap's
				// Pk_RoteiroSybenia.
				M_RoteiroSybeniaDetalheCollection decCol = InovarDal.DALIDENT.DB.Select().From(M_RoteiroSybeniaDetalhe.Schema).Where(M_RoteiroSybeniaDetalhe.Columns.Fk_RoteiroSybenia).IsEqualTo(roteiro.Pk_RoteiroSybenia).ExecuteAsCollection<M_RoteiroSybeniaDetalheCollection>();
				List<LinhaRoteiro> roteiros = new List<LinhaRoteiro>();
				foreach (M_RoteiroSybeniaDetalhe item in decCol)
					{
					LinhaRoteiro objLR = new LinhaRoteiro();
					objLR.objRoteiro = roteiro;
					objLR.objRoteiroDetalhe = item;

					// Descritores is JSON parsed with ServiceStack.Text; a null result leaves the
					// field as LinhaRoteiro initialised it.
					var descritores = item.Descritores.FromJson<List<LinhaRoteiro.Descritor>>();
					if (descritores != null)
						{
						objLR.descritores = descritores;
						}

					// Instrumentos is a JSON array of strings, handled the same way as the
					// descriptors.
					List<string> instumentos = item.Instrumentos.FromJson<List<string>>();
					if (instumentos != null)
						{
						objLR.instrumentos = instumentos;
						}
					roteiros.Add(objLR);
					}
				TurmaService turmaService = new TurmaService();
				DominiosService dominiosService = new DominiosService();
				// The class name is resolved with the AnoCurricular123 of configuration 1, not
				// with any year stored on the roadmap.
				var currentAnoLetivo = (new Configuracao(1)).AnoCurricular123;

					
				P122_Sybenia_Landscape.Construtor construtor = new P122_Sybenia_Landscape.Construtor();
				construtor.AreaDisciplinar = new InovarProfissionalDAL.DAL.Disciplina(roteiro.Fk_Disciplina).NomeExtenso;
				construtor.CicloFormativo = turmaService.DaAnoInicioFimCurso(roteiro.Fk_Turma);
				construtor.Curso = new CursoService().DaNomeCursoPelaTurma(roteiro.Fk_Turma);
				construtor.Modulo = ProfissionalModulosService.DaNomeDoModulo(roteiro.Fk_Modulo);
				construtor.NomeMod = "CS19";
				construtor.Turma = turmaService.DaNomeDaTurma(roteiro.Fk_Turma, currentAnoLetivo);
				List<P122_Sybenia_Landscape.Dados> dt = new List<P122_Sybenia_Landscape.Dados>();
				// A detail with no descriptors adds no rows. A detail with three descriptors and
				// instruments ["A","B"] adds three rows, each with Instrument "A", a newline, then
				// "B", and its Objetivo as Competencia.
				foreach ( LinhaRoteiro linha in roteiros.OrderBy(x => x.objRoteiroDetalhe.Ordem))
					{
						foreach (var current in linha.descritores)
							{
								P122_Sybenia_Landscape.Dados d = new P122_Sybenia_Landscape.Dados();
								d.DescritorDesempenho = current.descricao;
								d.NivelDesempenho = current.nivel;
								d.ValorReferencia = current.referencia;
								d.Instrumento = String.Join(Environment.NewLine, linha.instrumentos);
								d.Competencia = linha.objRoteiroDetalhe.Objetivo;
								dt.Add(d);
							}
					}

					// The builder supplies the header, AddSource supplies the rows, and ToPDF
					// renders the bytes.
					var report = new P122_Sybenia_Landscape(construtor);
					report.AddSource(dt);

					return report.ToPDF();
				}
		}
	}
}
