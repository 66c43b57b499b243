/*
 * Reports the active school year for a teaching type as JSON. Each of the three handled types uses
 * its own service to find the active year's key and its own DAL class to load that row. The row is
 * then copied into the shared nested AnoLectivo shape, and any other type yields an empty one.
 */
using ConsultaAlunos.Models;
using InovarServices.Enumeracoes;
using InovarServices.EnsinoBasico;
using InovarDal.DALIDENT;
using InovarProfissionalDAL.DAL;
using InovarRecorrenteDAL.DAL;
using RecorrenteService.Services;
using Nancy.ModelBinding;
using Nancy;
using Nancy.Validation;

namespace ConsultaAlunos.Controllers.Entidade
{
    public class AnoLectivoController : SecureNancyModule
    {
        public AnoLectivoController()
        {
            this.Get["api/entidade/anolectivo/{tipoEnsino:int}"] = p =>
            {
                // The route value passes through int before the enum cast, so unknown numbers
                // reach the final else branch.
                TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;
                return Response.AsJson(this.GetAnoLectivoActivo(tipoEnsino));
            };
        }

        /// <summary>
        /// Inside this class the bare name AnoLectivo means the nested class, so every DAL type is
        /// written fully qualified.
        /// </summary>
        internal AnoLectivo GetAnoLectivoActivo(TiposEnsino tipoEnsino)
        {

            if (tipoEnsino == TiposEnsino.Regular)
            {
                InovarServices.EnsinoBasico.AnoLectivoService AnoLectivoService = new InovarServices.EnsinoBasico.AnoLectivoService();
                int pkAnoLectivo = AnoLectivoService.DaPKAnoLectivoActivo((int)TiposEnsino.Regular);
                InovarDal.DALIDENT.AnoLectivo AnoLectivo = new InovarDal.DALIDENT.AnoLectivo(pkAnoLectivo);
                return new AnoLectivo()
                {
                    Id = pkAnoLectivo,
                    Ano = AnoLectivo.Ano,
                    Descricao = AnoLectivo.AnoLectivoX
                };

            }
            else if (tipoEnsino == TiposEnsino.Profissional)
            {
                InovarProfissionalDAL.DAL.AnoLectivoService AnoLectivoService = new InovarProfissionalDAL.DAL.AnoLectivoService();
                int pkAnoLectivo = AnoLectivoService.DaPKAnoLectivoActivo((int)TiposEnsino.Regular);
                InovarProfissionalDAL.DAL.AnoLectivo AnoLectivo = new InovarProfissionalDAL.DAL.AnoLectivo(pkAnoLectivo);
                return new AnoLectivo()
                {
                    Id = pkAnoLectivo,
                    Ano = (int)AnoLectivo.Ano,
                    Descricao = AnoLectivo.AnoLectivoX
                };
            }
            else if (tipoEnsino == TiposEnsino.Recorrente)
            {
                RecorrenteService.Services.AnoLectivoService AnoLectivoService = new RecorrenteService.Services.AnoLectivoService();
                int pkAnoLectivo = AnoLectivoService.DaPKAnoLectivoActivo((int)TiposEnsino.Regular);
                InovarRecorrenteDAL.DAL.AnoLectivo AnoLectivo = new InovarRecorrenteDAL.DAL.AnoLectivo(pkAnoLectivo);
                return new AnoLectivo()
                {
                    Id = pkAnoLectivo,
                    Ano = (int)AnoLectivo.Ano,
                    Descricao = AnoLectivo.AnoLectivoX
                };
            }
            else
            {
                // Falls back to Id 0, Ano 0 and an empty Descricao.
                return new AnoLectivo();
            }
        }
        
        internal class AnoLectivo
        {
            public int Id { get; set; }
            public int Ano { get; set; }
            /// <summary>
            /// Defaults to an empty string so that a default-built result carries no null
            /// description.
            /// </summary>
            public string Descricao { get; set; } = "";
        }
    }
}
