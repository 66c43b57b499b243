/*
 * Builds the CS15 student report as a PDF byte array for one student, enrolment, class, school
 * year and period. Get reads the class configuration and hands semester-based classes to
 * GetSemestres; otherwise it gathers the guardian, the teaching team's syntheses and the EB061
 * attendance listing, fills a Construtor header and renders the report. GetSemestres follows the
 * same path but looks up the period in the class's semester organisation and uses the semester
 * EB061 listing. Both add global evaluation lines from GetAvaliacaoGlobal before calling ToPDF.
 */
using System.Collections.Generic;
using InovarMais.Reporting;
using Relatorios.Common;
using System.Linq;
using InovarServices.EnsinoBasico;
using InovarDal.DALIDENT;
using InovarDal.DALENSINOBASICO;
using Telerik.Reporting;
using Telerik.Reporting.Processing;
using InovarDal;
using Relatorios.Alunos.ParametroAvaliacao;
using InovarServices;
using InovarMais.Core.Extensions;
using InovarServices.EnsinoBasico.Impressao;
using InovarServices.CopiaSeguranca;
using i9.relatorios.consulta;
using InovarServices.Consulta;
using InovarServices.Enumeracoes;
using InovarServices.Semestres.Relatorios;
using InovarMais.Core.Extensions.Data;
using InovarDal.DataStructRegular;
using static InovarDal.DataStructRegular.ConfigTurmaAvaliacaoSemestres;
using MatriculaService = InovarServices.EnsinoBasico.MatriculaService;

namespace ConsultaAlunos.Models.Reports
{
    /// <summary>
    /// Holds no state; every call creates its own services and data objects, so calls are
    /// independent of one another.
    /// </summary>
    class CS15
    {
        /// <summary>
        /// Returns the rendered PDF bytes; the periodo number is used both to query data and to
        /// build the "N.º Período" label.
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
        {
            var confTurma = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.Regular);

            // Semester classes take a different data path, so the period-based code below runs
            // only when UsaSemestres is false.
            if (confTurma.Conf.UsaSemestres)
            {
                return GetSemestres(alunoId, matriculaId, anoLectivo, turmaId, periodo);
            }

            var turmaService = new TurmaServiceNovoLayout();
            var professorService = new ProfessorService();
            var service = new DadosExtraTurmaService();
            var eb061 = new InovarServices.EnsinoBasico.Impressao.EB061();
            var anoLectivoService = new AnoLectivoService();
            var service_MatriculaService = new MatriculaService();
            var service_TurmaService = new TurmaService();
            var nivel = turmaService.DaNivelEnsinoTurma(turmaId);
            var informacaoFinal = professorService.DaEquipaPedagogicaSinteses(matriculaId, periodo);
            // Reads the class's summary settings through the IDadosExtraTurmaService interface;
            // the flag decides whether lesson counts come from the lesson summaries.
            var calculaAulasPeloSumario = ((IDadosExtraTurmaService)service).Get<ConfigTurmaSumario>(turmaId).CalculaAulasPelosSumarios;
            var identAluno = new IdentAluno(alunoId);
            var matricula = new Matricula(matriculaId);
            var turma = new InovarDal.DALENSINOBASICO.Turma(turmaId);
            var configuracao = new InovarDal.DALENSINOBASICO.Configuracao(1);
            var nomeAnoEscolar = new NomeAnoEscolar(matricula.Fk_Nivel);
            // The guardian is found through the enrolment's foreign key, not through the student
            // id.
            var encEducacao = service_MatriculaService.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);

            turmaService.VerificaNivel(nomeAnoEscolar.Fk_NivelEnsino);

            // Joins the two postal code parts and the locality, e.g. CP4 "1000", CP3 "001",
            // Localidade "Lisboa" gives "1000-001 Lisboa"; this string goes into CodigoPostalEE
            // while LocalidadeEE stays empty.
            var localidade = encEducacao.CP4 + "-" + encEducacao.CP3 + " " + encEducacao.Localidade;

            // The listing takes the per-period total setting from configuration row 1 and the
            // period dates of the school year; the same table supplies the attendance totals below
            // and the report body later.
            var data = eb061.Listar(matriculaId, periodo, configuracao.TotalAulasFaltasPorPeriodo, anoLectivoService.DaListaDatasPeriodosAnoLectivo(anoLectivo), turmaId, calculaAulasPeloSumario, false, false, false, false);

            var alinea = "";
            // These defaults stay in place when the listing has no rows, so the report then prints
            // zero counts and an empty clause.
            int aPrevistas = 0, aDadas = 0, aAssistidas = 0, fJustificadas = 0, fInjustificadas = 0;

            if (data.Rows.Count > 0)
            {
                // Only the first row is read for the header totals, so those columns are taken to
                // be the same on every row.
                var row = data.Rows[0];

                alinea = row.Try("Alinea");
                aPrevistas = row.Try("APrevistas", 0);
                aDadas = row.Try("ADadas", 0);
                aAssistidas = row.Try("AAssistidas", 0);
                fJustificadas = row.Try("FJustificadas", 0);
                fInjustificadas = row.Try("FInjustificadas", 0);
            }

            // When the class counts by days, the headings change to the masculine "dias" forms,
            // e.g. "Previstos" instead of "Previstas".
            bool porDias = new PDAsService().PorDia(turmaId);
            var tipo = porDias ? "DIAS DE AULAS" : "AULAS";
            var subTipoPrevistas = porDias ? "Previstos" : "Previstas";
            var subTipoDadas = porDias ? "Dados" : "Dadas";
            var subTipoAssistidas = porDias ? "Assistidos" : "Assistidas";
            var ano = InovarServices.EnsinoBasico.Impressao.EB061.DaAnoAluno(matricula);

            // AnoLetivo is built from the start year, e.g. 2023 gives "2023/2024"; FTotal adds
            // justified and unjustified absences, e.g. 3 + 2 gives "5".
            var construtor = new Relatorios.Alunos.EB061.Construtor()
            {
                IDRelatorio = "CS15",
                EncEducacao = encEducacao.Nome,
                AulasOuDias = tipo,
                AulasOuDiasAssistidas = subTipoAssistidas,
                AulasOuDiasDadas = subTipoDadas,
                AulasOuDiasPrevistas = subTipoPrevistas,
                MoradaEE = encEducacao.Residencia,
                LocalidadeEE = "",
                CodigoPostalEE = localidade,
                CicloEnsino = nivel,
                Ano = ano,
                Turma = service_TurmaService.DaDesignacaoTurma(turmaId),
                AnoLetivo = string.Join("/", anoLectivo, anoLectivo + 1),
                Periodo = "{0}.º Período".FormatWith(periodo),
                NomeAluno = identAluno.Nome,
                MedidasApoio = informacaoFinal.MedidasApoio,
                ApreciacaoGlobal = informacaoFinal.ApreciacaoGlobal,
                Alineas = alinea,
                APrevistas = aPrevistas.ToString(),
                ADadas = aDadas.ToString(),
                AAssistidas = aAssistidas.ToString(),
                FJustificadas = fJustificadas.ToString(),
                FInjustificadas = fInjustificadas.ToString(),
                FTotal = (fJustificadas + fInjustificadas).ToString(),
                TituloDocente = UtilService.GetDirectorDesignation(turma.Fk_Ano)
            };

            // Fixed layout for this report: not intercalar, global evaluation shown, each subject
            // kept on one page, address hidden.
            var cs15 = new i9.relatorios.consulta.CS15(construtor,
               new Relatorios.Alunos.EB061.Configuracao()
               {
                   Intercalar = false,
                   MostraAvaliacaoGlobal = true,
                   DisciplinaNaMesmaPagina = true,
                   MostraMorada = false
               });

            // The whole EB061 table is the report's main source; the global evaluation list is
            // added as a separate source.
            cs15.AddSource(data);
            cs15.AddSourceToAvaliacaoGlobal(GetAvaliacaoGlobal(matriculaId, periodo, anoLectivo).ToList());

            return cs15.ToPDF();
        }

        /// <summary>
        /// Relatório de Alunos, de período/semestre, para semestrais.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
        {
            var turmaService = new InovarServices.EnsinoBasico.TurmaServiceNovoLayout();
            var professorService = new InovarServices.EnsinoBasico.ProfessorService();
            var service = new DadosExtraTurmaService();
            var eb061 = new InovarServices.Semestres.Relatorios.EB061();
            var anoLectivoService = new AnoLectivoService();
            var service_MatriculaService = new InovarServices.EnsinoBasico.MatriculaService();
            var service_TurmaService = new InovarServices.EnsinoBasico.TurmaService();

            // Builds the class configuration again, so this public method also works when it is
            // called directly and not only from Get.
            var confTurma = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.Regular);

            // Picks the configured semester whose key Id equals periodo.
            KeyValuePair<InovarDal.IdentOrmModel.OrganizacaoPeriodo, ConfigComplementarPeriodos> organizacao =
                confTurma.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);

            var nivel = turmaService.DaNivelEnsinoTurma(turmaId);
            // Team syntheses are looked up with the matched key's Id, which equals periodo when a
            // match exists.
            var informacaoFinal = professorService.DaEquipaPedagogicaSinteses(matriculaId, organizacao.Key.Id);
            var calculaAulasPeloSumario = ((IDadosExtraTurmaService)service).Get<ConfigTurmaSumario>(turmaId).CalculaAulasPelosSumarios;
            var identAluno = new IdentAluno(alunoId);
            var matricula = new Matricula(matriculaId);
            var turma = new InovarDal.DALENSINOBASICO.Turma(turmaId);
            var configuracao = new InovarDal.DALENSINOBASICO.Configuracao(1);
            var nomeAnoEscolar = new NomeAnoEscolar(matricula.Fk_Nivel);
            var encEducacao = service_MatriculaService.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);

            turmaService.VerificaNivel(nomeAnoEscolar.Fk_NivelEnsino);

            var localidade = encEducacao.CP4 + "-" + encEducacao.CP3 + " " + encEducacao.Localidade;

            // The semester listing takes the whole period key instead of a list of period dates
            // and has no per-period total setting.
            var data = eb061.Listar(matriculaId, organizacao.Key, turmaId, calculaAulasPeloSumario, false, false, false, false);

            var alinea = "";
            int aPrevistas = 0, aDadas = 0, aAssistidas = 0, fJustificadas = 0, fInjustificadas = 0;

            // Same defaults as in Get: zeros and an empty clause when the listing has no rows.
            if (data.Rows.Count > 0)
            {
                var row = data.Rows[0];

                alinea = row.Try("Alinea");
                aPrevistas = row.Try("APrevistas", 0);
                aDadas = row.Try("ADadas", 0);
                aAssistidas = row.Try("AAssistidas", 0);
                fJustificadas = row.Try("FJustificadas", 0);
                fInjustificadas = row.Try("FInjustificadas", 0);
            }

            bool porDias = new PDAsService().PorDia(turmaId);
            var tipo = porDias ? "DIAS DE AULAS" : "AULAS";
            var subTipoPrevistas = porDias ? "Previstos" : "Previstas";
            var subTipoDadas = porDias ? "Dados" : "Dadas";
            var subTipoAssistidas = porDias ? "Assistidos" : "Assistidas";

            //Mapeando o Momento Para o Nome
            var nomeMomento = SemestresReportHelper.GetNomeMomento(organizacao.Key.Id);
            // The school year label comes from the basic-education EB061 helper, the same one Get
            // uses.
            var ano = InovarServices.EnsinoBasico.Impressao.EB061.DaAnoAluno(matricula);

            // Only Periodo differs from Get's header; it holds the moment name instead of "N.º
            // Período".
            var construtor = new Relatorios.Alunos.EB061.Construtor()
            {
                IDRelatorio = "CS15",
                EncEducacao = encEducacao.Nome,
                AulasOuDias = tipo,
                AulasOuDiasAssistidas = subTipoAssistidas,
                AulasOuDiasDadas = subTipoDadas,
                AulasOuDiasPrevistas = subTipoPrevistas,
                MoradaEE = encEducacao.Residencia,
                LocalidadeEE = "",
                CodigoPostalEE = localidade,
                CicloEnsino = nivel,
                Ano = ano,
                Turma = service_TurmaService.DaDesignacaoTurma(turmaId),
                AnoLetivo = string.Join("/", anoLectivo, anoLectivo + 1),
                Periodo = nomeMomento,
                NomeAluno = identAluno.Nome,
                MedidasApoio = informacaoFinal.MedidasApoio,
                ApreciacaoGlobal = informacaoFinal.ApreciacaoGlobal,
                Alineas = alinea,
                APrevistas = aPrevistas.ToString(),
                ADadas = aDadas.ToString(),
                AAssistidas = aAssistidas.ToString(),
                FJustificadas = fJustificadas.ToString(),
                FInjustificadas = fInjustificadas.ToString(),
                FTotal = (fJustificadas + fInjustificadas).ToString(),
                TituloDocente = UtilService.GetDirectorDesignation(turma.Fk_Ano)
            };

            var cs15 = new i9.relatorios.consulta.CS15(construtor,
               new Relatorios.Alunos.EB061.Configuracao()
               {
                   Intercalar = false,
                   MostraAvaliacaoGlobal = true,
                   DisciplinaNaMesmaPagina = true,
                   MostraMorada = false
               });

            cs15.AddSource(data);
            // Global evaluation uses the raw periodo, just as in Get, and not the matched key.
            cs15.AddSourceToAvaliacaoGlobal(GetAvaliacaoGlobal(matriculaId, periodo, anoLectivo).ToList());

            // Returns the rendered PDF bytes of the semester report.
            return cs15.ToPDF();
        }

        /// <summary>
        /// Turns the enrolment's possible global evaluation parameters for a period into Formula
        /// rows for the report's global evaluation section.
        /// </summary>
        public List<Formula> GetAvaliacaoGlobal(int matriculaId, int periodo, int anoLetivo)
        {
            List<Formula> avaliacaoGlobal = new List<Formula>();

            // School years before 2013 get no global evaluation, so the report shows that section
            // empty.
            if (anoLetivo < 2013)
            {
                return avaliacaoGlobal;
            }

            // Asks only for parameters of the Global type, with both middle arguments set to 0;
            // the order the service returns is kept.
            foreach (var parametro in new ParametroAvaliacaoService().DaListaParametrosPossiveisMatricula(matriculaId, 0, 0, InovarServices.EnsinoBasico.ParametroAvaliacao.TipoParametro.Global, periodo))
            {
                // Each parameter becomes one row pairing its grade description with its parameter
                // name.
                avaliacaoGlobal.Add(new Formula()
                {
                    Nota = parametro.NotaDescricao,
                    Parametro = parametro.Parametro
                });
            }

            // Returns a new list on every call, empty when the service returns no parameters.
            return avaliacaoGlobal;
        }
    }
}
