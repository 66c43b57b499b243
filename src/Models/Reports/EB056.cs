/*
 * Builds student report documents as PDF byte arrays from the student, enrolment, class and period
 * ids a caller passes in. CS01 and CS02 only fill an Input object and hand it to the EB017 or
 * EB007 print operation. CS05c, CS05a and CS04a assemble the report themselves. They fetch header
 * data from several services, list the body rows into a DataTable, fill a Construtor with header
 * values and a Configuracao with display switches, and render through the i9 CS05 or CS04 report.
 * CS05a and CS04a first read the class configuration. When it uses semesters they hand off to
 * GetSemestres, which does the same work with the semester listing services and a helper-made
 * period label.
 */
using TurmaService = InovarServices.EnsinoBasico.TurmaService;
using ConsultaAlunos.Models.Reports;
using i9.relatorios.consulta;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using static InovarDal.DataStructRegular.ConfigTurmaAvaliacaoSemestres;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Impressao;
using InovarServices.Enumeracoes;
using InovarServices.Fonte_dados.DAL;
using InovarServices.GLOBAL_;
using InovarServices.GLOBAL_.NotasEB;
using InovarServices.Semestres.Relatorios;
using InovarServices.Structs.Consulta;
using Nancy.Security;
using Relatorios.Alunos.Enums;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using MatriculaService = InovarServices.EnsinoBasico.MatriculaService;

namespace ConsultaAlunos.Models.Reports
{
    /// <summary>
    /// Intercalar (mid-period) report without domain columns. Differences from CS05a: the school
    /// year is written with both years in full, the director title comes from the class's year, and
    /// zero absences are printed as "0".
    /// </summary>
    class CS05c
    {
        /// <summary>
        /// Returns a zero-length array instead of a PDF when the listing has no rows, so callers
        /// must check the length before serving the result. The steps run in order: header lookups,
        /// the row listing, the empty check, the header build from row 0, row copying, then
        /// rendering.
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId, int anoLetivo, int turmaId, int periodo)
        {
            EB003A relatorio = new EB003A();
            ReportsService consultaServico = new ReportsService();
            ProfessorService service = new ProfessorService();
            TurmaService nomeTurmaService2 = new TurmaService();
            InovarServices.GLOBAL_.MISI.NivelEnsino nivelEnsino = new InovarServices.GLOBAL_.MISI.NivelEnsino();
            EscolaService escolaService = new EscolaService();
            AnoLectivoService anoLectivoService = new AnoLectivoService();

            // Cycle of education of the class, shown as CicloEnsino in the header.
            var nivelEnsinoTurma = new TurmaServiceNovoLayout().DaNivelEnsinoTurma(turmaId);

            var alunoRegisto = consultaServico.DaRegistoAluno(alunoId);
            // The period date list for the school year is passed to the listing, which uses it to
            // bound the absence and lesson counts.
            var newPeriod = anoLectivoService.DaListaDatasPeriodos(anoLetivo);

            // The intercalar appraisal for this enrolment and period supplies ApreciacaoGlobal and
            // MedidasApoio.
            var equipaPedagogicaInter = service.DaEquipaPedagogicaSintesesIntercalar(matriculaId, periodo);
            var escola = new Configuracao(Configuracao.Columns.Fk_Escola, 1);
            // Both school configuration flags shape the listing: TotalAulasFaltasPorPeriodo and
            // UsaSumarios are forwarded as they are.
            var tabela = relatorio.Listar(matriculaId, periodo, escola.TotalAulasFaltasPorPeriodo, newPeriod, turmaId, escola.UsaSumarios);

            // This check must stay ahead of the Construtor, because Alineas reads Rows[0] and
            // would fail on an empty table.
            if (tabela.Rows.Count == 0)
                return new byte[0];
            // AnoLetivo joins the year and the following year, both in full, with a slash. Periodo
            // appends ".º Período Intercalar" to the number, so period 2 becomes "2.º Período
            // Intercalar".
            var relato = new i9.relatorios.consulta.CS05(new Relatorios.Alunos.EB003.Construtor
            {
                IDRelatorio = "CS05c",
                Alineas = tabela.Rows[0].Try("Alinea"),
                Ano = nomeTurmaService2.DaNomeAnoTurma(turmaId),
                AnoLetivo = anoLetivo + "/" + ((anoLetivo + 1)).ToString(),
                ApreciacaoGlobal = equipaPedagogicaInter.ApreciacaoGlobal,
                MedidasApoio = equipaPedagogicaInter.MedidasApoio,
                NomeAluno = alunoRegisto.Nome,
                Periodo = periodo + ".º Período Intercalar",
                TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(nomeTurmaService2.GetFKAnoDaTurma(turmaId)),
                Transita = "",
                CicloEnsino = nivelEnsinoTurma,
                Turma = nomeTurmaService2.DaDesignacaoTurma(turmaId) 
            }, new Relatorios.Alunos.EB003.Configuracao
            {
                DisciplinaNaMesmaPagina = true,
                Intercalar = true,
                MostraAvaliacaoGlobal = false,
                MostraAverbamento = true,
                MostraDominio = false,
                MostraNotaDominio = false,
                MostraTransita = false,
                ValorSePDAFaltasZero = "0"
            });

            // Each row is copied into a Formula before the table is disposed. Numeric fields use
            // the Try overload with 0 as the default, so missing values render as zero instead of
            // failing.
            var formulas = new List<Relatorios.Alunos.EB003.Formula>();
            // Disposal happens only after the header has already read row 0. The copied Formula
            // list does not depend on the table afterwards.
            using (tabela)
            {
                foreach (DataRow row in tabela.Rows)
                {
                    formulas.Add(new Relatorios.Alunos.EB003.Formula
                    {
                        Parametro = row.Try("Parametro"),
                        Classif_Dominio = row.Try("Classif_Dominio"),
                        Classificacao = row.Try("Classificacao"),
                        Classif_Disc = row.Try("Classif_Disc"),
                        Dominio = row.Try("Dominio"),
                        SD1 = row.Try("SD1"),
                        AAssistidas = row.Try("AAssistidas", 0),
                        ADadas = row.Try("ADadas", 0),
                        FInjustificadas = row.Try("FInJustificadas", 0),
                        FJustificadas = row.Try("FJustificadas", 0),
                        Disc1 = row.Try("Disc1"),
                        APrevistas = row.Try("APrevistas", 0),
                        Total = row.Try("Total", 0)
                    });
                }
            }
            // The copied rows become the report body. ToPDF must come after AddSource, or the body
            // would be empty.
            relato.AddSource(formulas);
            return relato.ToPDF();
        }
    }

    /// <summary>
    /// Report CS01 is fully delegated to the EB017 print operation, always as PDF.
    /// </summary>
    class CS01
    {
        public byte[] Get(int alunoId, int turmaId)
        {
            // Id tells the shared EB017 operation which report to produce. ContentType fixes the
            // output to PDF bytes.
            var input = new InovarServices.Consulta.Impressao.EB017.Input
            {
                AlunoId = alunoId,
                ContentType = DownloadContentType.Pdf,
                Id = "CS01",
                TurmaId = turmaId
            };
            var operacao = new InovarServices.Consulta.Impressao.EB017();
            // The byte array from Print is returned unchanged. No empty-result check happens here.
            var result = operacao.Print(input);
            return result;
        }
    }

    /// <summary>
    /// Intercalar report with domain columns and domain marks. It has one path for classes
    /// organised in periods and one for classes organised in semesters.
    /// </summary>
    class CS05a
    {
        /// <summary>
        /// Dispatches on the class configuration before any other lookup, so semester classes never
        /// reach the period-based listing below.
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId, int anoLetivo, int turmaId, int periodo)
        {
            var turm = new ConsultaAlunos.Models.Conf.Turma(turmaId);
            // When UsaSemestres is true, every argument is forwarded unchanged to GetSemestres.
            if (turm.Conf.UsaSemestres)
                return GetSemestres(alunoId, matriculaId, anoLetivo, turmaId, periodo);

            var relatorio = new EB003A();
            var consultaServico = new ReportsService();
            var service = new ProfessorService();
            var nomeTurmaService2 = new TurmaService();

            var anoLetivoService = new AnoLectivoService();
            var nivelEnsinoTurma = new TurmaServiceNovoLayout().DaNivelEnsinoTurma(turmaId);

            var alunoRegisto = consultaServico.DaRegistoAluno(alunoId);

            var newPeriod = anoLetivoService.DaListaDatasPeriodos(anoLetivo);
            var equipaPedagogicaInter = service.DaEquipaPedagogicaSintesesIntercalar(matriculaId, periodo);

            // Period 0 turns off same-page placement in the listing; every other period number
            // turns it on.
            var mesmaPagina = periodo == 0 ? false : true;
            var escola = new Configuracao(Configuracao.Columns.Fk_Escola, 1);

            // The enrolment's Fk_Nivel is used for the director title, rather than the class's
            // year as in CS05c.
            var matricula = new Matricula(matriculaId);
            var nom = new NomeAnoEscolar(matricula.Fk_Nivel);

            // Same listing as CS05c, with the extra mesmaPagina argument.
            var tabela = relatorio.Listar(matriculaId, periodo, escola.TotalAulasFaltasPorPeriodo, newPeriod, turmaId, escola.UsaSumarios, mesmaPagina);

            // A zero-length array means no report. This check must run before Rows[0] is read in
            // the Construtor.
            if (tabela.Rows.Count == 0)
                return new byte[0];

            // AnoLetivo keeps only the characters of the following year from index 2 on, so a
            // four-digit year contributes its last two digits after the slash. Domain columns and
            // domain marks are switched on here, and zero absence values print as "-".
            var relato = new i9.relatorios.consulta.CS05(new Relatorios.Alunos.EB003.Construtor
            {
                IDRelatorio = "CS05a",
                Alineas = tabela.Rows[0].Try("Alinea"),
                Ano = nomeTurmaService2.DaNomeAnoTurma(turmaId),
                AnoLetivo = anoLetivo + "/" + ((anoLetivo + 1)).ToString().Substring(2),
                ApreciacaoGlobal = equipaPedagogicaInter.ApreciacaoGlobal,
                MedidasApoio = equipaPedagogicaInter.MedidasApoio,
                NomeAluno = alunoRegisto.Nome,
                Periodo = periodo + ".º Período Intercalar",
                TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(matricula.Fk_Nivel),
                Transita = "",
                CicloEnsino = nivelEnsinoTurma,
                Turma = nomeTurmaService2.DaDesignacaoTurma(turmaId)
            }, new Relatorios.Alunos.EB003.Configuracao
            {
                DisciplinaNaMesmaPagina = true,
                Intercalar = true,
                MostraAvaliacaoGlobal = false,
                MostraAverbamento = true,
                MostraDominio = true,
                MostraNotaDominio = true,
                MostraTransita = false,
                ValorSePDAFaltasZero = "-"
            });

            // Copies each row into a Formula using the same field mapping and 0 defaults as CS05c.
            var formulas = new List<Relatorios.Alunos.EB003.Formula>();
            using (tabela)
            {
                foreach (DataRow row in tabela.Rows)
                {
                    formulas.Add(new Relatorios.Alunos.EB003.Formula
                    {
                        Parametro = row.Try("Parametro"),
                        Classif_Dominio = row.Try("Classif_Dominio"),
                        Classificacao = row.Try("Classificacao"),
                        Classif_Disc = row.Try("Classif_Disc"),
                        Dominio = row.Try("Dominio"),
                        SD1 = row.Try("SD1"),
                        AAssistidas = row.Try("AAssistidas", 0),
                        ADadas = row.Try("ADadas", 0),
                        FInjustificadas = row.Try("FInJustificadas", 0),
                        FJustificadas = row.Try("FJustificadas", 0),
                        Disc1 = row.Try("Disc1"),
                        APrevistas = row.Try("APrevistas", 0),
                        Total = row.Try("Total", 0)
                    });
                }
            }
            relato.AddSource(formulas);
            return relato.ToPDF();
        }

        /// <summary>
        /// Semester version of Get. It uses the semester EB003a listing and the non-intercalar
        /// appraisal, and takes its period label from SemestresReportHelper instead of the fixed
        /// "Período Intercalar" text.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLetivo, int turmaId, int periodo)
        {
            var relatorio = new InovarServices.Semestres.Relatorios.EB003a();
            var consultaServico = new ReportsService();
            var service = new ProfessorService();
            var nomeTurmaService2 = new TurmaService();

            var anoLetivoService = new AnoLectivoService();
            var nivelEnsinoTurma = new TurmaServiceNovoLayout().DaNivelEnsinoTurma(turmaId);

            var alunoRegisto = consultaServico.DaRegistoAluno(alunoId);

            var newPeriod = anoLetivoService.DaListaDatasPeriodos(anoLetivo);
            // DaEquipaPedagogicaSinteses is used here, not the Intercalar variant called in the
            // period path.
            var equipaPedagogicaInter = service.DaEquipaPedagogicaSinteses(matriculaId, periodo);

            var mesmaPagina = periodo == 0 ? false : true;
            var escola = new Configuracao(Configuracao.Columns.Fk_Escola, 1);

            var matricula = new Matricula(matriculaId);
            var nom = new NomeAnoEscolar(matricula.Fk_Nivel);

            var cfgTurma = new ConsultaAlunos.Models.Conf.Turma(turmaId);

            // Finds the configured semester entry whose Key.Id equals periodo. If none matches,
            // FirstOrDefault yields the default element, and its Key is passed on to the listing.
            var periodoBD = cfgTurma.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
            // The semester listing takes the matched configuration key instead of the date list
            // and the absence-total flag.
            var tabela = relatorio.Listar(matriculaId, periodoBD.Key, turmaId, escola.UsaSumarios, mesmaPagina);

            // The label comes from the helper for this periodo and fills Periodo in the header.
            var nomeMomento = SemestresReportHelper.GetNomeMomento(periodo);
            // An empty listing again yields a zero-length array, before row 0 is read.
            if (tabela.Rows.Count == 0)
                return new byte[0];

            var relato = new i9.relatorios.consulta.CS05(new Relatorios.Alunos.EB003.Construtor
            {
                IDRelatorio = "CS05a",
                Alineas = tabela.Rows[0].Try("Alinea"),
                Ano = nomeTurmaService2.DaNomeAnoTurma(turmaId),
                AnoLetivo = anoLetivo + "/" + ((anoLetivo + 1)).ToString().Substring(2),
                ApreciacaoGlobal = equipaPedagogicaInter.ApreciacaoGlobal,
                MedidasApoio = equipaPedagogicaInter.MedidasApoio,
                NomeAluno = alunoRegisto.Nome,
                Periodo = nomeMomento,
                TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(matricula.Fk_Nivel),
                Transita = "",
                CicloEnsino = nivelEnsinoTurma,
                Turma = nomeTurmaService2.DaDesignacaoTurma(turmaId)
            }, new Relatorios.Alunos.EB003.Configuracao
            {
                DisciplinaNaMesmaPagina = true,
                Intercalar = true,
                MostraAvaliacaoGlobal = false,
                MostraAverbamento = true,
                MostraDominio = true,
                MostraNotaDominio = true,
                MostraTransita = false,
                ValorSePDAFaltasZero = "-"
            });

            // Same row-to-Formula copy as the period path, with numeric fields defaulting to 0.
            var formulas = new List<Relatorios.Alunos.EB003.Formula>();
            using (tabela)
            {
                foreach (DataRow row in tabela.Rows)
                {
                    formulas.Add(new Relatorios.Alunos.EB003.Formula
                    {
                        Parametro = row.Try("Parametro"),
                        Classif_Dominio = row.Try("Classif_Dominio"),
                        Classificacao = row.Try("Classificacao"),
                        Classif_Disc = row.Try("Classif_Disc"),
                        Dominio = row.Try("Dominio"),
                        SD1 = row.Try("SD1"),
                        AAssistidas = row.Try("AAssistidas", 0),
                        ADadas = row.Try("ADadas", 0),
                        FInjustificadas = row.Try("FInJustificadas", 0),
                        FJustificadas = row.Try("FJustificadas", 0),
                        Disc1 = row.Try("Disc1"),
                        APrevistas = row.Try("APrevistas", 0),
                        Total = row.Try("Total", 0)
                    });
                }
            }
            relato.AddSource(formulas);
            return relato.ToPDF();
        }
    }

    /// <summary>
    /// Report CS02 is fully delegated to the EB007 print operation, always as PDF.
    /// </summary>
    class CS02
    {
        public byte[] Get(int alunoId, int turmaId)
        {
            // Id selects the report inside the shared EB007 operation. TurmaId and AlunoId
            // identify the class and the student.
            var input = new InovarServices.Consulta.Impressao.EB007.Input
            {
                AlunoId = alunoId,
                ContentType = DownloadContentType.Pdf,
                Id = "CS02",
                TurmaId = turmaId
            };
            var operacao = new InovarServices.Consulta.Impressao.EB007();
            var result = operacao.Print(input);
            return result;
        }
    }

    /// <summary>
    /// Intercalar report that also carries guardian details and the student's process number. The
    /// table is passed straight to the CS04 renderer.
    /// </summary>
    class CS04a
    {
        /// <summary>
        /// Forwarded as the last argument to both listing calls. The constructor sets it to true.
        /// </summary>
        internal bool ComParametros { get; set; }
        /// <summary>
        /// Written into the report header. The constructor sets it to "CS04a".
        /// </summary>
        internal string IDRelatorio { get; set; }

        public CS04a()
        {
            ComParametros = true; //podia ser setting
            IDRelatorio = "CS04a";
        }

        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            // Semester classes are sent to GetSemestres with every argument, including
            // incluirSinteses.
            var turm = new ConsultaAlunos.Models.Conf.Turma(turmaId);
            if (turm.Conf.UsaSemestres)
                return GetSemestres(alunoId, matriculaId, anoLectivo, turmaId, periodo, incluirSinteses);
            var nomeTurmaService = new TurmaService();
            var nivelEnsinoTurmaService = new TurmaServiceNovoLayout();
            var professorService = new ProfessorService();
            var relatorioServico = new InovarServices.EnsinoBasico.Impressao.EB056();
            var anoLectivoService = new AnoLectivoService();
            var matriculaService = new MatriculaService();
            var util = new InovarServices.GLOBAL_.UtilService();

            var nivelEnsinoTurma = nivelEnsinoTurmaService.DaNivelEnsinoTurma(turmaId);
            var equipaPedagogicaInter = professorService.DaEquipaPedagogicaSintesesIntercalar(matriculaId, periodo);
            // The school configuration is built with a different constructor here than in the CS05
            // classes. Only UsaSumarios is read from it.
            var escola = new Configuracao(1);
            var aluno = new IdentAluno(alunoId);
            var matricula = new Matricula(matriculaId);
            var ano = new NomeAnoEscolar(matricula.Fk_Nivel);
            // Guardian data, looked up through the enrolment's Fk_EncarregadoEducacao, supplies
            // the name, residence and postal line.
            var ee = matriculaService.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);
            // VerificaNivel returns a map keyed by NivelEnsino. The map is checked for pre-school
            // and CATL to decide the Nivel text.
            var nivel = nivelEnsinoTurmaService.VerificaNivel(ano.Fk_NivelEnsino);

            var tabela = relatorioServico.ListarA(turmaId, matriculaId, periodo, escola.UsaSumarios, ComParametros);

            // Unlike CS05a, an empty table does not stop rendering. Alineas stays empty and the
            // PDF is still produced.
            var alineas = "";
            if (tabela.Rows.Count > 0)
            {
                alineas = tabela.Rows[0].Try("Alinea");
                // Without syntheses, SinteseDescritiva is blanked in every row. ApreciacaoGlobal
                // and MedidasApoio are also set to empty below, so none of the descriptive text
                // appears.
                if (!incluirSinteses)
                {
                    for (int i = 0; i < tabela.Rows.Count; i++)
                    {
                        tabela.Rows[i]["SinteseDescritiva"] = "";
                    }
                }
            }
            // CodigoPostalEE is CP4, a dash, CP3, a space, then Localidade. LocalidadeEE is left
            // empty because the locality is already in that line. Nivel shows "--" for pre-school
            // or CATL, and the year designation otherwise.
            var construtorEB056 = new Relatorios.Alunos.EB056.Construtor
            {
                IDRelatorio = IDRelatorio,
                Alineas = alineas,
                Ano = nomeTurmaService.DaNomeAnoTurma(turmaId),
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1).ToString().Substring(2)),
                ApreciacaoGlobal = incluirSinteses ? equipaPedagogicaInter.ApreciacaoGlobal : "",
                CicloEnsino = nivelEnsinoTurma,
                CodigoPostalEE = "{0}-{1} {2}".FormatWith(ee.CP4, ee.CP3, ee.Localidade),
                EncEducacao = ee.Nome,
                LocalidadeEE = "",
                MedidasApoio = incluirSinteses ? equipaPedagogicaInter.MedidasApoio : "",
                MoradaEE = ee.Residencia,
                Nivel = nivel[NivelEnsino.PréEscolar] || nivel[NivelEnsino.CATL] ? "--": ano.Designacao,
                NomeAluno = util.ReduzNomeEColocaPriLetraMaiuscula(aluno.Nome),
                NProcesso = aluno.NumeroProcesso.ToString(),
                Periodo = "{0}.º Período Intercalar".FormatWith(periodo),
                TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(matricula.Fk_Nivel), 
                Turma = nomeTurmaService.DaDesignacaoTurma(turmaId)
            };
            // Domain marks are shown only when periodo is 3. The address block is hidden even
            // though the guardian address fields are filled. Students are identified by their
            // process number.
            var construtorConfiguracao = new Relatorios.Alunos.EB056.Configuracao
            {
                MostraTransita = false,
                Intercalar = true, 
                MostraNotaDominio = periodo == 3 ? true : false,
                MostraDominio = true,  
                MostraAvaliacaoGlobal = false, 
                DisciplinaNaMesmaPagina = true,
                NumeroAluno = NumeroAluno.Processo,
                MostraMorada = false
            };
            var relat = new i9.relatorios.consulta.CS04(construtorEB056, construtorConfiguracao);
            // The DataTable itself is the report source, with no Formula copy as in CS05. The two
            // "--" arguments go to the renderer as given.
            relat.AddSource(tabela, "--", "--");
            return relat.ToPDF();
        }

        /// <summary>
        /// Semester version of Get. It uses the semester EB056a listing, which also takes the
        /// student identity key and the matched semester configuration key. The period label comes
        /// from SemestresReportHelper.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            var cfgTurma = new ConsultaAlunos.Models.Conf.Turma(turmaId);
            var service = new TurmaService();
            var anoLetivoService = new AnoLectivoService();
            var nivelEnsinoTurma = new TurmaServiceNovoLayout().DaNivelEnsinoTurma(turmaId);
            var escola = new Configuracao(1);

            var matricula = new Matricula(matriculaId);
            var nivelEnsinoTurmaService = new TurmaServiceNovoLayout();
            var professorService = new ProfessorService();
            var relatorioServico = new InovarServices.Semestres.Relatorios.EB056a();
            var matriculaService = new MatriculaService();
            var util = new InovarServices.GLOBAL_.UtilService();

            var ano = new NomeAnoEscolar(matricula.Fk_Nivel);
            var ee = matriculaService.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);
            var nivel = nivelEnsinoTurmaService.VerificaNivel(ano.Fk_NivelEnsino);

            // Matches the semester configuration entry by Key.Id. When no id matches, the default
            // element's Key is what reaches ListarSemestres.
            var periodoBD = cfgTurma.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
            // Uses the non-intercalar appraisal, keyed by the enrolment's own primary key.
            var equipaPedagogicaInter = professorService.DaEquipaPedagogicaSinteses(matricula.Pk_Matricula, periodo);

            var aluno = new IdentAluno(alunoId);

            // Besides the class and enrolment, the listing receives the student's Pk_IdentAluno,
            // loaded just above.
            var tabela = relatorioServico.ListarSemestres(turmaId, matriculaId, aluno.Pk_IdentAluno, periodoBD.Key, escola.UsaSumarios, ComParametros);
            var periodoInterDesgination = SemestresReportHelper.GetNomeMomento(periodo);
            var alineas = "";
            // Empty-table handling and synthesis blanking work as in Get: rendering continues with
            // empty Alineas.
            if (tabela.Rows.Count > 0)
            {
                alineas = tabela.Rows[0].Try("Alinea");
                if (!incluirSinteses)
                {
                    for (int i = 0; i < tabela.Rows.Count; i++)
                    {
                        tabela.Rows[i]["SinteseDescritiva"] = "";
                    }
                }
            }
            var construtorEB056 = new Relatorios.Alunos.EB056.Construtor
            {
                IDRelatorio = IDRelatorio,
                Alineas = alineas,
                Ano = service.DaNomeAnoTurma(turmaId),
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1).ToString().Substring(2)),
                ApreciacaoGlobal = incluirSinteses ? equipaPedagogicaInter.ApreciacaoGlobal : "",
                CicloEnsino = nivelEnsinoTurma,
                CodigoPostalEE = "{0}-{1} {2}".FormatWith(ee.CP4, ee.CP3, ee.Localidade),
                EncEducacao = ee.Nome,
                LocalidadeEE = "",
                MedidasApoio = incluirSinteses ? equipaPedagogicaInter.MedidasApoio : "",
                MoradaEE = ee.Residencia,
                Nivel = nivel[NivelEnsino.PréEscolar] || nivel[NivelEnsino.CATL] ? "--" : ano.Designacao,
                NomeAluno = util.ReduzNomeEColocaPriLetraMaiuscula(aluno.Nome),
                NProcesso = aluno.NumeroProcesso.ToString(),
                Periodo = periodoInterDesgination,
                TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(matricula.Fk_Nivel),
                Turma = service.DaDesignacaoTurma(turmaId)
            };
            // MostraNotaDominio still compares the raw periodo with 3, the same as in the
            // period-based path.
            var construtorConfiguracao = new Relatorios.Alunos.EB056.Configuracao
            {
                MostraTransita = false,
                Intercalar = true,
                MostraNotaDominio = periodo == 3 ? true : false,
                MostraDominio = true,
                MostraAvaliacaoGlobal = false,
                DisciplinaNaMesmaPagina = true,
                NumeroAluno = NumeroAluno.Processo,
                MostraMorada = false
            };
            var relat = new i9.relatorios.consulta.CS04(construtorEB056, construtorConfiguracao);
            // The table is rendered directly with the same "--" arguments as Get.
            relat.AddSource(tabela, "--", "--");
            return relat.ToPDF();
        }
    }
}
