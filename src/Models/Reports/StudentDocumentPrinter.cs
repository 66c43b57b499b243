/*
 * Requests a PDF for one student and class from the EB100 printing service, passing the fixed
 * report Id "CS06" and returning the bytes its Print call produces.
 */
using InovarMais.Core.Shared;


namespace ConsultaAlunos.Models.Reports
{
    class StudentDocumentPrinter
    {

        public byte[] Get(int alunoId, int turmaId)
        {
            var criteria = new InovarServices.Consulta.Impressao.EB100.Input
            {
                AlunoId = alunoId,
                ContentType = DownloadContentType.PDF,
                Id = "CS06",
                TurmaId = turmaId,
            };
            var reportGenerator = new InovarServices.Consulta.Impressao.EB100();

            return reportGenerator.Print(criteria);
        }

    }
}
