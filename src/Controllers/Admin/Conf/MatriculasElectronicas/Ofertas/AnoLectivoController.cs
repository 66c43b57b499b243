/*
 * Returns, as text, the school year that electronic-enrolment offers apply to: the year after the
 * active one, joined to its successor by a slash.
 */
using InovarServices.Consulta;
using Nancy;

namespace ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.Ofertas
{
    public class AnoLectivoController : SecureNancyModule
    {
        private const string PARCIAL_LINK = "api/admin/conf/matriculasElectronicas/ofertas/anoLectivo";

        public AnoLectivoController()
        {
            Get[PARCIAL_LINK] = _ =>
            {
                var result = this.GetAnoLectivoTexto();
                return Response.AsJson(result).WithStatusCode(HttpStatusCode.OK);
            };
        }

        /// <summary>
        /// BasicoController and SecundarioController create this module and call this method, so
        /// the plus-one rule is shared. An active year of 7 gives 8.
        /// </summary>
        internal int GetAnoLectivo()
        {
            var service = new ConfMatriculasElectronicasService();
            return service.GetAnoLectivoActivo() + 1;
        }

        private string GetAnoLectivoTexto()
        {
            var ano = this.GetAnoLectivo();
            // An active year of 7 gives "8/9".
            return string.Join("/", ano, ano + 1);
        }
    }
}
