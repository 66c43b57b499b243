/*
 * Produces a student's grades report (CS05) as a PDF for one enrolment, class and evaluation
 * moment. Get hands semester-based classes to GetSemestres. Both paths fetch a per-subject,
 * per-domain table and return an empty byte array when it has no rows. They then settle the
 * transition mention, fill a Construtor header and copy each row into a Formula list. The
 * parameter list from GetAvaliacaoGlobal is added as a second source before rendering. When
 * GetIsAngola is true, the year label, the period wording and the source of the mention all
 * change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ConsultaAlunos.Controllers;
using i9.relatorios.consulta;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.DataStructRegular;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.Angola;
using InovarServices.Consulta;
using InovarServices.Enumeracoes;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Impressao;
using InovarServices.EnsinoBasico.ParametroAvaliacao;

namespace ConsultaAlunos.Models.Reports
{
    /// <summary>
    /// Holds no state; each call builds its own services and data objects.
    /// </summary>
    class GradeReportBuilder
    {
        /// <summary>
        /// Period-based path: periodo 0 turns off final and evolution results in the listing, and
        /// only periodo 3 shows the transition line.
        /// </summary>
        public byte[] Get(int alunoId, int matriculaId, int anoLetivo, int turmaId, int periodo, bool incluirSinteses)
        {
            var turma = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.EnsinoBasico);
            if (turma.Conf.UsaSemestres)
                return this.GetSemestres(alunoId, matriculaId, anoLetivo, turmaId, periodo, incluirSinteses);

            bool angola = new AppInfoController().GetIsAngola();

            // Suffix appended to the period number, e.g. periodo 2 prints "2.º Período", or "2.º
            // Trimestre" when GetIsAngola is true.
            String periodoName = ".º " + (angola ? "Trimestre" : "Período");
            // Uses full years, e.g. 2023 gives "2023/2024", while Angola prints the single year
            // "2023".
            string letivo = anoLetivo + @"/" + (anoLetivo + 1);
            if (angola)
                letivo = @"" + anoLetivo;

            var eb003 = new EB003();
            var reportsService = new ReportsService();
            var professorService = new ProfessorService();
            var turmaService = new TurmaService();
            var anoLectivoService = new AnoLectivoService();

            var cicloEnsino = new TurmaServiceNovoLayout().DaNivelEnsinoTurma(turmaId);


            var aluno = reportsService.DaRegistoAluno(alunoId);
            var datasPeriodos = anoLectivoService.DaListaDatasPeriodos(anoLetivo);
            var equipaPedagogica = professorService.DaEquipaPedagogicaSinteses(matriculaId, periodo);
            // Period 0 asks the listing for no final or evolution results.
            var mostraResultadosEvolucaoFinais = periodo != 0;
            // The TotalAulasFaltasPorPeriodo and UsaSumarios flags of this configuration are
            // passed to the listing and shape how it counts lessons and absences.
            var configSchema = new Configuracao(Configuracao.Columns.Fk_Escola, 1);
            var matricula = new Matricula(matriculaId);
            var anoEscolar = new NomeAnoEscolar(matricula.Fk_Nivel);

            var dt = eb003.Listar(matriculaId, periodo, configSchema.TotalAulasFaltasPorPeriodo, datasPeriodos, turmaId, configSchema.UsaSumarios, mostraResultadosEvolucaoFinais, false, angola, false, false);

            // An empty listing yields a zero-length array rather than a PDF, so callers must check
            // the length before serving it.
            if (dt.Rows.Count == 0)
                return new byte[0];

            var mencao = "";
            var turmaMat = new Turma(turmaId);
            // Default mention from the enrolment service; the steps below may replace it.
            mencao = new MatriculasNovoLayoutService().ListarMencaoByIdMatricula(matriculaId, turmaId);

            // For classes whose Fk_Ano is 14, 15 or 16, a stored enrolment evaluation overrides
            // the default mention when one exists.
            if (turmaMat.Fk_Ano.IsIn(new[] { 14, 15, 16 }))
            {
                var avaliacaoMatriculaTurma = InovarDal.DALENSINOBASICO.DB.Select()
                    .From(AvaliacaoMatriculaTurma.Schema)
                    .Where(AvaliacaoMatriculaTurma.Columns.Fk_Matricula)
                    .IsEqualTo(matriculaId)
                    .And(AvaliacaoMatriculaTurma.Columns.Fk_Turma)
                    .IsEqualTo(turmaId)
                    .ExecuteSingle<AvaliacaoMatriculaTurma>();

                // If there is no row, or the row has Fk_AvaliacaoMatricula 0, the default mention
                // stays in place.
                if (avaliacaoMatriculaTurma != null && avaliacaoMatriculaTurma.Fk_AvaliacaoMatricula != 0)
                {
                    var avaliacaoMatricula = new AvaliacaoMatricula(avaliacaoMatriculaTurma.Fk_AvaliacaoMatricula);
                    mencao = avaliacaoMatricula.Avaliacao;
                }
            }

            // When GetIsAngola is true, the end-of-cycle averbamento description replaces any
            // mention chosen above, so it takes precedence over both earlier sources.
            if (angola)
                mencao = new CalculoDeAverbamentosAngola()
                    .GetAverbamento(matriculaId, turmaId, MomentoAverbamento.FinalDeCiclo, AverbAngola.TransitaAngola)
                    .GetDescription();

            // Alineas is read from the first row only, which the early return guarantees exists.
            // TituloDocente is looked up from the enrolment's Fk_Nivel.
            var c = new Relatorios.Alunos.EB003.Construtor
            {
                IDRelatorio = "CS05",
                Alineas = dt.Rows[0].Try("Alinea"),
                Ano = turmaService.DaNomeAnoTurma(turmaId),
                AnoLetivo = letivo,
                ApreciacaoGlobal = incluirSinteses ? equipaPedagogica.ApreciacaoGlobal : "",
                MedidasApoio = incluirSinteses ? equipaPedagogica.MedidasApoio : "",
                NomeAluno = aluno.Nome,
                Periodo = periodo.ToString() + periodoName,
                TituloDocente = UtilService.GetDirectorDesignation(matricula.Fk_Nivel),
                Transita = mencao,
                CicloEnsino = cicloEnsino,
				Turma = turmaService.DaDesignacaoTurma(turmaId)
			};

            // Non-interim layout with global evaluation, averbamento and domain grades;
            // MostraTransita is true only for the third period.
            var eb003config = new Relatorios.Alunos.EB003.Configuracao
            {
                DisciplinaNaMesmaPagina = true,
                Intercalar = false,
                MostraAvaliacaoGlobal = true,
                MostraAverbamento = true,
                MostraDominio = true,
                MostraNotaDominio = true,
                MostraTransita = periodo == 3,
                ValorSePDAFaltasZero = "0"

            };
            var report = new CS05(c, eb003config);

            var lst = new List<Relatorios.Alunos.EB003.Formula>();

            // The table is disposed once its rows are copied, so the report works from the Formula
            // list rather than from dt. Numeric columns that are missing default to 0.
            using (dt)
            {
                foreach (DataRow row in dt.Rows)
                {
                    lst.Add(
                        new Relatorios.Alunos.EB003.Formula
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
            report.AddSource(lst);
            // Adds the second source, for the global evaluation section, which is empty for school
            // years before 2013.
            report.AddSourceToAvaliacaoGlobal(GetAvaliacaoGlobal(matricula.Pk_Matricula, periodo, anoLetivo));

            // Both sources must be added before ToPDF renders.
            return report.ToPDF();
        }
        
        /// <summary>
        /// Semester counterpart of Get, where periodo is the Id of a configured moment. The
        /// moment's PeriodoClassico drives the final-results and transition rules that Get bases on
        /// periodo.
        /// </summary>
        public byte[] GetSemestres(int alunoId, int matriculaId, int anoLetivo, int turmaId, int periodo, bool incluirSinteses)
        {
            bool angola = new AppInfoController().GetIsAngola();

            var turmaConfigMomentos = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.EnsinoBasico).Conf.ConfigSemestres;
            // Takes the first configured moment whose key Id equals periodo.
            var momentoAplicado = turmaConfigMomentos.FirstOrDefault(x => x.Key.Id == periodo);

            string letivo = anoLetivo + @"/" + (anoLetivo + 1);
            if (angola)
                letivo = @"" + anoLetivo;

            var eb003 = new InovarServices.Semestres.Relatorios.EB003();
            var reportsService = new ReportsService();
            var professorService = new ProfessorService();
            var turmaService = new TurmaService();
            var anoLectivoService = new AnoLectivoService();

            var cicloEnsino = new TurmaServiceNovoLayout().DaNivelEnsinoTurma(turmaId);

            var aluno = reportsService.DaRegistoAluno(alunoId);
            var datasPeriodos = anoLectivoService.DaListaDatasPeriodos(anoLetivo);

            var equipaPedagogica = professorService.DaEquipaPedagogicaSinteses(matriculaId, momentoAplicado.Key.Id);
            // Final and evolution results are listed unless the moment's PeriodoClassico is 0.
            var mostraResultadosEvolucaoFinais = momentoAplicado.Key.PeriodoClassico != 0;

            var configSchema = new Configuracao(Configuracao.Columns.Fk_Escola, 1);
            var matricula = new Matricula(matriculaId);
            var anoEscolar = new NomeAnoEscolar(matricula.Fk_Nivel);

            // Passes the moment key where Get passes the period number together with the period
            // dates and the period-totals setting.
            var dt = eb003.Listar(matriculaId, momentoAplicado.Key, turmaId, configSchema.UsaSumarios, mostraResultadosEvolucaoFinais, false, angola, false, true);

            // Same empty-listing rule as Get: a zero-length array, not a PDF.
            if (dt.Rows.Count == 0)
                return new byte[0];

            // Mention precedence matches Get: the service default first, then the stored
            // evaluation for Fk_Ano 14 to 16, then the Angola averbamento.
            var mencao = new MatriculasNovoLayoutService().ListarMencaoByIdMatricula(matriculaId, turmaId);

            if (new Turma(turmaId).Fk_Ano.IsIn(new[] { 14, 15, 16 }))
            {
                var avaliacaoMatriculaTurma = InovarDal.DALENSINOBASICO.DB.Select()
                    .From(AvaliacaoMatriculaTurma.Schema)
                    .Where(AvaliacaoMatriculaTurma.Columns.Fk_Matricula)
                    .IsEqualTo(matriculaId)
                    .And(AvaliacaoMatriculaTurma.Columns.Fk_Turma)
                    .IsEqualTo(turmaId)
                    .ExecuteSingle<AvaliacaoMatriculaTurma>();

                if (avaliacaoMatriculaTurma != null && avaliacaoMatriculaTurma.Fk_AvaliacaoMatricula != 0)
                {
                    var avaliacaoMatricula = new AvaliacaoMatricula(avaliacaoMatriculaTurma.Fk_AvaliacaoMatricula);
                    mencao = avaliacaoMatricula.Avaliacao;
                }
            }

            if (angola)
                mencao = new CalculoDeAverbamentosAngola()
                    .GetAverbamento(matriculaId, turmaId, MomentoAverbamento.FinalDeCiclo, AverbAngola.TransitaAngola)
                    .GetDescription();

            // The period label is the moment name rather than "N.º Período".
            var periodoName = SemestresReportHelper.GetNomeMomento(momentoAplicado.Key.Id);

            var c = new Relatorios.Alunos.EB003.Construtor
            {
                IDRelatorio = "CS05",
                Alineas = dt.Rows[0].Try("Alinea"),
                Ano = turmaService.DaNomeAnoTurma(turmaId),
                AnoLetivo = letivo,
                ApreciacaoGlobal = incluirSinteses ? equipaPedagogica.ApreciacaoGlobal : "",
                MedidasApoio = incluirSinteses ? equipaPedagogica.MedidasApoio : "",
                NomeAluno = aluno.Nome,
                Periodo = periodoName,
                TituloDocente = UtilService.GetDirectorDesignation(matricula.Fk_Nivel),
                Transita = mencao,
                CicloEnsino = cicloEnsino,
                Turma = turmaService.DaDesignacaoTurma(turmaId)
            };

            // MostraTransita follows the moment's PeriodoClassico and is shown only when that
            // value is 3.
            var eb003config = new Relatorios.Alunos.EB003.Configuracao
            {
                DisciplinaNaMesmaPagina = true,
                Intercalar = false,
                MostraAvaliacaoGlobal = true,
                MostraAverbamento = true,
                MostraDominio = true,
                MostraNotaDominio = true,
                MostraTransita = momentoAplicado.Key.PeriodoClassico == 3,
                ValorSePDAFaltasZero = "0"

            };
            var report = new CS05(c, eb003config);

            var lst = new List<Relatorios.Alunos.EB003.Formula>();

            // Same row copy as Get, and dt is disposed afterwards.
            using (dt)
            {
                foreach (DataRow row in dt.Rows)
                {
                    lst.Add(
                        new Relatorios.Alunos.EB003.Formula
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
            report.AddSource(lst);
            // Here periodo is the moment Id and is passed unchanged to the parameter lookup.
            report.AddSourceToAvaliacaoGlobal(GetAvaliacaoGlobal(matricula.Pk_Matricula, periodo, anoLetivo));

            return report.ToPDF();
        }

        /// <summary>
        /// Lists the evaluation parameters possible for an enrolment in a period, each with its
        /// note description, to feed the report's global evaluation section.
        /// </summary>
        public List<Relatorios.Alunos.ParametroAvaliacao.Formula> GetAvaliacaoGlobal(int matriculaId, int periodo, int anoLetivo)
        {
            var retorno = new List<Relatorios.Alunos.ParametroAvaliacao.Formula>();

            // Years before 2013 get an empty list, so the section has no rows.
            if (anoLetivo < 2013)
                return retorno;

            var service = new ParametroAvaliacaoService();
            // Only parameters of type Avaliacao are requested for this enrolment and period.
            var parametros = service.DaListaParametrosPossiveisMatricula(matriculaId, 0, 0, TipoParametro.Avaliacao, periodo);

            // Each parameter maps NotaDescricao to Nota and Parametro to Parametro, keeping the
            // order the service returns.
            foreach (var p in parametros)
                retorno.Add(new Relatorios.Alunos.ParametroAvaliacao.Formula { Nota = p.NotaDescricao, Parametro = p.Parametro });

            return retorno;
        }
    }
}
