/*
 * Returns the enrolments of a process number as JSON, passing the number and the current user to
 * AllowedStudent before Matricula.GetMatriculasDoProcesso is called.
 */
using ConsultaAlunos.Models;
using ConsultaAlunos.Models.Aluno;
using Nancy;
using System.Collections.Generic;

namespace ConsultaAlunos.Controllers.Aluno
{
    public class MatriculasController : SecureNancyModule
    {
        /// <summary>
        /// Unlike the identification route, this one has no :int constraint; the segment is
        /// converted to int when it is assigned.
        /// </summary>
        private const string PARCIAL_LINK = "api/aluno/matriculas/{processo}";

        public MatriculasController()
        {
            Get[PARCIAL_LINK] = p =>
            {
                int processo = p.processo;
                AllowedStudent.ByIdProcesso(processo, (UserIdentity)Context.CurrentUser);
                return Response.AsJson(this.GetMatriculas(processo));
            };

        }
        private List<ConsultaAlunos.Models.Aluno.Matricula> GetMatriculas(int processo)
        {
            ConsultaAlunos.Models.Aluno.Matricula matricula = new ConsultaAlunos.Models.Aluno.Matricula();
            return matricula.GetMatriculasDoProcesso(processo);
        }
    }
}
