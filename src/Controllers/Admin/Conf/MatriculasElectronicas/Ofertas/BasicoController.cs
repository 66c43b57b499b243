/*
 * Lists and saves basic-education discipline offers for the enrolment year, which it obtains from
 * AnoLectivoController as the active year plus one. GET returns the service's offer info for the
 * service's discipline list, sorted by discipline. POST passes the bound list to SaveListaOfertas
 * for the same year.
 */
using InovarServices.Consulta;
using InovarServices.DALDTOs;
using Nancy;
using Nancy.ModelBinding;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.Ofertas
{
    public class BasicoController : SecureNancyModule
    {
        private const string PARCIAL_LINK = "api/admin/conf/matriculasElectronicas/ofertas/basico";

        public BasicoController()
        {
            Get[PARCIAL_LINK] = _ =>
            {
                var result = this.GetOfertasBasico();
                return Response.AsJson(result).WithStatusCode(HttpStatusCode.OK);
            };

            Post[PARCIAL_LINK] = _ =>
            {
                var ofertas = this.Bind<List<DTODisciplinasOferta>>();
                var result = this.PostOfertasBasico(ofertas);
                return Response.AsJson(result).WithStatusCode(HttpStatusCode.OK);
            };
        }
        
        private List<DTODisciplinasOferta> GetOfertasBasico()
        {
            var service = new ConfMatriculasElectronicasService();
            
            // Recomputed on every call, so GET and POST target the same year only while the active
            // year is unchanged.
            int anoLectivo = this.GetAnoLectivo();
            var listaDisc = service.GetDisciplinasOferta();

            return service.GetInfoDisciplinasOferta(anoLectivo, listaDisc, true).OrderBy(x => x.Disciplina).ToList();
        }   

        private bool PostOfertasBasico(List<DTODisciplinasOferta> ofertas)
        {
            var service = new ConfMatriculasElectronicasService();

            // The bound list goes to the service as received, and the endpoint returns true once
            // the call completes.
            service.SaveListaOfertas(ofertas, this.GetAnoLectivo());
            return true;
        }

        /// <summary>
        /// Delegates to a new AnoLectivoController instance so the year rule is defined in one
        /// place.
        /// </summary>
        private int GetAnoLectivo()
        {
            var anoLectivoController = new AnoLectivoController();
            return anoLectivoController.GetAnoLectivo();
        }
    }
}
