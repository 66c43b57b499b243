/*
 * Produces PDF bytes for period results with syntheses by delegating entirely to
 * ClassSummaryReport.Get.
 */
using Telerik.Reporting;

using Relatorios.Alunos;
using InovarServices.GLOBAL_;
using InovarDal.DALENSINOBASICO;
using InovarMais.Reporting;
using SubSonic;
using InovarDal.DALIDENT;
using i9.relatorios.consulta;
using NomeAnoEscolar = InovarDal.DALIDENT.NomeAnoEscolar;
using InovarServices.EnsinoBasico;
using InovarServices;
using InovarMais.Core.Extensions;
using InovarServices.EnsinoSecundario;
using InovarMais.Core.Extensions.Data;

namespace ConsultaAlunos.Models.Reports
{
    class PeriodResultsWithSintesesReport
    {
        public byte[] Get(int alunoId, int matriculaId, int anoLectivo, int turmaId, int periodo, bool incluirSinteses)
        {
             // All arguments pass through unchanged, with true inserted just before
             // incluirSinteses.
             return new ClassSummaryReport().Get(alunoId, matriculaId, anoLectivo, turmaId, periodo, true, incluirSinteses);
        }
    }
}
