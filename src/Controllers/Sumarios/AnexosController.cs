using InovarServices;
using InovarServices.Consulta;
using InovarServices.Enumeracoes;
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
                // The route value is cast to TiposEnsino without a range check, so any integer
                // reaches the lookup.
                TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;
                
                return GetAnexo(sumarioId, anexoId, tipoEnsino);
            };
        }

        public ConsultaAlunos.Models.CustomFileResponse GetAnexo(int sumarioId, int anexoId, TiposEnsino tipoEnsino)
        {
            SumariosLoader svc = new SumariosLoader();
            // Only secundário and profissional set a flag; every other teaching type passes false
            // for both.
            AnexoSumario anexoSumario = svc.GetAnexo(sumarioId, anexoId, tipoEnsino == TiposEnsino.ENSINO_SECUNDARIO, tipoEnsino == TiposEnsino.PROFISSIONAL);

            // A missing attachment produces a warning response instead of an error status.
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
                var response = rc.BuildResponse(anexoSumario.Bytes, anexoSumario.Designacao, new ConsultaAlunos.Models.CustomResponse());
                return response;
            }
        }
    }
}
