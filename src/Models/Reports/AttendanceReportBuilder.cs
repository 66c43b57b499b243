/*
 * Produces a student's attendance report as a PDF for one enrolment, class and evaluation moment.
 * Get reads the class configuration and hands semester-based classes to GetSemestres. Both paths
 * gather student, enrolment, guardian and teaching-team data, fetch a per-subject table, read the
 * lesson and absence totals from its first row and fill a Construtor header for the CS03 report.
 * The table itself becomes the report's data source, and ToPDF returns the rendered bytes. The two
 * paths differ in the listing they call, the teaching-team synthesis they read and how the period
 * label is built.
 */
using System;
using System.Linq;
using System.Web;
using i9.relatorios.consulta;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices.Consulta;
using InovarServices.Enumeracoes;
using InovarServices.DALDTOs;
using InovarServices;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Impressao;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.DataStructRegular;

namespace ConsultaAlunos.Models.Reports
{
    /// <summary>
    /// Holds no state; each call creates its own services and data objects, so one instance can
    /// serve repeated calls.
    /// </summary>
    class AttendanceReportBuilder
    {
        /// <summary>
        /// Builds the report for period-based classes. When incluirSinteses is false, every
        /// descriptive synthesis is blanked, and so are the global appraisal and the support
        /// measures.
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            var turma = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.EnsinoBasico);
            // Semester classes need the moment-based listing, so the rest of this method applies
            // only to period-based classes.
            if (turma.Conf.UsaSemestres)
                return this.GetSemestres(alunoId, matriculaId, anoLectivo, turmaId, periodo, incluirSinteses);

            var turmaService = new TurmaServiceNovoLayout();
            var professorService = new ProfessorService();
            IDadosExtraTurmaService dadosExtraService = new DadosExtraTurmaService();
            var eb060 = new EB060();
            var matriculaService = new InovarServices.EnsinoBasico.MatriculaService();

            var cicloEnsino = turmaService.DaNivelEnsinoTurma(turmaId);
            // Uses the interim variant of the teaching-team synthesis, matching the Intercalar
            // flag set on the report below.
            var equipaPedagogica = professorService.DaEquipaPedagogicaSintesesIntercalar(matriculaId, periodo);
            // Passed to the listing so lesson counts can be taken from lesson summaries when the
            // class is configured that way.
            var calculaAulasPelosSumarios = dadosExtraService.Get<ConfigTurmaSumario>(turmaId).CalculaAulasPelosSumarios;
            var aluno = new IdentAluno(alunoId);
            var matricula = new Matricula(matriculaId);
            var turma1 = new Turma(turmaId);
            var anoEscolar = new NomeAnoEscolar(matricula.Fk_Nivel);
            var encEducacao = matriculaService.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);

            turmaService.VerificaNivel(anoEscolar.Fk_NivelEnsino);
            // One row per subject; the totals read below come from the first row only.
            var dt = eb060.ListarA(turmaId, matriculaId, matricula.Fk_Nivel, periodo, calculaAulasPelosSumarios, false);
            // These defaults apply when the listing is empty, so the report still renders with
            // zero counts and no alíneas.
            var alineas = String.Empty;
            var aulasPrevistas = 0;
            var aulasDadas = 0;
            var aulasAssistidas = 0;
            var faltasIJ = 0;
            var faltasInjustificadas = 0;

            if (dt.Rows.Count > 0)
            {
                var row = dt.Rows[0];
                alineas = row.Try("Alinea");
                aulasPrevistas = row.Try("A_Previstas", 0);
                aulasDadas = row.Try("A_Dadas", 0);
                aulasAssistidas = row.Try("A_Assistidas", 0);
                faltasIJ = row.Try("F_Justificadas", 0);
                faltasInjustificadas = row.Try("F_InJustificadas", 0);
                // The table is the report's source and would print the syntheses, so the synthesis
                // column is blanked in every row, not just the first.
                if (!incluirSinteses)
                    for (int i = 0; i < dt.Rows.Count; i++)
                        dt.Rows[i]["SinteseDescritiva"] = "";
            }

            // Chooses the header label: classes counted per day print "DIAS DE AULAS" and all
            // others print "AULAS".
            var aulasOuDias = new PDAsService().PorDia(turmaId) ? "DIAS DE AULAS" : "AULAS";

            // Ano appends "º Ano" only when Fk_NivelEnsino is above 1. AnoLetivo joins the year
            // with the last two digits of the next, e.g. 2023 gives "2023/24". F_Total sums
            // justified and unjustified absences, e.g. 3 and 2 give "5". Periodo reads "2.º
            // Período Intercalar" for periodo 2. CodigoPostalEE is CP4, a hyphen, CP3, a space and
            // the locality.
            var c = new Relatorios.Alunos.EB060.Construtor
            {
                IDRelatorio = "CS03a",
                A_Assistidas = aulasAssistidas.ToString(),
                A_Dadas = aulasDadas.ToString(),
                A_Previstas = aulasPrevistas.ToString(),
                Alineas = alineas,
                AulasOuDias = aulasOuDias,
                Ano = anoEscolar.Designacao + (anoEscolar.Fk_NivelEnsino > 1 ? "º Ano" : ""),
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1).ToString().Substring(2)),
                ApreciacaoGlobal = incluirSinteses ? equipaPedagogica.ApreciacaoGlobal : "",
                CicloEnsino = cicloEnsino,
                CodigoPostalEE = "{0}-{1} {2}".FormatWith(encEducacao.CP4, encEducacao.CP3, encEducacao.Localidade),
                EncEducacao = encEducacao.Nome,
                F_Injustificadas = faltasInjustificadas.ToString(),
                F_Justificadas = faltasIJ.ToString(),
                F_Total = (faltasIJ + faltasInjustificadas).ToString(),
                LocalidadeEE = "",
                MedidasApoio = incluirSinteses ? equipaPedagogica.MedidasApoio : "",
                MoradaEE = encEducacao.Residencia,
                Nivel = anoEscolar.Designacao,
                NomeAluno = aluno.Nome,
                NProcesso = aluno.NumeroProcesso.ToString(),
                Periodo = "{0}.º Período Intercalar".FormatWith(periodo),
                TituloDocente = UtilService.GetDirectorDesignation(turma1.Fk_Ano),
                Turma = turma1.Designacao
            };

            // Interim layout with no global evaluation, no transition line and no address block,
            // and each subject kept on one page.
            var report = new i9.relatorios.consulta.CS03(c, new Relatorios.Alunos.EB060.Configuracao
            {
                MostraAvaliacaoGlobal = false,
                MostraTransita = false,
                Intercalar = true,
                AlunoDoPre = false,
                DisciplinaNaMesmaPagina = true,
                NumeroAluno = Relatorios.Alunos.Enums.NumeroAluno.Numero,
                MostraMorada = false,
            });

            // AddSource must come before ToPDF, which renders with whatever sources have been
            // added.
            report.AddSource(dt);

            return report.ToPDF();
        }

        /// <summary>
        /// Semester-based counterpart of Get, where periodo is matched against the Id of a
        /// configured moment. Get calls it after checking UsaSemestres; calling it directly skips
        /// that check.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
            var turmaService = new TurmaServiceNovoLayout();
            var professorService = new ProfessorService();
            IDadosExtraTurmaService dadosExtraService = new DadosExtraTurmaService();
            var anoLectivoService = new AnoLectivoService();
            var matriculaService = new InovarServices.EnsinoBasico.MatriculaService();

            var cicloEnsino = turmaService.DaNivelEnsinoTurma(turmaId);

            // Uses the non-interim teaching-team synthesis, unlike Get.
            var equipaPedagogica = professorService.DaEquipaPedagogicaSinteses(matriculaId, periodo);

            var calculaAulasPelosSumarios = dadosExtraService.Get<ConfigTurmaSumario>(turmaId).CalculaAulasPelosSumarios;
            var aluno = new IdentAluno(alunoId);
            var matricula = new Matricula(matriculaId);
            var turma1 = new Turma(turmaId);
            var anoEscolar = new NomeAnoEscolar(matricula.Fk_Nivel);
            var encEducacao = matriculaService.DaDadosEncarregadoEducacao(matricula.Fk_EncarregadoEducacao);

            turmaService.VerificaNivel(anoEscolar.Fk_NivelEnsino);

            var turmaConfigMomentos = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.EnsinoBasico).Conf.ConfigSemestres;
            // Takes the first configured moment whose key Id equals periodo; that key drives the
            // listing below.
            var momentoAplicado = turmaConfigMomentos.FirstOrDefault(x => x.Key.Id == periodo);

            // Has the same column layout as the period-based listing, so the handling of totals
            // and syntheses below mirrors Get.
            var dt = new InovarServices.Semestres.Relatorios.EB060a().ListarA(turmaId, matriculaId, matricula.Fk_Nivel, calculaAulasPelosSumarios, false, momentoAplicado.Key);
            var alineas = String.Empty;
            var aulasPrevistas = 0;
            var aulasDadas = 0;
            var aulasAssistidas = 0;
            var faltasIJ = 0;
            var faltasInjustificadas = 0;

            if (dt.Rows.Count > 0)
            {
                var row = dt.Rows[0];
                alineas = row.Try("Alinea");
                aulasPrevistas = row.Try("A_Previstas", 0);
                aulasDadas = row.Try("A_Dadas", 0);
                aulasAssistidas = row.Try("A_Assistidas", 0);
                faltasIJ = row.Try("F_Justificadas", 0);
                faltasInjustificadas = row.Try("F_InJustificadas", 0);
                if (!incluirSinteses)
                    for (int i = 0; i < dt.Rows.Count; i++)
                        dt.Rows[i]["SinteseDescritiva"] = "";
            }

            var aulasOuDias = new PDAsService().PorDia(turmaId) ? "DIAS DE AULAS" : "AULAS";
            // The period label comes from the moment name instead of the "Período Intercalar"
            // format used by Get.
            var periodoName = SemestresReportHelper.GetNomeMomento(periodo);

            var c = new Relatorios.Alunos.EB060.Construtor
            {
                IDRelatorio = "CS03a",
                A_Assistidas = aulasAssistidas.ToString(),
                A_Dadas = aulasDadas.ToString(),
                A_Previstas = aulasPrevistas.ToString(),
                Alineas = alineas,
                AulasOuDias = aulasOuDias,
                Ano = anoEscolar.Designacao + (anoEscolar.Fk_NivelEnsino > 1 ? "º Ano" : ""),
                AnoLetivo = string.Join("/", anoLectivo, (anoLectivo + 1).ToString().Substring(2)),
                ApreciacaoGlobal = incluirSinteses ? equipaPedagogica.ApreciacaoGlobal : "",
                CicloEnsino = cicloEnsino,
                CodigoPostalEE = "{0}-{1} {2}".FormatWith(encEducacao.CP4, encEducacao.CP3, encEducacao.Localidade),
                EncEducacao = encEducacao.Nome,
                F_Injustificadas = faltasInjustificadas.ToString(),
                F_Justificadas = faltasIJ.ToString(),
                F_Total = (faltasIJ + faltasInjustificadas).ToString(),
                LocalidadeEE = "",
                MedidasApoio = incluirSinteses ? equipaPedagogica.MedidasApoio : "",
                MoradaEE = encEducacao.Residencia,
                Nivel = anoEscolar.Designacao,
                NomeAluno = aluno.Nome,
                NProcesso = aluno.NumeroProcesso.ToString(),
                Periodo = periodoName,
                TituloDocente = UtilService.GetDirectorDesignation(turma1.Fk_Ano),
                Turma = turma1.Designacao
            };

            // Uses the same layout options as Get, so the two paths differ only in data and period
            // label.
            var report = new i9.relatorios.consulta.CS03(c, new Relatorios.Alunos.EB060.Configuracao
            {
                MostraAvaliacaoGlobal = false,
                MostraTransita = false,
                Intercalar = true,
                AlunoDoPre = false,
                DisciplinaNaMesmaPagina = true,
                NumeroAluno = Relatorios.Alunos.Enums.NumeroAluno.Numero,
                MostraMorada = false,
            });

            report.AddSource(dt);

            return report.ToPDF();
        }
    }
}
