using ConsultaAlunos.Auxiliares;
using Nancy;
using static ConsultaAlunos.Controllers.LoginController;

namespace ConsultaAlunos.Controllers
{
    public class MedidasDL54Controller : SecureNancyModule
    {
        /// <summary> Devolve, em JSON, o URL das medidas do DL 54 do aluno com a matrícula e o tipo de ensino indicados.</summary>
        public MedidasDL54Controller()
        {
            // Route values are constrained to integers; other values do not match this route.
            Get["api/medidasdl54/url/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                int tipoEnsino = p.tipoEnsino;

                Auth auth = (Auth)Context.CurrentUser;
                // The check goes through the enrolment and teaching type given in the route, so
                // both must match the same enrolment.
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, (InovarServices.Enumeracoes.TiposEnsino)tipoEnsino);

                string url = BlazorHelper.GetUrl_MedidasDL54(matriculaId, tipoEnsino, auth);

                return Response.AsJson(url);
            };
        }
    }
}
