/*
 * Serves a GET endpoint that returns a student's recent notices as JSON, newest first. The route
 * handler reads the enrolment id and teaching type from the URL and checks the current user
 * through AllowedStudent before building the list. The only source is behaviour records from the
 * last seven days, each turned into a fixed-text notice grouped under "comportamentos".
 */
using InovarMais.Core.Extensions;
using Nancy;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ConsultaAlunos.Controllers.Infos
{
    public class AvisosController : SecureNancyModule
    {
        public AvisosController()
        {
            Get["api/infos/avisos/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {

                int matriculaId = p.matriculaId;
                // The integer route segment is cast straight to the enum.
                var tipoEnsino = (InovarServices.Enumeracoes.TiposEnsino)((int) p.tipoEnsino);

                // Runs before any data is gathered.
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino); 

                return Response.AsJson<List<Aviso>>(GetAvisos(matriculaId, tipoEnsino), Nancy.HttpStatusCode.OK); 
            };
        }
 

        private List<Aviso> GetAvisos(int matriculaId, InovarServices.Enumeracoes.TiposEnsino tipoEnsino)
        {
            List<Aviso> avisos = new List<Aviso>();

            avisos.AddRange(GetComportamentos(matriculaId, tipoEnsino));

            // Sorts descending by Data, so the most recent notice comes first in the JSON.
            return avisos.OrderByDescending(x => x.Data).ToList();
        }

        private List<Aviso> GetComportamentos(int matriculaId, InovarServices.Enumeracoes.TiposEnsino tipoEnsino)
        {
            var professorService = new InovarServices.EnsinoBasico.ProfessorService();
            var matriculaService = new InovarServices.Consulta.MatriculaService();
            var matricula = matriculaService.GetStudentDetails(matriculaId, tipoEnsino);

            List<InovarServices.DALDTOs.DTOComportamentoAluno> x = professorService.DaListaComportamentosAlunoConsulta(matricula.AlunoId, matriculaId, tipoEnsino);
            // Drops records more than seven days old: with now at the 10th 14:00, a record at the
            // 3rd 13:59 goes and one at the 3rd 14:00 stays.
            x.RemoveAll(p => System.DateTime.Now.AddDays(-7) > p.Data);

            return x.Select(p => new Aviso() { Data = p.Data, Descricao = "Novo registo de comportamento", GroupId = "comportamentos" }).ToList();
        }

        class Aviso
        {
            /// <summary>
            /// Derived from Data on every read, so it is never set on its own.
            /// </summary>
            public string DataPrettyPrint { get { return Data.To_ddmmyyyy_ZeroPadded(); } }
            public DateTime Data { get; set; } = new DateTime(1900, 1, 1);
            public String Descricao { get; set; } = "";
            public String GroupId { get; set; } = "";
        }
    }
}
