/*
 * Produces the CS05 term report PDF for one enrolment and class, always for period 3. In Angola
 * the period is labelled as a trimester and the year as a single number. Rows come from
 * EB003.Listar; when there are none, an empty byte array is returned instead of a PDF. The pass or
 * fail mention starts from the enrolment listing, can be replaced by the class evaluation record,
 * and is replaced last by the Angola entry. Every row is then mapped into a Formula and rendered.
 */
using System.Collections.Generic;
using System.Linq;
using ConsultaAlunos.Controllers;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices.Comunicacoes;
using InovarServices.Consulta;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Impressao;
using i9.relatorios.consulta;
using InovarMais.Core.Extensions;
using InovarServices.Angola;
using Clt = InovarServices.EnsinoBasico.TurmaService;
using Crs = InovarServices.EnsinoBasico.TurmaServiceNovoLayout;

namespace ConsultaAlunos.Models.Reports
{
    class CS05Angola
    {
        public byte[] Get(int alunoId, int matriculaId, int anoLetivo, int turmaId, bool incluirSinteses)
        {
            var angola = new AppInfoController().GetIsAngola();
            // numPeriod is fixed at 3, so presentSynthesis is true, the period label reads "3.º
            // Período" or "3.º Trimestre", and MostraTransita is on.
            int numPeriod = 3;
            var labelPeriodo = ".º Período";
            // Gives "2023/2024" outside Angola and "2023" in Angola, for an anoLetivo of 2023.
            var anoLectivoSelect = anoLetivo + "/" + (anoLetivo + 1);
            if (angola)
            {
                labelPeriodo = ".º Trimestre";
                anoLectivoSelect = anoLetivo.ToString();
            }

            var eb003Sv = new InovarServices.EnsinoBasico.Impressao.EB003();
            var rProvider = new ReportsService();
            var swProv = new ProfessorService();
            var trmSrv = new Clt();
            var trmNvSrv = new Crs();
            var anoSvc = new InovarServices.EnsinoBasico.AnoLectivoService();
            var cicloEnsino = trmNvSrv.DaNivelEnsinoTurma(turmaId);

            var alunoNome = rProvider.DaRegistoAluno(alunoId);
            var datasPeriodos = anoSvc.DaListaDatasPeriodos(anoLetivo);
            var equipaPedag = swProv.DaEquipaPedagogicaSinteses(matriculaId, numPeriod);
            var presentSynthesis = numPeriod != 0;

            var confEscola = new Configuracao(Configuracao.Columns.Fk_Escola, 1);
            var matricula = new InovarDal.DALENSINOBASICO.Matricula(matriculaId);

            var identAluno = new NomeAnoEscolar(matricula.Fk_Nivel);

            var dt = eb003Sv.Listar(matriculaId, numPeriod, confEscola.TotalAulasFaltasPorPeriodo, datasPeriodos, turmaId, confEscola.UsaSumarios, presentSynthesis, false, angola, true, false);
            // An empty array means no report could be built, so callers must check the length
            // before treating the result as a PDF.
            if (dt.Rows.Count == 0)
            {
                return new byte[] { };
            }

            // Default mention taken from the enrolment list; the two blocks below may override it.
            var mencao = new MatriculasNovoLayoutService().ListarMencaoByIdMatricula(matriculaId, turmaId);

            // For classes whose year id is 14, 15 or 16, the mention comes from the linked
            // evaluation record, but only when a record exists and its Fk_AvaliacaoMatricula is
            // non-zero.
            if (Lists.IsIn(new Turma(turmaId).Fk_Ano, 14, 15, 16))
            {
                var avalCl = InovarDal.DALENSINOBASICO.DB.Select().From(AvaliacaoMatriculaTurma.Schema)
                                                    .Where(AvaliacaoMatriculaTurma.Columns.Fk_Matricula).IsEqualTo(matriculaId)
                                                    .And(AvaliacaoMatriculaTurma.Columns.Fk_Turma).IsEqualTo(turmaId)
                                                    .ExecuteSingle<AvaliacaoMatriculaTurma>();
                if (avalCl != null && avalCl.Fk_AvaliacaoMatricula != 0)
                {
                    mencao = new AvaliacaoMatricula(avalCl.Fk_AvaliacaoMatricula).Avaliacao;
                }
            }

            // Runs last, so in Angola the averbamento description replaces any mention set above.
            if (angola)
            {
                mencao = new CalculoDeAverbamentosAngola().GetAverbamento(matriculaId, turmaId, MomentoAverbamento.Periodica, AverbAngola.Cem).GetDescription();
            }

            // Alineas is read from the first row, which exists because empty results returned
            // earlier. Both synthesis fields are left blank when incluirSinteses is false.
            var eb003 = new i9.relatorios.consulta.CS05(
                new Relatorios.Alunos.EB003.Construtor
                {
                    IDRelatorio = "CS05",
                    Alineas = DataRows.Try(dt.Rows[0], "Alinea"),
                    Ano = trmSrv.DaNomeAnoTurma(turmaId),
                    AnoLetivo = anoLectivoSelect,
                    ApreciacaoGlobal = incluirSinteses ? equipaPedag.ApreciacaoGlobal : "",
                    MedidasApoio = incluirSinteses ? equipaPedag.MedidasApoio : "",
                    NomeAluno = alunoNome.Nome,
                    Periodo = numPeriod + labelPeriodo,
                    TituloDocente = InovarServices.EnsinoBasico.UtilService.GetDirectorDesignation(matricula.Fk_Nivel),
                    Transita = mencao,
                    CicloEnsino = cicloEnsino,
                    Turma = trmSrv.DaDesignacaoTurma(turmaId)
                },
                new Relatorios.Alunos.EB003.Configuracao()
                {
                    DisciplinaNaMesmaPagina = true,
                    Intercalar = false,
                    MostraAvaliacaoGlobal = true,
                    MostraAverbamento = true,
                    MostraDominio = true,
                    MostraNotaDominio = true,
                    MostraTransita = numPeriod == 3,
                    ValorSePDAFaltasZero = "0"
                });

            var formulas = new List<Relatorios.Alunos.EB003.Formula>();

            // The DataTable is disposed once all rows have been copied into formulas.
            using (dt)
            {
                foreach (var dr in dt.Rows.Cast<System.Data.DataRow>())
                {
                    // Count columns pass 0 as the fallback value to DataRows.Try; text columns use
                    // the overload without a fallback.
                    formulas.Add(new Relatorios.Alunos.EB003.Formula()
                    {
                        Parametro = DataRows.Try(dr, "Parametro"),
                        Classif_Dominio = DataRows.Try(dr, "Classif_Dominio"),
                        Classificacao = DataRows.Try(dr, "Classificacao"),
                        Classif_Disc = DataRows.Try(dr, "Classif_Disc"),
                        Dominio = DataRows.Try(dr, "Dominio"),
                        SD1 = DataRows.Try(dr, "SD1"),
                        AAssistidas = DataRows.Try(dr, "AAssistidas", 0),
                        ADadas = DataRows.Try(dr, "ADadas", 0),
                        FInjustificadas = DataRows.Try(dr, "FInJustificadas", 0),
                        FJustificadas = DataRows.Try(dr, "FJustificadas", 0),
                        Disc1 = DataRows.Try(dr, "Disc1"),
                        APrevistas = DataRows.Try(dr, "APrevistas", 0),
                        Total = DataRows.Try(dr, "Total", 0),
                    });
                }
            }

            eb003.AddSource(formulas);

            // Renders the report with the formulas attached and returns the PDF bytes.
            return eb003.ToPDF();
        }
    }
}
