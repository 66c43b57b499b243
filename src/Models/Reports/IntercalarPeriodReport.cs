/*
 * Builds the interim-period PDF for a professional-education student. Get loads the class and the
 * settings of school 1, then takes the interim end date and label from the class's semestre
 * configuration or from its three classic interim dates. It encodes the moment as "SEME#id" or
 * "PERI#n" and passes everything to P051.ImprimeP051I. GetDatasInicioFim separately works out a
 * date range from the class's published semestres or classic periods.
 */
using AnoLectivo = InovarProfissionalDAL.DAL.AnoLectivo;
using System;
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
using InovarServices.EnsinoSecundario;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using InovarServices.GLOBAL_.Profissional;
using InovarServices.Profissional;
using ConsultaAlunos.Models.Conf;
using InovarServices.Consulta.Impressao;
using InovarServices.DataRetrieveAndConvertFunctions;
using InovarMais.Core.Shared;
using InovarServices.Semestres;
using System.Linq;
using InovarDal.DataStructRegular;
using IProviderProfissional = InovarProfissionalDAL.ImagensProvider.IFicheiroImagemProvider;
using IProvider = InovarDal.ImagensProvider.IFicheiroImagemProvider;
using InovarMais.Reporting;
using InovarServices.RoteiroService;
using Turma = ConsultaAlunos.Models.Conf.Turma;
using TurmaService = InovarProfissionalDAL.DAL.TurmaService;

namespace ConsultaAlunos.Models.Reports
	{
	internal class IntercalarPeriodReport
		{
			/// <summary>
			/// In classic mode periodo is the interim number; with semestres it must match the Id
			/// of a configured semestre key. The result is the PDF byte array produced by P051.
			/// </summary>
			public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
				{
					var sParamsTurmaPro = new TurmaService();
					const int fkEscola = 1;
					Configuracao paramsEscola = new Configuracao(Configuracao.Columns.Fk_Escola, fkEscola);
					Turma turma = new Turma(turmaId, TiposEnsino.Profissional);

					string dataPeriodoBD = "";
					// Default label, e.g. periodo 2 gives "2.º Intercalar"; the semestre branch
					// replaces it with the semestre's short interim name.
					string designacaoPeriodoNatural = periodo + ".º Intercalar";

					// inicio stays at the class's first-period start in both branches; only fim is
					// changed below.
					DateTime inicio = turma.Conf.Inicio1P;
					DateTime fim = turma.Conf.Fim1P;
					if (turma.Conf.UsaSemestres)
						{
							// Picks the configured semestre whose key Id equals periodo; its end
							// date, short interim name and Id feed the report.
							var p = turma.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo).Key;
							fim = p.Fim;
							designacaoPeriodoNatural = p.DesignacaoExtensaIntercalarCurta;
							dataPeriodoBD = string.Format("SEME#{0}", p.Id);
						}
					else
						{
							// Any value other than 1 or 2 falls through to the third interim date.
							if (periodo == 1) fim = turma.Conf.Intercalar1P;
							else if (periodo == 2) fim = turma.Conf.Intercalar2P;
							else fim = turma.Conf.Intercalar3P;

							// e.g. periodo 2 gives "PERI#2".
							dataPeriodoBD = string.Format("PERI#{0}", periodo);
						}

					string areaDisciplinar = sParamsTurmaPro.DaNomeDaTurma(turmaId, paramsEscola.AnoCurricular123);
					// e.g. anoLectivo 2023 gives "2023/2024".
					string anoLetivoTextoAtual = string.Join("/", new[] { anoLectivo, anoLectivo + 1 });

					string sNProcImp = "";
					// True only for school years before 2021; the flag is simply passed on to the
					// printer.
					bool alterarN8305 = anoLectivo < 2021;
					const string printName = "CS22";

					string orientador;
					// The closing signature label depends only on whether the school's NIF equals
					// this fixed value.
					if (new InovarServices.GLOBAL_.EscolaService().Get_DadosEscola(fkEscola).Nif == "999999990")
						{
							orientador = "O(A) Orientador(a) Educativo(a),";
						}
					else
						{
							orientador = "O(A) Diretor(a) de Turma,";
						}
					bool imprimirQuadroEND = false;

					return new P051().ImprimeP051I(turmaId, matriculaId, paramsEscola.Fk_Escola, alunoId, inicio,
																								fim, paramsEscola.OrdemNaturalModulos, paramsEscola.AnoCurricular123,
																								sNProcImp, dataPeriodoBD, areaDisciplinar, anoLetivoTextoAtual,
																								designacaoPeriodoNatural, orientador, printName, DownloadContentType.PDF,
																								anoLectivo, alterarN8305, imprimirQuadroEND);
				}

			/// <summary>
			/// Returns (start, end), where year 1900 marks a start not yet set. When
			/// apenasDoAnoLectivo is false, start stays at 1900-01-01 and end begins at the year's
			/// P1DataInicio. When it is true, end also begins at 1900-01-01.
			/// </summary>
			private Tuple<DateTime, DateTime> GetDatasInicioFim(int anoLectivo, bool apenasDoAnoLectivo, int turmaId) {
                AnoLectivo a = new AnoLectivo(AnoLectivo.Columns.Ano, anoLectivo);
                var startRes = new DateTime(1900, 1, 1);
                DateTime endRes = apenasDoAnoLectivo ? new DateTime(1900, 1, 1) : a.P1DataInicio;

                var turma = new Turma(turmaId, TiposEnsino.Profissional);

                if (turma.Conf.UsaSemestres)
                {
                    // Keeps only non-interim semestres that have a real start date and a non-null
                    // value, ordered by start date.
                    var periodos = turma.Conf.ConfigSemestres.Where(x => x.Key.Inicio.Year > 1900 && !x.Key.Intercalar && x.Value != null).OrderBy(x => x.Key.Inicio).ToList(); // primeiro os períodos normais

                    foreach (var kv in periodos.OrderBy(x => x.Key.Inicio))
                    {
                        // Each published semestre moves end forward. With apenasDoAnoLectivo,
                        // start is taken only from the first published one.
                        if (kv.Value.Publicar)
                        {
                            if (apenasDoAnoLectivo && startRes.Year == 1900) startRes = kv.Key.Inicio;
                            endRes = kv.Key.Fim;

                            // A semestre whose PeriodoClassico is 3 stretches end to 31 August of
                            // the next year, e.g. Ano 2023 gives 2024-08-31. For any other
                            // semestre, end becomes the day before the next semestre begins.
                            if (kv.Key.PeriodoClassico == 3) endRes = new DateTime(a.Ano + 1, 8, 31);
                            else // procurar o proximo periodo
                            {
                                var nextPeriodo = periodos.FirstOrDefault(x => x.Key.Inicio > kv.Key.Inicio);
                                // With no later semestre, FirstOrDefault yields a default pair
                                // whose Key is null, so end stays at this semestre's Fim.
                                if (nextPeriodo.Key != null) endRes = nextPeriodo.Key.Inicio.AddDays(-1);
                            }
                        }
                    }

                    return new Tuple<DateTime, DateTime>(startRes, endRes);
                }

                // The classic checks run in order 1, 2, 3. The last period whose scores can be
                // shown sets end, and the first such period sets start.
                if (turma.CanShowScores(1)) // depois de periodo
                {
                    if (apenasDoAnoLectivo && startRes.Year == 1900) startRes = turma.Conf.Inicio1P;
                    endRes = a.P2DataInicio.AddDays(-1);
                }

                if (turma.CanShowScores(2)) // depois de periodo
                {
                    if (apenasDoAnoLectivo && startRes.Year == 1900) startRes = turma.Conf.Inicio2P;
                    endRes = a.P3DataInicio.AddDays(-1);
                }

                if (turma.CanShowScores(3)) // depois de periodo
                {
                    if (apenasDoAnoLectivo && startRes.Year == 1900) startRes = turma.Conf.Inicio3P;
                    endRes = new DateTime(a.Ano + 1, 8, 31);
                }

                return new Tuple<DateTime, DateTime>(startRes, endRes);
			}
		}
	}
