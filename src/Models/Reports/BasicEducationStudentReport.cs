/*
 * Produces the CS15 interim report for one student as PDF bytes, in two variants: Get for the
 * regular period scheme and GetSemestres for classes set up with semestre moments. Both load the
 * enrolment, student and guardian data and fetch the report table through a ListarA call. They
 * copy lesson and absence totals from the table's first row into a Construtor, then add the same
 * table as the report's data source before ToPDF renders it. The variants differ only in the
 * listing service, the pedagogical-team summary call and the period name. The CS15 configuration
 * is the same in both, so a layout change must be made twice.
 */
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices.EnsinoBasico.ParametroAvaliacao;
using Pedagogico.Common;
using SubSonic;
using System.Data;
using System.Linq;

namespace ConsultaAlunos.Models.Reports
{
    class BasicEducationStudentReport 
    {
        /// <summary>
        /// The ids are passed straight to the services and data classes. anoLectivo is used only to
        /// format the school-year label.
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
        {
            // Every service is created fresh per call, so no state is kept between reports.
            var turmaService = new InovarServices.EnsinoBasico.TurmaServiceNovoLayout();
            var professorService = new InovarServices.EnsinoBasico.ProfessorService();
            var dadosTurmaService = new InovarServices.DadosExtraTurmaService();
            var service = new InovarServices.EnsinoBasico.Impressao.EB061();
            var anoLectivoService = new InovarServices.EnsinoBasico.AnoLectivoService();
            var service2 = new InovarServices.EnsinoBasico.MatriculaService();
            var turmaService2 = new InovarServices.EnsinoBasico.TurmaService();

            var nivelEnsino = turmaService.DaNivelEnsinoTurma(turmaId);
            // The interim summary for this enrolment and period supplies the MedidasApoio and
            // ApreciacaoGlobal text shown on the report.
            var medidasAvaliacaoGlobal = professorService.DaEquipaPedagogicaSintesesIntercalar(matriculaId, periodo);

            // This per-class flag travels into ListarA and affects how the lesson counts in the
            // table are produced.
            bool calcAulasPorSumarios = dadosTurmaService.Get<InovarDal.DataStructRegular.ConfigTurmaSumario>(turmaId).CalculaAulasPelosSumarios;

            var aluno = new InovarDal.DALIDENT.IdentAluno(alunoId);
            var matricula = new InovarDal.DALENSINOBASICO.Matricula(matriculaId);
            var turma = new InovarDal.DALENSINOBASICO.Turma(turmaId);
            var escola = new InovarDal.DALENSINOBASICO.Configuracao(1);

            // The level record comes from the enrolment's Fk_Nivel; its Fk_NivelEnsino is what
            // VerificaNivel receives below.
            InovarDal.DALIDENT.NomeAnoEscolar nomeAnoEscolar = new InovarDal.DALIDENT.NomeAnoEscolar(matricula.Fk_Nivel);


            var encEducacao = service2.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);
            turmaService.VerificaNivel(nomeAnoEscolar.Fk_NivelEnsino);

            // Joins the guardian's postal parts with a dash and appends the locality: CP4 "1234",
            // CP3 "567" and Localidade "Vila" give "1234-567 Vila".
            string codigoPostalEE = encEducacao.CP4 + "-" + encEducacao.CP3 + " " + encEducacao.Localidade;

            // This one table serves twice: its first row feeds the header totals below, and all
            // its rows become the report source at the end.
            var alineasTable = service.ListarA(matriculaId, matricula.Fk_Nivel, periodo, turmaId, calcAulasPorSumarios, false);
    
            string alineas = "";
            int aPrevistas = 0, aDadas = 0, aAssistidas = 0;
            int fJustif = 0, fInjustif = 0;

            // With an empty table the defaults stand, so the report shows no alinea text and zero
            // lessons and absences, with FTotal "0".
            if (alineasTable.Rows.Count > 0)
            {
                DataRow row = alineasTable.Rows[0];

                // Only row 0 is read here. Each value goes through the Try extension, with 0
                // passed as the fallback for the numeric columns.
                alineas = row.Try("Alinea");
                aPrevistas = row.Try("APrevistas", 0);
                aDadas = row.Try("ADadas", 0);
                aAssistidas = row.Try("AAssistidas", 0);
                fJustif = row.Try("FJustificadas", 0);
                fInjustif = row.Try("FInjustificadas", 0);
            }

            // PorDia decides whether the counts are presented as school days or as lessons, and
            // only the labels below change with it.
            bool poraPDAs = new InovarServices.EnsinoBasico.PDAsService().PorDia(turmaId);

            // The label words agree with the noun chosen: masculine forms (Previstos, Dados,
            // Assistidos) go with dias, feminine forms with aulas.
            string diasAulas = poraPDAs ? "DIAS DE AULAS" : "AULAS";
            string aulasOuDiasPrevistas = poraPDAs ? "Previstos" : "Previstas";
            string aulasOuDiasDadas = poraPDAs ? "Dados" : "Dadas";
            string aulasOuDiasAssistidas = poraPDAs ? "Assistidos" : "Assistidas";

            // The period name is resolved from both class and period, so the same number can be
            // named differently per class.
            string periodoStr = SemestresReportHelper.GetNomePeriodoSemestreOuNormal(turmaId, periodo);

            string anoAluno = InovarServices.EnsinoBasico.Impressao.EB061.DaAnoAluno(matricula);

            // AnoLetivo joins the year with the last two digits of the next one, so 2023 gives
            // "2023/24". FTotal is the sum of justified and unjustified absences, so 3 and 2 give
            // "5". LocalidadeEE stays empty because the locality is already appended to
            // CodigoPostalEE.
            var con = new Relatorios.Alunos.EB061.Construtor()
            {
                IDRelatorio = "CS15",
                EncEducacao = encEducacao.Nome,
                AulasOuDias = diasAulas,
                AulasOuDiasAssistidas = aulasOuDiasAssistidas,
                AulasOuDiasDadas = aulasOuDiasDadas,
                AulasOuDiasPrevistas = aulasOuDiasPrevistas,
                MoradaEE = encEducacao.Residencia,
                LocalidadeEE = "",
                CodigoPostalEE = codigoPostalEE,
                CicloEnsino = nivelEnsino,
                Ano = anoAluno,
                Turma = turmaService2.DaDesignacaoTurma(turmaId),
                AnoLetivo = anoLectivo + "/" + ((anoLectivo + 1)).ToString().Substring(2),
                Periodo = periodoStr,
                NomeAluno = aluno.Nome,
                MedidasApoio = medidasAvaliacaoGlobal.MedidasApoio,
                ApreciacaoGlobal = medidasAvaliacaoGlobal.ApreciacaoGlobal,
                Alineas = alineas,
                APrevistas = aPrevistas.ToString(),
                ADadas = aDadas.ToString(),
                AAssistidas = aAssistidas.ToString(),
                FJustificadas = fJustif.ToString(),
                FInjustificadas = fInjustif.ToString(),
                FTotal = (fJustif + fInjustif).ToString(),
                TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(matricula.Fk_Nivel),
            };

            // The report is built as interim, without the global-evaluation block, with subjects
            // kept on the same page and without the address.
            var report = new i9.relatorios.consulta.CS15(con, new Relatorios.Alunos.EB061.Configuracao()
            {
                Intercalar = true,
                MostraAvaliacaoGlobal = false,
                DisciplinaNaMesmaPagina = true,
                MostraMorada = false,
            });

            // The source is added after the header values are in place and before rendering; ToPDF
            // then returns the finished document as bytes.
            report.AddSource(alineasTable);

            return report.ToPDF();
        }

        /// <summary>
        /// Same output as Get, but the period is resolved through the class's semestre
        /// configuration, and periodo is expected to match one of its entries.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo)
        {
            var turmaService = new InovarServices.EnsinoBasico.TurmaServiceNovoLayout();
            var professorService = new InovarServices.EnsinoBasico.ProfessorService();
            var dadosTurmaService = new InovarServices.DadosExtraTurmaService();
            // The listing comes from the Semestres EB061a service rather than the basic-education
            // EB061 used by Get.
            var service = new InovarServices.Semestres.Relatorios.EB061a();
            var anoLectivoService = new InovarServices.EnsinoBasico.AnoLectivoService();
            var matriculaService = new InovarServices.EnsinoBasico.MatriculaService();
            var turmaService2 = new InovarServices.EnsinoBasico.TurmaService();

            var nivelEnsino = turmaService.DaNivelEnsinoTurma(turmaId);

            bool calcAulasPorSumarios = dadosTurmaService.Get<InovarDal.DataStructRegular.ConfigTurmaSumario>(turmaId).CalculaAulasPelosSumarios;

            var aluno = new InovarDal.DALIDENT.IdentAluno(alunoId);
            var matricula = new InovarDal.DALENSINOBASICO.Matricula(matriculaId);
            var turma = new InovarDal.DALENSINOBASICO.Turma(turmaId);
            var escola = new InovarDal.DALENSINOBASICO.Configuracao(1);

            InovarDal.DALIDENT.NomeAnoEscolar nomeAnoEscolar = new InovarDal.DALIDENT.NomeAnoEscolar(matricula.Fk_Nivel);


            var encEducacao = matriculaService.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);
            turmaService.VerificaNivel(nomeAnoEscolar.Fk_NivelEnsino);

            string codigoPostalEE = encEducacao.CP4 + "-" + encEducacao.CP3 + " " + encEducacao.Localidade;

            // Loads the class configuration as basic education; its ConfigSemestres entries hold
            // the moments that periodo is matched against.
            var job = new ConsultaAlunos.Models.Conf.Turma(turmaId, InovarServices.Enumeracoes.TiposEnsino.EnsinoBasico);

            // FirstOrDefault returns the default pair when no entry's Key.Id equals periodo, so
            // the pair.Key reads below depend on a match.
            var pair = job.Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);

            // This uses the non-interim summary, keyed by pair.Key.Id, which equals periodo once
            // matched.
            var medidasAvaliacaoGlobal = professorService.DaEquipaPedagogicaSinteses(matriculaId, pair.Key.Id);

            // ListarA receives the matched configuration key object itself rather than the period
            // number.
            var alineasTable = service.ListarA(matriculaId, matricula.Fk_Nivel, pair.Key, turmaId, calcAulasPorSumarios, false);

            string alineas = "";
            int aPrevistas = 0, aDadas = 0, aAssistidas = 0;
            int fJustif = 0, fInjustif = 0;

            if (alineasTable.Rows.Count > 0)
            {
                DataRow row = alineasTable.Rows[0];

                alineas = row.Try("Alinea");
                aPrevistas = row.Try("APrevistas", 0);
                aDadas = row.Try("ADadas", 0);
                aAssistidas = row.Try("AAssistidas", 0);
                fJustif = row.Try("FJustificadas", 0);
                fInjustif = row.Try("FInjustificadas", 0);
            }

            bool poraPDAs = new InovarServices.EnsinoBasico.PDAsService().PorDia(turmaId);

            string diasAulas = poraPDAs ? "DIAS DE AULAS" : "AULAS";
            string aulasOuDiasPrevistas = poraPDAs ? "Previstos" : "Previstas";
            string aulasOuDiasDadas = poraPDAs ? "Dados" : "Dadas";
            string aulasOuDiasAssistidas = poraPDAs ? "Assistidos" : "Assistidas";

            // Here the period name comes from the number alone, with no class lookup.
            string periodoStr = SemestresReportHelper.GetNomeMomento(periodo);

            // The student's year still comes from the basic-education EB061 helper, the same as in
            // Get.
            string anoAluno = InovarServices.EnsinoBasico.Impressao.EB061.DaAnoAluno(matricula);

            // Field for field this matches Get, including the "2023/24" year format and the FTotal
            // sum.
            var con = new Relatorios.Alunos.EB061.Construtor()
            {
                IDRelatorio = "CS15",
                EncEducacao = encEducacao.Nome,
                AulasOuDias = diasAulas,
                AulasOuDiasAssistidas = aulasOuDiasAssistidas,
                AulasOuDiasDadas = aulasOuDiasDadas,
                AulasOuDiasPrevistas = aulasOuDiasPrevistas,
                MoradaEE = encEducacao.Residencia,
                LocalidadeEE = "",
                CodigoPostalEE = codigoPostalEE,
                CicloEnsino = nivelEnsino,
                Ano = anoAluno,
                Turma = turmaService2.DaDesignacaoTurma(turmaId),
                AnoLetivo = anoLectivo + "/" + ((anoLectivo + 1)).ToString().Substring(2),
                Periodo = periodoStr,
                NomeAluno = aluno.Nome,
                MedidasApoio = medidasAvaliacaoGlobal.MedidasApoio,
                ApreciacaoGlobal = medidasAvaliacaoGlobal.ApreciacaoGlobal,
                Alineas = alineas,
                APrevistas = aPrevistas.ToString(),
                ADadas = aDadas.ToString(),
                AAssistidas = aAssistidas.ToString(),
                FJustificadas = fJustif.ToString(),
                FInjustificadas = fInjustif.ToString(),
                FTotal = (fJustif + fInjustif).ToString(),
                TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(matricula.Fk_Nivel),
            };

            // Same configuration as Get, so both variants render with an identical layout.
            var report = new i9.relatorios.consulta.CS15(con, new Relatorios.Alunos.EB061.Configuracao()
            {
                Intercalar = true,
                MostraAvaliacaoGlobal = false,
                DisciplinaNaMesmaPagina = true,
                MostraMorada = false,
            });

            report.AddSource(alineasTable);

            return report.ToPDF();
        }
    }
}
