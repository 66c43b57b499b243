/*
 * Offers two GET routes that return, as JSON, the URL of a basic-education daily record. One route
 * covers a whole enrolment and the other a single record within it. Both check the enrolment
 * against the current Auth user before building the URL.
 */
using ConsultaAlunos.Auxiliares;
using InovarDal.DALENSINOBASICO;
using InovarServices.Enumeracoes;
using Nancy;
using static ConsultaAlunos.Controllers.LoginController;

namespace ConsultaAlunos.Controllers
{
    public class RegistoDiarioController : SecureNancyModule
    {
        /// <summary> Devolve, em JSON, o URL do registo diário da matrícula indicada.</summary>
        public RegistoDiarioController()
        {
            Get["api/registodiario/url/{matriculaId:int}"] = p =>
            {
                int matriculaId = p.matriculaId;

                Auth auth = (Auth)Context.CurrentUser;
                // The teaching type is fixed to basic education here, unlike routes that take it
                // from the URL.
                AllowedStudent.ByIdMatricula(matriculaId, auth, TiposEnsino.Basico);

                string url = BlazorHelper.GetUrl_RegistoDiario(matriculaId, auth);

                return Response.AsJson(url);
            };

            // Devolve, em JSON, o URL de um registo diário concreto da matrícula indicada.
            Get["api/registodiario/url/{matriculaId:int}/{idRegisto:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                int idRegisto = p.idRegisto;

                Auth auth = (Auth)Context.CurrentUser;
                AllowedStudent.ByIdMatricula(matriculaId, auth, TiposEnsino.Basico);

                // The record number is passed to the same builder as an extra third argument,
                // which the other route leaves out.
                string url = BlazorHelper.GetUrl_RegistoDiario(matriculaId, auth, idRegisto);

                return Response.AsJson(url);
            };
        }
    }
}
