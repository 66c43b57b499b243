/*
 * Serves per-student chart data for the professional teaching subsystem through three Nancy GET
 * routes. One route is a flag telling the client whether evaluation objectives are in use. The two
 * chart builders first check the subsystem and the configuration flag, and return an empty
 * MyGrafico when either is off. Each builder loads the student's enrolment to find the class,
 * reads the school year's six period boundary dates, and averages grades per category and per
 * period for the student and for comparison groups. Every series list is filled in the same order
 * as competencias, so index i in any series belongs to label i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy;
using ConsultaAlunos.CustomAuthenticationModule;
using InovarMais.Core.Extensions;
using InovarDal.DALIDENT;
using InovarDal.IdentOrmModel.Escalas;
using InovarServices.Profissional;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core;
using InovarServices.Semestres.Criterios;
using InovarMais.Core.Shared;
using InovarDal.IdentOrmModel.CriteriosSemestre;
using ConsultaAlunos.Models.Instrumentos;
using InovarProfissionalDAL;
using InovarProfissionalDAL.DAL;
using InovarServices;

namespace ConsultaAlunos.Controllers.Admin
{
    /// <summary>
    /// Registers its routes in the constructor. The private builders keep no state between
    /// requests: each call creates its own services and its own MyGrafico.
    /// </summary>
    public class EstatisticaSybeniaController : SecureNancyModule
    {
        public EstatisticaSybeniaController() : base()
        {
            // The :int constraint makes this route match only integer segments, so the cast of
            // p.idMatricula receives a numeric value. The response always has status 200,
            // including when the feature is off and the body is an empty chart.
            Get["api/graficoSybenia/{idMatricula:int}"] = p =>
            {
                int idMatricula = (int)p.idMatricula;
                return Response.AsJson<MyGrafico>(GetGrafico(idMatricula), HttpStatusCode.OK);
            };

            // Same response shape as the route above, but with module grades averaged per subject.
            // The Ano series come back as empty lists because GetGraficoDisciplina never fills
            // them.
            Get["api/graficoSybeniaDisciplina/{idMatricula:int}"] = p =>
            {
                int idMatricula = (int)p.idMatricula;
                return Response.AsJson<MyGrafico>(GetGraficoDisciplina(idMatricula), HttpStatusCode.OK);
            };

            // Lets the client decide whether to show the charts. It returns false when the
            // professional subsystem is absent, and otherwise the configuration flag itself. These
            // are the same two checks the chart builders make before producing data.
            Get["api/usaCompetencias"] = p =>
            {
                if (!InovarServices.SubSistema.TemProfissional(false))
                {
                    return Response.AsJson<bool>(false, HttpStatusCode.OK);
                }
                else
                {
                    var cfg = new Configuracao(1);
                    return Response.AsJson(cfg.UsaObjetivosDeAvaliacao, HttpStatusCode.OK);
                }
            };
        }

        /// <summary>
        /// Builds per-competency averages of Sybenia test grades for three series, each split by
        /// the three periods: the student (Eu), the class (Turma) and the year (Ano). A test counts
        /// only if its domain is in the transversal domain list and its description equals one of
        /// the competency names. A competency with no grades in a period gets 0, so every series
        /// ends with exactly one entry per competency.
        /// </summary>
        private MyGrafico GetGrafico(int idMatricula)
        {
            // The early exits return a fresh MyGrafico whose nine series lists are empty and whose
            // competencias and legenda are null, because the constructor initialises only the
            // lists.
            if (!InovarServices.SubSistema.TemProfissional(false))
            {
                return new MyGrafico();
            }

            var cfg = new Configuracao(1);

            if (!cfg.UsaObjetivosDeAvaliacao)
            {
                return new MyGrafico();
            }

            var svcAlunos = new InovarServices.Consulta.MatriculaService();
            var loaderTestes = new InovarServices.Consulta.TestesLoader();
            var testesGlobais = new Escalas();
            var notasProvas = new Models.Instrumentos.Avaliacao();
            var grafico = new MyGrafico();

            grafico.serieNameEu = "Eu";
            grafico.serieNameTurma = "A turma";
            grafico.serieNameAno = "O ano";
            grafico.serieNameGlobal = "";
            // GetStudentDetails must return a StudentDetail here. With any other result the as
            // cast gives null, and the TurmaId reads below throw.
            var matricula = svcAlunos.GetStudentDetails(idMatricula, InovarServices.Enumeracoes.TiposEnsino.Profissional) as InovarServices.Consulta.MatriculaService.StudentDetail;
            // Three test sources feed the three series: the student's own tests, the class tests
            // and the year tests. The class and year lists are both looked up from the class id.
            var testes = loaderTestes.LoadFromSessionForSybenia(idMatricula);
            var testesGrfTurma = loaderTestes.DaListaTesteSybeniaDaTurma(matricula.TurmaId);
            var testesGrfAno = loaderTestes.DaListaTesteSybeniaDoAno(matricula.TurmaId);
            // The class record supplies the course offer number, used for domains and criteria,
            // and the school year, used for the period dates.
            var turma = new InovarProfissionalDAL.DAL.Turma(matricula.TurmaId);

            //trazer apenas Dominios da Componente de Formação do aluno e depois Objetivos de Avaliação
            var dominiosComponente = new DominiosService().GetDominios(turma.NumeroOfertaCurso);
            // Keeps only domains whose Transversal flag is true. Their ids, collected in
            // lIdDominios, filter both the criteria domains and every test list below.
            dominiosComponente.RemoveAll(x => x.Transversal == false);
            var lIdDominios = dominiosComponente.Select(x => x.Pk_DominiosParaCriteriosProfissional).Distinct().ToList();

            // Criteria for the course offer supply the evaluation domains, and their instruments
            // supply the competency names.
            var criterios = InovarServices.Semestres.Criterios.Service.Get(turma.NumeroOfertaCurso, 0, 1, AppItem.Profissional);
            var dominioAvaliacao = criterios.SelectMany(x => x.Dominios).ToList();
            // Discards criteria domains that are not in the id list, so the instruments read next
            // come only from the kept domains.
            dominioAvaliacao.RemoveAll(x => !lIdDominios.Contains(x.IDDominio));

            // Competency names are the distinct instrument names of the kept domains, sorted. The
            // loops below match them against each test's Descricao, so a test whose description
            // differs from every name is ignored.
            var nomeCompetencias = dominioAvaliacao.SelectMany(x => x.Instrumentos).Select(x => x.Instrumento).Distinct().OrderBy(x => x).ToList();

            //Dominios

            List<string> lDominios = new List<string>();
            string legenda = "";
            int count = 1;
            // Labels are numbered from 1 in the sorted order. With names A and B, competencias
            // becomes C1, C2 and legenda becomes "C1 - A<br />C2 - B<br />", an HTML fragment that
            // pairs each label with its name.
            foreach (var c in nomeCompetencias)
            {
                lDominios.Add("C" + count);
                legenda = legenda + "C" + count + " - " + c + "<br />";
                count++;
            }
            grafico.legenda = legenda;
            grafico.competencias = lDominios;

            // The six dates are read as the start and end of the first, second and third periods,
            // in that order. A result with fewer than six entries makes these index reads throw.
            var datasPeriodos = new AnoLectivoService().GetDatasPeriodos(turma.AnoLectivo);
            DateTime i1p = datasPeriodos[0];
            DateTime f1p = datasPeriodos[1];
            DateTime i2p = datasPeriodos[2];
            DateTime f2p = datasPeriodos[3];
            DateTime i3p = datasPeriodos[4];
            DateTime f3p = datasPeriodos[5];

            // A test is assigned to a period when its Data falls between that period's bounds. A
            // test dated outside all three periods counts in none of the series.
            List<InstrumentoDeAvaliacaoSybenia> testesFiltrados = testes.FindAll(x => lIdDominios.Contains(x.IdDominio));
            List<InstrumentoDeAvaliacaoSybenia> testesDoEu1P = testesFiltrados.FindAll(x => x.Data.IsBetween(i1p, f1p));
            List<InstrumentoDeAvaliacaoSybenia> testesDoEu2P = testesFiltrados.FindAll(x => x.Data.IsBetween(i2p, f2p));
            List<InstrumentoDeAvaliacaoSybenia> testesDoEu3P = testesFiltrados.FindAll(x => x.Data.IsBetween(i3p, f3p));


            // One pass per competency, in the same order as competencias. Each series gains one
            // value per pass and so stays aligned with the labels.
            foreach (var c in nomeCompetencias)
            {
                var d1P = testesDoEu1P.Where(x => x.Descricao == c).AsQueryable();
                var d2P = testesDoEu2P.Where(x => x.Descricao == c).AsQueryable();
                var d3P = testesDoEu3P.Where(x => x.Descricao == c).AsQueryable();

                List<double> lNotas1P = new List<double>();
                List<double> lNotas2P = new List<double>();
                List<double> lNotas3P = new List<double>();

                // Null or empty Nota strings are skipped rather than counted as zero, so they do
                // not pull the average down.
                d1P.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double retorno = 0;
                        double.TryParse(x.Nota, out retorno);
                        lNotas1P.Add(retorno);
                    }
                });

                d2P.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double retorno = 0;
                        double.TryParse(x.Nota, out retorno);
                        lNotas2P.Add(retorno);
                    }
                });

                d3P.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double retorno = 0;
                        double.TryParse(x.Nota, out retorno);
                        lNotas3P.Add(retorno);
                    }
                });

                // Averages are rounded to two decimals with midpoints away from zero; for grades
                // 14, 15 and 15 the mean 14.666... becomes 14.67. A period with no grades yields
                // 0, so an absent period and a zero average look the same in the output.
                if (lNotas1P.Any())
                {
                    grafico.serieValuesEu1P.Add(Math.Round(lNotas1P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesEu1P.Add(0);
                }


                if (lNotas2P.Any())
                {
                    grafico.serieValuesEu2P.Add(Math.Round(lNotas2P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesEu2P.Add(0);
                }


                if (lNotas3P.Any())
                {
                    grafico.serieValuesEu3P.Add(Math.Round(lNotas3P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesEu3P.Add(0);
                }
            }

            // The class series uses the same domain, period and description filtering and the same
            // averaging as the student series. It is applied to the class test list, and its
            // results go to the Turma lists.
            List<InstrumentoDeAvaliacaoSybenia> testesDaTurmaFiltrados = testesGrfTurma.FindAll(x => lIdDominios.Contains(x.IdDominio));
            List<InstrumentoDeAvaliacaoSybenia> testesDaTurma1P = testesDaTurmaFiltrados.FindAll(x => x.Data.IsBetween(i1p, f1p));
            List<InstrumentoDeAvaliacaoSybenia> testesDaTurma2P = testesDaTurmaFiltrados.FindAll(x => x.Data.IsBetween(i2p, f2p));
            List<InstrumentoDeAvaliacaoSybenia> testesDaTurma3P = testesDaTurmaFiltrados.FindAll(x => x.Data.IsBetween(i3p, f3p));


            foreach (var c in nomeCompetencias)
            {
                var d1P = testesDaTurma1P.Where(x => x.Descricao == c).AsQueryable();
                var d2P = testesDaTurma2P.Where(x => x.Descricao == c).AsQueryable();
                var d3P = testesDaTurma3P.Where(x => x.Descricao == c).AsQueryable();

                List<double> lNotas1P = new List<double>();
                List<double> lNotas2P = new List<double>();
                List<double> lNotas3P = new List<double>();

                d1P.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double retorno = 0;
                        double.TryParse(x.Nota, out retorno);
                        lNotas1P.Add(retorno);
                    }
                });

                d2P.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double retorno = 0;
                        double.TryParse(x.Nota, out retorno);
                        lNotas2P.Add(retorno);
                    }
                });

                d3P.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double retorno = 0;
                        double.TryParse(x.Nota, out retorno);
                        lNotas3P.Add(retorno);
                    }
                });

                var soma = new List<double>(lNotas1P);
                soma.AddRange(lNotas2P);
                soma.AddRange(lNotas3P);

                if (lNotas1P.Any())
                {
                    grafico.serieValuesTurma1P.Add(Math.Round(lNotas1P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesTurma1P.Add(0);
                }

                if (lNotas2P.Any())
                {
                    grafico.serieValuesTurma2P.Add(Math.Round(lNotas2P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesTurma2P.Add(0);
                }


                if (lNotas3P.Any())
                {
                    grafico.serieValuesTurma3P.Add(Math.Round(lNotas3P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesTurma3P.Add(0);
                }
            }

            // The year series repeats the same steps on the year test list and fills the Ano
            // lists. After this loop all nine series hold one value per competency.
            List<InstrumentoDeAvaliacaoSybenia> testesDoAnoFiltrados = testesGrfAno.FindAll(x => lIdDominios.Contains(x.IdDominio));
            List<InstrumentoDeAvaliacaoSybenia> testesDoAno1P = testesDoAnoFiltrados.FindAll(x => x.Data.IsBetween(i1p, f1p));
            List<InstrumentoDeAvaliacaoSybenia> testesDoAno2P = testesDoAnoFiltrados.FindAll(x => x.Data.IsBetween(i2p, f2p));
            List<InstrumentoDeAvaliacaoSybenia> testesDoAno3P = testesDoAnoFiltrados.FindAll(x => x.Data.IsBetween(i3p, f3p));


            foreach (var c in nomeCompetencias)
            {
                var d1P = testesDoAno1P.Where(x => x.Descricao == c).AsQueryable();
                var d2P = testesDoAno2P.Where(x => x.Descricao == c).AsQueryable();
                var d3P = testesDoAno3P.Where(x => x.Descricao == c).AsQueryable();

                List<double> lNotas1P = new List<double>();
                List<double> lNotas2P = new List<double>();
                List<double> lNotas3P = new List<double>();

                d1P.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double retorno = 0;
                        double.TryParse(x.Nota, out retorno);
                        lNotas1P.Add(retorno);
                    }
                });

                d2P.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double retorno = 0;
                        double.TryParse(x.Nota, out retorno);
                        lNotas2P.Add(retorno);
                    }
                });

                d3P.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double retorno = 0;
                        double.TryParse(x.Nota, out retorno);
                        lNotas3P.Add(retorno);
                    }
                });

                if (lNotas1P.Any())
                {
                    grafico.serieValuesAno1P.Add(Math.Round(lNotas1P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesAno1P.Add(0);
                }


                if (lNotas2P.Any())
                {
                    grafico.serieValuesAno2P.Add(Math.Round(lNotas2P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesAno2P.Add(0);
                }


                if (lNotas3P.Any())
                {
                    grafico.serieValuesAno3P.Add(Math.Round(lNotas3P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesAno3P.Add(0);
                }
            }

            return grafico;
        }

        /// <summary>
        /// Builds per-subject averages of module grades for the student and for the whole class,
        /// split by the three periods. All grades come from one query over the class, and the same
        /// rows feed both series. The Ano lists and serieNameAno are never set here, so clients get
        /// empty lists and null for them.
        /// </summary>
        private MyGrafico GetGraficoDisciplina(int idMatricula)
        {
            if (!InovarServices.SubSistema.TemProfissional(false))
            {
                return new MyGrafico();
            }

            var cfg = new Configuracao(1);

            if (!cfg.UsaObjetivosDeAvaliacao)
            {
                return new MyGrafico();
            }

            var svcAlunos = new InovarServices.Consulta.MatriculaService();
            var loaderTestes = new InovarServices.Consulta.TestesLoader();
            var testesGlobais = new Escalas();
            var notasProvas = new Models.Instrumentos.Avaliacao();
            var grafico = new MyGrafico();

            grafico.serieNameEu = "Eu";
            grafico.serieNameTurma = "A turma";
            grafico.serieNameGlobal = "";
            var matricula = svcAlunos.GetStudentDetails(idMatricula, InovarServices.Enumeracoes.TiposEnsino.Profissional) as InovarServices.Consulta.MatriculaService.StudentDetail;
            // The class record supplies the school year for the period dates. Its id also scopes
            // the grade query.
            var turma = new Turma(matricula.TurmaId);

            // As in GetGrafico, six dates are needed. Only the first start date and the third end
            // date bound the query, while all six decide which period each returned grade falls
            // into.
            var datasPeriodos = new AnoLectivoService().GetDatasPeriodos(turma.AnoLectivo);
            DateTime i1p = datasPeriodos[0];
            DateTime f1p = datasPeriodos[1];
            DateTime i2p = datasPeriodos[2];
            DateTime f2p = datasPeriodos[3];
            DateTime i3p = datasPeriodos[4];
            DateTime f3p = datasPeriodos[5];

            // Joins the class's curricular offers through shifts and enrolment lines down to
            // module grades, labelling each row with subject name plus training component and the
            // student id. Rows without DataNota are excluded, and rows are ordered by the
            // curriculum matrix order, which sets the subject order below. ToTypedList fills
            // NotaProfissional objects whose property names match the selected column names.
            List<NotaProfissional> notas = SQL.Q(BdItem.Profissional,
                                                            @"
SELECT     M_LinhaMatriculaModulo.Nota, M_LinhaMatriculaModulo.DataNota, C_Disciplina.NomeExtenso + ' - ' + C_ComponenteFormacao.Designacao AS Disciplina, M_Matricula.FK_Aluno
FROM         M_OfertaCurricular INNER JOIN
                      C_MatrizCurricular INNER JOIN
                      C_Disciplina ON C_MatrizCurricular.FK_Disciplina = C_Disciplina.PK_Disciplina INNER JOIN
                      C_ComponenteFormacao ON C_MatrizCurricular.FK_ComponenteFormacao = C_ComponenteFormacao.PK_ComponenteFormacao INNER JOIN
                      C_DistribuicaoCurricular ON C_MatrizCurricular.PK_MatrizCurricular = C_DistribuicaoCurricular.FK_MatrizCurricular ON 
                      M_OfertaCurricular.FK_DistribuicaoCurricular = C_DistribuicaoCurricular.PK_DistribuicaoCurricular INNER JOIN
                      M_OfertaTurno ON M_OfertaCurricular.PK_OfertaCurricular = M_OfertaTurno.FK_OfertaCurricular INNER JOIN
                      M_LinhaMatricula INNER JOIN
                      M_LinhaMatriculaModulo ON M_LinhaMatricula.PK_LinhaMatricula = M_LinhaMatriculaModulo.FK_LinhaMatricula ON 
                      M_OfertaTurno.PK_OfertaTurno = M_LinhaMatricula.FK_OfertaTurno INNER JOIN
                      M_Matricula ON M_LinhaMatricula.FK_Matricula = M_Matricula.PK_Matricula
WHERE     (M_OfertaCurricular.FK_Turma = @pTurma) AND (M_LinhaMatriculaModulo.DataNota BETWEEN @pDataInicio AND @pDataFim) and DataNota is not null Order By C_MatrizCurricular.Ordem",
                                                             SQL.Parameter("pTurma", matricula.TurmaId),
                                                             SQL.Parameter("pDataInicio", i1p.Date),
                                                             SQL.Parameter("pDataFim", f3p.Date)
                                                         ).ToTypedList<NotaProfissional>();

            // disciplinas is a deferred query over notas, so it is enumerated again in each loop
            // below. Because notas does not change in between, every loop sees the same subjects
            // in the same order as the legend.
            var disciplinas = notas.Select(x => x.Disciplina).Distinct();

            List<string> lDisciplinas = new List<string>();
            string legenda = "";
            int count = 1;
            // Subject labels run D1, D2 and so on, and the legend uses the same line format as the
            // competency legend.
            foreach (var c in disciplinas)
            {
                lDisciplinas.Add("D" + count);
                legenda = legenda + "D" + count + " - " + c + "<br />";
                count++;
            }
            grafico.legenda = legenda;
            grafico.competencias = lDisciplinas;

            // Each grade goes into a period by its DataNota. A grade dated between two periods
            // lands in none of them.
            List<NotaProfissional> notasdoEu1P = notas.FindAll(x => x.DataNota.IsBetween(i1p, f1p));
            List<NotaProfissional> notasdoEu2P = notas.FindAll(x => x.DataNota.IsBetween(i2p, f2p));
            List<NotaProfissional> notasdoEu3P = notas.FindAll(x => x.DataNota.IsBetween(i3p, f3p));


            foreach (var c in disciplinas)
            {
                // The student series keeps only this student's rows, by comparing FK_Aluno with
                // the enrolment's AlunoId.
                var d1P = notasdoEu1P.Where(x => x.Disciplina == c && x.FK_Aluno == matricula.AlunoId).AsQueryable();
                var d2P = notasdoEu2P.Where(x => x.Disciplina == c && x.FK_Aluno == matricula.AlunoId).AsQueryable();
                var d3P = notasdoEu3P.Where(x => x.Disciplina == c && x.FK_Aluno == matricula.AlunoId).AsQueryable();

                List<double> lNotas1P = new List<double>();
                List<double> lNotas2P = new List<double>();
                List<double> lNotas3P = new List<double>();

                // Grades equal to 0 are skipped before averaging. For grades 0, 12 and 14 the mean
                // is 13, not 8.67, and a subject whose only grades are 0 gets the fallback value
                // 0.
                d1P.ToList().ForEach(x =>
                {
                    if (x.Nota != 0)
                    {
                        lNotas1P.Add(x.Nota);
                    }
                });

                d2P.ToList().ForEach(x =>
                {
                    if (x.Nota != 0)
                    {
                        lNotas2P.Add(x.Nota);
                    }
                });

                d3P.ToList().ForEach(x =>
                {
                    if (x.Nota != 0)
                    {
                        lNotas3P.Add(x.Nota);
                    }
                });

                // Uses the same two-decimal rounding and the same zero fallback as GetGrafico. One
                // value per subject keeps the series aligned with the D labels.
                if (lNotas1P.Any())
                {
                    grafico.serieValuesEu1P.Add(Math.Round(lNotas1P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesEu1P.Add(0);
                }


                if (lNotas2P.Any())
                {
                    grafico.serieValuesEu2P.Add(Math.Round(lNotas2P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesEu2P.Add(0);
                }


                if (lNotas3P.Any())
                {
                    grafico.serieValuesEu3P.Add(Math.Round(lNotas3P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesEu3P.Add(0);
                }
            }

            // The class series reuses the same rows and period split but with no student filter,
            // so the student's own grades are part of the class average.
            List<NotaProfissional> notasdaTurma1P = notas.FindAll(x => x.DataNota.IsBetween(i1p, f1p));
            List<NotaProfissional> notasdaTurma2P = notas.FindAll(x => x.DataNota.IsBetween(i2p, f2p));
            List<NotaProfissional> notasdaTurma3P = notas.FindAll(x => x.DataNota.IsBetween(i3p, f3p));


            foreach (var c in disciplinas)
            {
                var d1P = notasdaTurma1P.Where(x => x.Disciplina == c).AsQueryable();
                var d2P = notasdaTurma2P.Where(x => x.Disciplina == c).AsQueryable();
                var d3P = notasdaTurma3P.Where(x => x.Disciplina == c).AsQueryable();

                List<double> lNotas1P = new List<double>();
                List<double> lNotas2P = new List<double>();
                List<double> lNotas3P = new List<double>();

                d1P.ToList().ForEach(x =>
                {
                    if (x.Nota != 0)
                    {
                        lNotas1P.Add(x.Nota);
                    }
                });

                d2P.ToList().ForEach(x =>
                {
                    if (x.Nota != 0)
                    {
                        lNotas2P.Add(x.Nota);
                    }
                });

                d3P.ToList().ForEach(x =>
                {
                    if (x.Nota != 0)
                    {
                        lNotas3P.Add(x.Nota);
                    }
                });


                // Zero grades were excluded here as well, and an empty period list gives 0.
                if (lNotas1P.Any())
                {
                    grafico.serieValuesTurma1P.Add(Math.Round(lNotas1P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesTurma1P.Add(0);
                }


                if (lNotas2P.Any())
                {
                    grafico.serieValuesTurma2P.Add(Math.Round(lNotas2P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesTurma2P.Add(0);
                }


                if (lNotas3P.Any())
                {
                    grafico.serieValuesTurma3P.Add(Math.Round(lNotas3P.Average(), 2, MidpointRounding.AwayFromZero));
                }
                else
                {
                    grafico.serieValuesTurma3P.Add(0);
                }
            }

            return grafico;
        }


        #region Classes internas
        /// <summary>
        /// Row shape for the grade query. Nota is read as a double, so the zero checks above
        /// compare numeric values, not text.
        /// </summary>
        public class NotaProfissional
        {
            public double Nota { get; set; }
            public DateTime DataNota { get; set; }
            public string Disciplina { get; set; }
            public int FK_Aluno { get; set; }

            public NotaProfissional()
            {
            }
        }

        /// <summary>
        /// Response body that the routes serialise as JSON. Each serieValues list runs parallel to
        /// competencias: for the period suffix 1P, 2P or 3P, entry i is the average for label i in
        /// that period.
        /// </summary>
        public class MyGrafico
        {
            /// <summary>
            /// Only the nine lists are created, so the builders can Add to them directly.
            /// competencias, legenda and the series names stay null until a builder sets them.
            /// </summary>
            public MyGrafico()
            {
                serieValuesEu1P = new List<double>();
                serieValuesTurma1P = new List<double>();
                serieValuesAno1P = new List<double>();
                serieValuesEu2P = new List<double>();
                serieValuesTurma2P = new List<double>();
                serieValuesAno2P = new List<double>();
                serieValuesEu3P = new List<double>();
                serieValuesTurma3P = new List<double>();
                serieValuesAno3P = new List<double>();
            }

            /// <summary>
            /// Both builders set serieNameGlobal to an empty string, and only GetGrafico sets
            /// serieNameAno.
            /// </summary>
            public string serieNameEu { get; set; }
            public string serieNameTurma { get; set; }
            public string serieNameAno { get; set; }
            public string serieNameGlobal { get; set; }

            public List<double> serieValuesEu1P { get; set; }
            public List<double> serieValuesTurma1P { get; set; }
            public List<double> serieValuesAno1P { get; set; }

            public List<double> serieValuesEu2P { get; set; }
            public List<double> serieValuesTurma2P { get; set; }
            public List<double> serieValuesAno2P { get; set; }

            public List<double> serieValuesEu3P { get; set; }
            public List<double> serieValuesTurma3P { get; set; }
            public List<double> serieValuesAno3P { get; set; }

            /// <summary>
            /// Short labels, C-numbered for competencies or D-numbered for subjects, in the same
            /// order as the series values and the legend lines.
            /// </summary>
            public List<string> competencias { get; set; }

            /// <summary>
            /// HTML text pairing each short label with its full name, one entry per line, each line
            /// ending in a br tag.
            /// </summary>
            public string legenda { get; set; }
        }
        #endregion
    }
}
