// TEMPORARY (not committed): placeholders so the start-up chain can be tried before the last four reports land.
namespace ConsultaAlunos.Models.Reports
{
    class ClassSummaryReport { public byte[] Get(int a, int b, int c, int d, int e, bool f) => null; }
    class PeriodResultsWithSintesesReport { public byte[] Get(int a, int b, int c, int d, int e, bool f) => null; }
    class CS17 { public byte[] Get(int a, int b, int c, int d) => null; }
    class RoadmapReport { public byte[] Get(int a) => null; }
}
