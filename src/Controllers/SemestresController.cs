/*
 * Serves two JSON endpoints describing how a class's school year is split into evaluation periods.
 * Both read the class's saved semester configuration through an extra-class-data service. Both
 * compare the class's academic year with the semester settings of school record 1, and fall back
 * to an annual layout when semesters don't apply. The first endpoint returns the organisation type
 * as an integer. The second builds the list of main periods, either three fixed terms or the
 * configured ones, optionally expanded into their intermediate sub-periods.
 */
using InovarDal.IdentOrmModel;
using InovarDal.IdentOrmModel.Organizacao;
using InovarServices.Enumeracoes;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ConsultaAlunos.Controllers
{
    public class SemestresController : SecureNancyModule
    {
        /// <summary>
        /// Shape serialised per period: Id is the configured period id (1 to 3 in the fallback),
        /// and numPeriodo the classic term number the period belongs to.
        /// </summary>
        class PeriodoInfo
        {
            public int numPeriodo { get; set; }
            public int Id { get; set; }

            public string Designacao { get; set; }
        }

        public SemestresController()
        {
            Get["api/turmas/config/tipoOrganizacao/{turmaId:int}"] = p =>
            {
                var result = GetTipologiaTurma((int)p.turmaId);
                // The enum is cast to int so the client receives its numeric value, not its name.
                return Response.AsJson((int)result);
            };

            Get["api/turmas/config/periodosPrincipais/{turmaId:int}/{intercalar}/{tipoEnsino:int}"] = p =>
            {
                // intercalar is cast straight from the route segment, and tipoEnsino arrives as
                // the integer value of TiposEnsino.
                var result = GetPeriodosPrincipais((int)p.turmaId, (bool)p.intercalar, (TiposEnsino)p.tipoEnsino);
                return Response.AsJson(result);
            };
        }

        /// <summary>
        /// Returns Anual when school 1 doesn't use semesters, when the class year precedes
        /// AnoInicialSemestres, or when no organisation is saved for the class; otherwise it
        /// returns the stored organisation's Tipo. The regular-education Turma is read whatever the
        /// teaching type.
        /// </summary>
        TipoOrganizacao GetTipologiaTurma(int turmaId)
        {
            InovarServices.IDadosExtraTurmaService service = new InovarServices.DadosExtraTurmaService();
            var config = service.Get<InovarDal.DataStructRegular.ConfigTurmaAvaliacaoSemestres>(turmaId);

            int turmaAnoLetivo = new InovarDal.DALENSINOBASICO.Turma(turmaId).AnoLectivo;
            var escola = new InovarDal.DALIDENT.Escola(1);

            if (!escola.UsaSemestres || (escola.UsaSemestres && turmaAnoLetivo < escola.AnoInicialSemestres))
                return TipoOrganizacao.Anual;

            if (config == null || config.IdOrganizacao <= 0)
                return TipoOrganizacao.Anual;

            return InovarDal.DataAcessFactorys.OrganizacaoFactory.GetById(config.IdOrganizacao).Tipo;
        }

        List<PeriodoInfo> GetPeriodosPrincipais(int turmaId, bool intercalar, TiposEnsino tipoEnsino)
        {
            var list = new List<PeriodoInfo>();
            var isAngola = new AppInfoController().GetIsAngola();

            // Profissional classes read their configuration through the professional app's
            // service; every other teaching type goes through the Cantina one.
            InovarMais.Core.Shared.AppItem appItem = InovarMais.Core.Shared.AppItem.Cantina;

            if (tipoEnsino == TiposEnsino.Profissional)
            {
                appItem = InovarMais.Core.Shared.AppItem.IINovaProfissional;
            }

            var dadosExtraTurmaService = InovarServices.DadosExtraTurmaFactory.GetService(appItem);

            var config = dadosExtraTurmaService.Get<InovarDal.DataStructRegular.ConfigTurmaAvaliacaoSemestres>(turmaId);

            int turmaAnoLetivo = 0;

            if (tipoEnsino == TiposEnsino.Profissional)
            {
                turmaAnoLetivo = new InovarProfissionalDAL.DAL.Turma(turmaId).AnoLectivo;
            }

            if (tipoEnsino == TiposEnsino.Regular)
            {
                turmaAnoLetivo = new InovarDal.DALENSINOBASICO.Turma(turmaId).AnoLectivo;
            }
           
            var escola = new InovarDal.DALIDENT.Escola(1);

            // Falls back to three fixed terms when the school has no semesters, the class's year
            // predates AnoInicialSemestres, or the class has no saved configuration (no organisation). A tipoEnsino
            // other than Profissional or Regular leaves turmaAnoLetivo at 0, which is below any
            // positive start year.
            if (!escola.UsaSemestres || (escola.UsaSemestres && turmaAnoLetivo < escola.AnoInicialSemestres) || config == null || config.IdOrganizacao <= 0)
            {
                // Angola labels terms "Trimestre" and other deployments use "Período"; with
                // intercalar both gain " Intercalar", so the second entry reads "2.º Período
                // Intercalar".
                var inter = "Trimestre";
                var reg = "Período";

                if (intercalar)
                {
                    inter += " Intercalar";
                    reg += " Intercalar";
                }

                list.Add(new PeriodoInfo()
                {
                    Id = 1,
                    Designacao = "1.º " + (isAngola ? inter : reg),
                    numPeriodo = 1
                });

                list.Add(new PeriodoInfo()
                {
                    Id = 2,
                    Designacao = "2.º " + (isAngola ? inter : reg),
                    numPeriodo = 2
                });

                list.Add(new PeriodoInfo()
                {
                    Id = 3,
                    Designacao = "3.º " + (isAngola ? inter : reg),
                    numPeriodo = 3
                });

                return list;
            }

            if (intercalar)
            {
                // Each non-intermediate period acts as a parent; its intermediate children are the
                // periods whose IdOrganizacaoPeriodoBase equals its Id.
                foreach(var item in config.Periodos)
                {
                    if (!item.Intercalar)
                    {
                        // Fim.Year > 1900 drops children without a real end date. Ordering by Fim
                        // makes the numbering chronological: children ending in November and
                        // January become "1.ª Intercalar" and "2.ª Intercalar".
                        var periodosFilhos = config
                            .Periodos
                            .FindAll(x => x.IdOrganizacaoPeriodoBase == item.Id && x.Fim.Year > 1900)
                            .OrderBy(x => x.Fim);

                        // Numbering restarts at 1 for every parent period.
                        int indice = 1;

                        foreach(var parcial in periodosFilhos)
                        {
                            // Each child keeps its own Id but takes the parent's PeriodoClassico
                            // and name in parentheses.
                            list.Add(new PeriodoInfo()
                            {
                                Id = parcial.Id,
                                Designacao = indice.ToString() + ".ª Intercalar" + " (" + item.Designacao+")",
                                numPeriodo = item.PeriodoClassico
                            });

                            indice++;
                        }
                    }
                }
            } else
            {
                // Without intercalar, only main periods are returned, in configuration order and
                // under their own names.
                foreach(var item in config.Periodos.Where(x => !x.Intercalar))
                {
                    list.Add(new PeriodoInfo()
                    {
                        Id = item.Id,
                        Designacao = item.Designacao,
                        numPeriodo = item.PeriodoClassico
                    });
                }
            }

            return list;
        }
    }
}
