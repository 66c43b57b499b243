/*
 * Serves one attachment of a lesson summary as a file. The GET route reads the summary id,
 * attachment id and teaching type, and runs the menu and student checks before any loading. Then
 * GetAnexo fetches the attachment and passes its bytes and name to the reports controller's
 * response builder. If nothing is found, it returns a warning response instead.
 */
using InovarServices;
using InovarServices.Consulta;
using InovarServices.Enumeracoes;
using InovarMais.Core.Shared;
using Nancy;
using System.Dynamic;

namespace ConsultaAlunos.Controllers.Sumarios
{
    public class AnexosController : SecureNancyModule
    {
        public AnexosController()
        {
            Get["api/sumarios/anexos/{sumarioId:int}/{anexoId:int}/{tipoEnsino:int}"] = p =>
            {
                int sumarioId = p.sumarioId;
                int anexoId = p.anexoId;
                // The route value is dynamic, so it is cast to int before being cast to the enum.
                TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;
                
                // The same checks as the summaries': the menu, and a student of the summary's class must be the user's.
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Sumarios, tipoEnsino);
                // PROFISSIONAL is checked against the profissional database, and every other type,
                // secondary included, against basico.
                AllowedStudent.ByIdsAlunos((UserIdentity)Context.CurrentUser, tipoEnsino == TiposEnsino.PROFISSIONAL ? BdItem.profissional : BdItem.basico,
                    "SELECT m.Fk_Aluno FROM Sumario s JOIN Matricula m ON m.Fk_Turma = s.Fk_Turma WHERE s.Pk_Sumario = @p0", sumarioId);

                return GetAnexo(sumarioId, anexoId, tipoEnsino);
            };
        }

        public ConsultaAlunos.Models.CustomFileResponse GetAnexo(int sumarioId, int anexoId, TiposEnsino tipoEnsino)
        {
            SumariosLoader svc = new SumariosLoader();
            // Both flags come from the type. For example, PROFISSIONAL gives false, true and
            // ENSINO_SECUNDARIO gives true, false.
            AnexoSumario anexoSumario = svc.GetAnexo(sumarioId, anexoId, tipoEnsino == TiposEnsino.ENSINO_SECUNDARIO, tipoEnsino == TiposEnsino.PROFISSIONAL);

            if (anexoSumario == null)
            {
                return new ConsultaAlunos.Models.CustomFileResponse()
                {
                    Aviso = "Não foi possível carregar o ficheiro.",
                    Status = ConsultaAlunos.Models.InternalStatus.Warning
                };
            }
            else
            {
                RelatoriosController rc = new RelatoriosController();
                // The attachment's stored name goes along with its bytes.
                var response = rc.BuildResponse(anexoSumario.Bytes, anexoSumario.Designacao, new ConsultaAlunos.Models.CustomResponse());
                return response;
            }
        }
    }
}
