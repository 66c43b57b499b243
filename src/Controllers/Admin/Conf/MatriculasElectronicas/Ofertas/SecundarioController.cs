/*
 * Serves the secondary-education offer configuration for the enrolment year, taken from
 * AnoLectivoController as the active year plus one. One GET lists the secondary courses. Another
 * GET returns the elective disciplines of one course, together with the display groups that
 * contain at least one of them. POST saves the submitted offers for the enrolment year.
 */
using ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.Ofertas;
using InovarServices.Consulta;
using InovarServices.DALDTOs;
using InovarServices.EnsinoSecundario;
using InovarMais.Core.Extensions.Collections;
using Nancy;
using Nancy.ModelBinding;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.Ofertas
{
    public class SecundarioController : SecureNancyModule
    {
        private const string PARCIAL_LINK = "api/admin/conf/matriculasElectronicas/ofertas/secundario";

        public SecundarioController()
        {
            // Nancy scores literal segments above captured ones, so ".../cursos" reaches this
            // handler rather than the {cursoId} route.
            Get["api/admin/conf/matriculasElectronicas/ofertas/secundario/cursos"] = _ =>
            {
                var result = this.GetCursos();
                return Response.AsJson(result).WithStatusCode(HttpStatusCode.OK);
            };

            Get["api/admin/conf/matriculasElectronicas/ofertas/secundario/{cursoId}"] = p =>
            {
                int cursoId = (int)p.cursoId;
                var result = this.GetOfertasSecundario(cursoId);
                return Response.AsJson(result).WithStatusCode(HttpStatusCode.OK);
            };

            Post[PARCIAL_LINK] = _ =>
            {
                var ofertas = this.Bind<List<DTODisciplinasSecundarioOferta>>();
                var result = this.PostOfertasSecundario(ofertas);
                return Response.AsJson(result).WithStatusCode(HttpStatusCode.OK);
            };
        }

        private List<DTOCursos> GetCursos()
        {
            var ss = new CurriculosService();
            // From the service's course list for the enrolment year, only courses flagged
            // Secundario are kept.
            return ss.DaListaCursosParaConfiguracaoConsulta(1, true, false, true, this.GetAnoLectivo()).Where(x => x.Secundario).ToList();
        }

        private List<Grupo> GetGrupos()
        {
            // Each group lists the discipline-type ids it covers, and the first group covers two
            // ids, so a discipline of type 2 or 9 falls into it. A new list is built per call, so
            // the caller's RemoveAll never affects later requests.
            Grupo[] result = new Grupo[]
            {
                new Grupo{ TiposDisciplinaId = new int[]{ 2, 9 }, Descricao = "Língua Estrangeira Geral (a)" },
                new Grupo{ TiposDisciplinaId = new int[]{ 4 }, Descricao = "Específica (b)" },
                new Grupo{ TiposDisciplinaId = new int[]{ 5 }, Descricao = "Específica (c)" },
                new Grupo{ TiposDisciplinaId = new int[]{ 6 }, Descricao = "Específica (d)" },
                new Grupo{ TiposDisciplinaId = new int[]{ 12 }, Descricao = "Tecnológica" }
            };

            return result.ToList();
        }

        private Oferta GetOfertasSecundario(int cursoId)
        {
            CurriculosService cs = new CurriculosService();
            
            var disciplinas = cs.DaListaDisciplinasSecundarioOfertaDeEscolha(cursoId);
            var grupos = this.GetGrupos();
            // Drops every group that has no discipline of its types. If the course only has
            // disciplines of types 4 and 12, "Específica (b)" and "Tecnológica" remain, and an
            // empty discipline list leaves no groups.
            grupos.RemoveAll(x => !disciplinas.Exists(y => x.TiposDisciplinaId.Contains(y.fk_tipodisciplina)));

            return new Oferta
            {
                Disciplinas = disciplinas.OrderBy(x => x.Disciplina).ToList(),
                Grupos = grupos
            };
        }   

        private bool PostOfertasSecundario(List<DTODisciplinasSecundarioOferta> ofertas)
        {
            var service = new ConfMatriculasElectronicasService();

            // Saved for the active year plus one, the same year the course list was requested for.
            service.SaveListaOfertasSecundario(ofertas, this.GetAnoLectivo());
            return true;
        }

        private int GetAnoLectivo()
        {
            var anoLectivoController = new AnoLectivoController();
            return anoLectivoController.GetAnoLectivo();
        }

        /// <summary>
        /// A display group sent to the client, pairing a label with the discipline types it
        /// gathers.
        /// </summary>
        private class Grupo
        {
            /// <summary>
            /// Codigos para os Tipos Disciplinas
            /// 9 - Lingua Estrangeira Geral
            /// 2 - Lingua Estrangeira Geral
            /// 4 - Específica (b)
            /// 5 - Específica (c)
            /// 6 - Específica (d)
            /// 12 - Tecnologica
            /// </summary>
            public int[] TiposDisciplinaId { get; set; }
            public string Descricao { get; set; }

            /// <summary>
            /// The id array as text produced by ToCsv, for clients that read the ids as one string.
            /// </summary>
            public string TiposDisciplinas => this.TiposDisciplinaId.ToCsv();
        }

        /// <summary>
        /// The response for one course: its disciplines sorted by name, plus the groups that still
        /// have disciplines.
        /// </summary>
        private class Oferta
        {
            public List<DTODisciplinasSecundarioOferta> Disciplinas { get; set; }
            public List<Grupo> Grupos { get; set; }
        }
    }
}
