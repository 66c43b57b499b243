/*
 * Renders the CS17 overdue-modules report for one student of a professional course. The class
 * listing is run with a student list holding only alunoId, and null is returned instead of a PDF
 * when it yields no rows, so callers must handle null. Course name, class name and course
 * start/end fill a P18 Construtor, and the table becomes the source of a report printed one
 * student per page.
 */
using InovarMais.Reporting;
using InovarProfissionalDAL.DAL;
using System.Linq;

namespace ConsultaAlunos.Models.Reports
{
    public class CS17
    {
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId)
        {
            var imprimirService = new ImpressoesService();
            // The school id is fixed at 1 for both the configuration lookup and the listing.
            int escolaId = 1;

            var configuracao = new Configuracao(Configuracao.Columns.Fk_Escola, escolaId);
            // The natural module order setting from the configuration is passed through, and the
            // single-element list limits rows to this student.
            var table = imprimirService.ImprimirRelacaoAlunosModuloAtraso(turmaId, escolaId, configuracao.OrdemNaturalModulos, false, new[] { alunoId }.ToList(), false, false);

            if (table.Rows.Count == 0)
            {
                return null;
            }

            CursoService cursoService = new CursoService();
            TurmaService turmaService = new TurmaService();

            // AnoLetivo keeps both full years: 2023 gives "2023/2024", unlike the short form in
            // CS15.
            var parameters = new Relatorios.Profissional.P18.Construtor()
            {
                AnoLetivo = string.Join("/", anoLectivo, anoLectivo + 1),
                NomeCurso = cursoService.DaNomeCursoPelaTurma(turmaId),
                NomeTurma = turmaService.DaNomeDaTurma(turmaId, configuracao.AnoCurricular123),
                AnoInicioFim = turmaService.DaAnoInicioFimCurso(turmaId),
                NomeMod = "CS17",
            };

            var report = new i9.relatorios.consulta.CS17(parameters, new Relatorios.Profissional.P18.Configuracao
            {
                AlunoPorPagina = true,
            });

            report.AddSource(table);

            return report.ToPDF();
        }
    }
}
