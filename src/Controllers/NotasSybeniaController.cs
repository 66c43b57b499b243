/*
 * Serves two Nancy GET routes for the professional-course area. The first lists a turma's
 * published roteiros as id/description pairs. The second computes a student's per-period averages
 * of transversal-domain grades. For that, it resolves the student's turma, keeps only the
 * transversal domains of the course offer, and gathers the instrument descriptions those domains
 * carry in the semester criteria. It then splits the test records from TestesLoader into the three
 * period date ranges of the school year. Each instrument's grades are averaged per period and
 * returned as comma-decimal strings.
 */
using ConsultaAlunos.Models.Instrumentos;
using InovarDal.DALIDENT;
using InovarDal.IdentOrmModel.CriteriosSemestre;
using InovarMais.Core.Extensions;
using InovarProfissionalDAL.DAL;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.GLOBAL_.Profissional;
using InovarServices.Profissional;
using InovarServices.Semestres.Criterios;
using Nancy;
using System;
using System.Collections.Generic;
using System.Linq;
using Enumeracoes = InovarServices.Enumeracoes;
using MatriculaService = InovarServices.Consulta.MatriculaService;

namespace ConsultaAlunos.Controllers
{
    public class NotasSybeniaController : SecureNancyModule
    {
        public NotasSybeniaController()
        {
            // The {x:int} constraints make Nancy match only integer segments, so the dynamic
            // parameters convert cleanly to the int arguments of the private handlers.
            Get["api/compentencias/{matriculaId:int}"] = p => GetNotasSybenia(p.matriculaId);
            Get["api/roteiros/{turmaId:int}"] = p => GetRoteiros(p.turmaId);
        }

        /// <summary>
        /// Unpublished roteiros are skipped. Published ones are deduplicated by description text,
        /// so when several share the same discipline and module, only the first one loaded keeps
        /// its Pk_RoteiroSybenia in the result.
        /// </summary>
        private List<Tuple<int, string>> GetRoteiros(int turmaId)
        {
            List<Tuple<int, string>> res = new List<Tuple<int, string>>();
            var roteiros = new M_RoteiroMoitumCollection().Where(M_RoteiroMoitum.Columns.Fk_Turma, turmaId).Load();
            foreach (var roteiro in roteiros)
            {
                if (!roteiro.Publicado) continue;
                // The description is the discipline's full name and the module name joined by " »
                // ", e.g. "A » B". This text is the deduplication key below.
                string desc = new InovarProfissionalDAL.DAL.Disciplina(roteiro.Fk_Disciplina).NomeExtenso + " » " + ProfissionalModulosService.DaNomeDoModulo(roteiro.Fk_Modulo);
                if (res.Find((x) => { return x.Item2 == desc; }) == null)
                    res.Add(new Tuple<int, string>(roteiro.Pk_RoteiroSybenia, desc));
            }
            return res;
        }

        /// <summary>
        /// One result row per instrument description. A Media field stays null when that period has
        /// no non-empty grade for the instrument.
        /// </summary>
        private class MediaDominioTransvesal
        {
            public string Dominio { get; set; }
            public string Media1p { get; set; }
            public string Media2p { get; set; }
            public string Media3p { get; set; }
        }

        private List<MediaDominioTransvesal> GetNotasSybenia(int matriculaId)
        {
            // Without the professional subsystem the route answers with an empty list rather than
            // an error.
            if (!SubSistema.TemProfissional(false)) return new List<MediaDominioTransvesal>();

            MatriculaService vMatriculaService = new MatriculaService();
            TestesLoader vTestesLoader = new TestesLoader();
            Escalas escalas = new Escalas();
            Models.Instrumentos.Avaliacao avaliacao = new Models.Instrumentos.Avaliacao();
            List<MediaDominioTransvesal> res = new List<MediaDominioTransvesal>();

            MatriculaService.StudentDetail studentDetail = vMatriculaService.GetStudentDetails(matriculaId, Enumeracoes.TiposEnsino.Profissional);
            if (studentDetail.TurmaId == 0) return res; //atenção que se música pode não ter turma, nunca deve acontecer, no entanto deixou de ser obrigatório . -> msg ja existe no subsistema

            List<InstrumentoDeAvaliacaoSybenia> testes = vTestesLoader.LoadFromSessionForSybenia(matriculaId);
            Turma t = new Turma(studentDetail.TurmaId);
            var dominios = new DominiosService().GetDominios(t.NumeroOfertaCurso);
            dominios.RemoveAll(x => x.Transversal == false); //remover dominios específicos
            // Transversal domain ids, used twice: to filter the semester criteria domains and to
            // filter the student's test records.
            List<int> lIdDominios = dominios.Select(x => x.Pk_DominiosParaCriteriosProfissional).Distinct().ToList();
            var anos = InovarServices.Semestres.Criterios.Service.Get(t.NumeroOfertaCurso,0,1,InovarMais.Core.Shared.AppItem.Profissional);
            // Flattens the domains of every returned criteria entry, then drops all but the
            // transversal ones by IDDominio.
            List<DominiosCriteriosAvaliacaoSemestres> doms = anos.SelectMany(x => x.Dominios).ToList();
            doms.RemoveAll(x => lIdDominios.Contains(x.IDDominio) == false);
            // Instruments are distinct description strings, and they are matched to test records
            // by Descricao text below, not by id.
            var instrumentos = doms.SelectMany(x => x.Instrumentos).Select(x => x.Instrumento).Distinct();

            //criterios de avaliação
            List<DateTime> periodos = new AnoLectivoService().GetDatasPeriodos(t.AnoLectivo);
            // GetDatasPeriodos must return at least six dates laid out as start/end of period 1, 2
            // and 3. With fewer, these index reads throw ArgumentOutOfRangeException.
            var inicioP1 = periodos[0];
            var fimP1 = periodos[1];
            var inicioP2 = periodos[2];
            var fimP2 = periodos[3];
            var inicioP3 = periodos[4];
            var fimP3 = periodos[5];
            // dados de dominios
            List<InstrumentoDeAvaliacaoSybenia> avaliacoesDominios = testes.FindAll(x => lIdDominios.Contains(x.IdDominio));
            // A test dated outside all three ranges falls into no list and affects no average.
            List<InstrumentoDeAvaliacaoSybenia> avaliacoesP1 = avaliacoesDominios.FindAll(x => x.Data.IsBetween(inicioP1, fimP1));
            List<InstrumentoDeAvaliacaoSybenia> avaliacoesP2 = avaliacoesDominios.FindAll(x => x.Data.IsBetween(inicioP2, fimP2));
            List<InstrumentoDeAvaliacaoSybenia> avaliacoesP3 = avaliacoesDominios.FindAll(x => x.Data.IsBetween(inicioP3, fimP3));
            //cálculos

            foreach (var i in instrumentos)
            {
                // These Where queries are deferred and only run when ToList is called in the loops
                // below.
                var avalP1 = avaliacoesP1.Where(x => x.Descricao == i);
                var avalP2 = avaliacoesP2.Where(x => x.Descricao == i);
                var avalP3 = avaliacoesP3.Where(x => x.Descricao == i);
                List<double> lNotas1P = new List<double>();
                List<double> lNotas2P = new List<double>();
                List<double> lNotas3P = new List<double>();
                avalP1.ToList().ForEach(x =>
                {
                    // Empty grades are skipped, but a non-empty grade that fails to parse leaves d
                    // at 0 and is still counted. For example, "14" and "abc" average to 7. Parsing
                    // uses the current culture, so whether "14.5" or "14,5" reads as a fraction
                    // depends on the server culture.
                    if (!String.IsNullOrEmpty(x.Nota)){
                        double d = 0;
                        double.TryParse(x.Nota,out d);
                        lNotas1P.Add(d);
                    }
                });
                avalP2.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double d = 0;
                        double.TryParse(x.Nota, out d);
                        lNotas2P.Add(d);
                    }
                });
                avalP3.ToList().ForEach(x =>
                {
                    if (!String.IsNullOrEmpty(x.Nota))
                    {
                        double d = 0;
                        double.TryParse(x.Nota, out d);
                        lNotas3P.Add(d);
                    }
                });

                // Each instrument gets a row even when all three periods are empty, in which case
                // only Dominio is set.
                var med = new MediaDominioTransvesal();
                med.Dominio = i;
                // Example: grades 12 and 15.25 average 13.625, which rounds away from zero to
                // 13.63 and becomes "13,63". Any "." in the culture-formatted number is replaced
                // with ",".
                if (lNotas1P.Any()) med.Media1p = Math.Round(lNotas1P.Average(),2,MidpointRounding.AwayFromZero).ToString().Replace(".", ",");
                if (lNotas2P.Any()) med.Media2p = Math.Round(lNotas2P.Average(), 2, MidpointRounding.AwayFromZero).ToString().Replace(".", ",");
                if (lNotas3P.Any()) med.Media3p = Math.Round(lNotas3P.Average(), 2, MidpointRounding.AwayFromZero).ToString().Replace(".", ",");
                res.Add(med);
            }
            return res;
        }
    }
}
