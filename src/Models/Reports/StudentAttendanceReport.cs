/*
 * Builds a PDF attendance report for one enrolment over a date range. It looks up the enrolment as
 * basic education and loads the student's identity. It then fills an EB166 form with the date
 * range, class, class director, name and the absence rows from `ImprimirMapa0160`, and renders it
 * through CS13. When the school configuration enables extra activities, those absences are
 * appended to the rows, and the combined list is re-sorted by date and hour. The map object is
 * disposed once the PDF bytes have been produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Extensions.Linq;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.Enumeracoes;
using InovarServices.EnsinoBasico;
using i9.Services.AtividadesExtra;
using i9.Services.AtividadesExtra.Services;
using MatriculaService = InovarServices.Consulta.MatriculaService;

namespace ConsultaAlunos.Models.Reports
{
    class StudentAttendanceReport
    {
        public byte[] Get(int matriculaId, DateTime dataInicio, DateTime dataFim)
        {
            var impressoesService = new ImpressoesService();
            var consultaService = new MatriculaService();

            var turmaService = new TurmaServiceNovoLayout();
            
            // The teaching type is fixed to basic education here, so the enrolment is always
            // resolved through that path regardless of the student's actual course type.
            var matricula = consultaService.GetStudentDetails(matriculaId, TiposEnsino.Basico);

            var aluno = new InovarDal.DALIDENT.IdentAluno(matricula.AlunoId);

            // The map stays open for the whole block because `matrizesAluno` is typed from it and
            // the PDF is generated before disposal.
            using (var mapa = impressoesService.ImprimirMapa0160(matriculaId, dataInicio, dataFim))
            {

                var relatorio = new i9.relatorios.consulta.CS13();

                var matrizesAluno = mapa.ToTypedList<Relatorios.Alunos.EB166.Formula.Dados>();

                var balManager = new InovarServices.ConfigInovarAlunosManager(InovarMais.Core.Shared.AppItem.Consulta);
                // Extra-activity absences are only merged when this configuration flag is on;
                // otherwise the report shows the map rows in the order the map returned them.
                if (balManager.UsaAtividadesExtra()) 
                {
                    var atividadeExtra = ConsultaFaltasService.GetFaltasRelatorio(matricula.AnoLectivo, matricula.AlunoId, dataInicio, dataFim);

                    if (atividadeExtra.Any())
                    {
                        // Each extra-activity absence is projected into the same row type as the
                        // map rows, so both sources render identically in the report.
                        var lstAtivdExtra = atividadeExtra
                            .Select(x => new Relatorios.Alunos.EB166.Formula.Dados
                            {
                                Data = x.Data,
                                Disciplina = x.Disciplina,
                                Hora = x.Hora,
                                Faltas = x.Faltas
                            }).ToList();
                        matrizesAluno.AddRange(lstAtivdExtra);
                        // `Data` is a string, so it is parsed for sorting; a value that fails to
                        // parse becomes `DateTime.MinValue` and sorts first. Ties are broken by
                        // comparing `Hora` as text.
                        matrizesAluno = matrizesAluno.OrderBy(x => { DateTime d; DateTime.TryParse(x.Data, out d); return d; }).ThenBy(x => x.Hora).ToList();
                    }
                    
                }
                var dados = new Relatorios.Alunos.EB166.Formula
                {
                    DataDeXaY = $"{dataInicio.To_ddmmyyyy_ZeroPadded()} - {dataFim.To_ddmmyyyy_ZeroPadded()}",
                    DiretorTurma = turmaService.DaNomeDT(matricula.TurmaId, true),
                    Nome = aluno.Nome,
                    NomeRelatorio = "CS13",
                    Turma = turmaService.DaNomeTurmasComAno(new List<int>() { matricula.TurmaId })[matricula.TurmaId],
                    ListaDados = matrizesAluno
                };

                relatorio.SetToReport(dados);

                return relatorio.ToPDF();
            }
        }
    }
}
