/*
 * Answers a GET with a JSON string holding the URL of a student's extra activities. The URL is
 * built from the route's enrolment, student and teaching-type numbers plus the school year read
 * from the enrolment's details.
 */
using ConsultaAlunos.Auxiliares;
using InovarServices.Consulta;
using Nancy;
using static ConsultaAlunos.Controllers.LoginController;

namespace ConsultaAlunos.Controllers
{
    public class AtividadesExtraController : SecureNancyModule
    {
        /// <summary> Devolve, em JSON, o URL das atividades extra do aluno com a matrícula, o aluno e o tipo de ensino indicados.</summary>
        public AtividadesExtraController()
        {
            Get["api/atividadesextra/url/{matriculaId:int}/{alunoId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                int alunoId = p.alunoId;
                int tipoEnsino = p.tipoEnsino;

                // The current user is cast to Auth and then given both to the access check and to
                // the URL builder.
                Auth auth = (Auth)Context.CurrentUser;
                AllowedStudent.ByIdMatricula(matriculaId, alunoId, auth, (InovarServices.Enumeracoes.TiposEnsino)tipoEnsino);

                MatriculaService matriculaService = new MatriculaService();
                // The school year for the URL comes from the enrolment details rather than from
                // the route.
                MatriculaService.StudentDetail details = matriculaService.GetStudentDetails(matriculaId, (InovarServices.Enumeracoes.TiposEnsino)tipoEnsino);

                string url = BlazorHelper.GetUrl_AtividadesExtra(details.AnoLectivo, matriculaId, alunoId, tipoEnsino, auth);

                return Response.AsJson(url);
            };
        }
    }
}
