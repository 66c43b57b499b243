/*
 * Publishes which teaching types are available, as returned by
 * TipoEnsino.GetDisponibilidadeTiposEnsino, from a plain NancyModule with no authentication
 * checks.
 */
using InovarMais.Core;
using Nancy;
using ConsultaAlunos.Models;

namespace ConsultaAlunos.Controllers.Admin.Conf
{
    public class MenusPublicController : NancyModule
    {
        public MenusPublicController() : base()
        {
            Get["api/aluno/conf/menus/tipoEnsino"] = _ =>
                Response.AsJson(TipoEnsino.GetDisponibilidadeTiposEnsino());
        }
    }
}
