/*
 * Serves a student's grade-average statistics as JSON through one GET route that reads process,
 * class, period and teaching-type numbers from the path. The route runs an access check for the
 * current user on the process before any data is loaded. GetEstatistica then loads chart data for
 * the class's school year and copies the student, class and year averages and the subject names
 * into a private object. When the data should not or cannot be shown, it returns that object
 * empty.
 */
using Nancy;
using System;
using System.Collections.Generic;
using System.Linq;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.EnsinoBasico;
using InovarServices.Enumeracoes;
using InovarDal.DataStructRegular;
using i9.API.Core.Identity;

namespace ConsultaAlunos.Controllers
{
    public class EstatisticaController : SecureNancyModule
    {

        public EstatisticaController()
        {

            Get["api/estatistica/{processo:int}/{turmaId:int}/{periodo:int}/{tipoEnsino:int}"] = p =>
            {
                int processo = p.processo;
                int turmaId = p.turmaId;
                int periodo = p.periodo;
                // The path value is cast straight to the enum, so an unknown number is accepted
                // here and only fails the EnsinoBasico check later, giving an empty result.
                TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;

                // Runs before GetEstatistica, so no statistics are loaded until this check
                // returns.
                AllowedStudent.ByIdProcesso(processo, (UserIdentity)(object)Context.CurrentUser);

                var estatistica = GetEstatistica(processo, turmaId, periodo, tipoEnsino);

                return Response.AsJson(estatistica);
            };
        }

        private Estatistica GetEstatistica(int processo, int turmaId, int periodo, TiposEnsino tipoEnsino)
        {

            try
            {

                // Only basic education has statistics here; every other type gets an empty object,
                // not null.
                if (tipoEnsino != TiposEnsino.EnsinoBasico)
                    return new Estatistica();

                TurmaService turmaService = new TurmaService();
                DadosExtraTurmaService dadosExtraTurmaService = new DadosExtraTurmaService();
                EstatisticaLoader estatisticaLoader = new EstatisticaLoader();

                var configAvaliacao = ((IDadosExtraTurmaService)dadosExtraTurmaService).Get<ConfigTurmaAvaliacao>(turmaId);

                // Obter ano letivo da turma
                int anoLectivo = turmaService.Get_AnoLectivo(turmaId).Ano;

                NotasAluno estatisticaData = estatisticaLoader.GetGraficoNotas(anoLectivo, processo, periodo, tipoEnsino, turmaId);
                

                var lst = new Estatistica();

                var confTurma = new ConsultaAlunos.Models.Conf.Turma(turmaId, tipoEnsino);

                // The class configuration can hide scores for this period; this is checked after
                // the load, so the load still runs.
                if (!confTurma.CanShowScoresPeriodoClassico(periodo)) return lst;

                if (estatisticaData == null) return lst;

                lst.MediasAluno.AddRange(estatisticaData.DadosAluno.Medias);
                lst.MediasTurma.AddRange(estatisticaData.DadosTurma.Medias);
                lst.MediasAno.AddRange(estatisticaData.DadosAno.Medias);

                // Names and abbreviations are read by the same index, so DisciplinasAbreviaturas
                // needs at least as many entries as Disciplinas, in matching order.
                for (int i = 0; i < estatisticaData.Disciplinas.Count(); i++)
                {
                    lst.Disciplinas.Add(new Estatistica.Disciplina {Abreviatura = estatisticaData.DisciplinasAbreviaturas[i], Nome = estatisticaData.Disciplinas[i] });
                }

                return lst;
            }
            catch (OutOfMemoryException)
            {
                Negotiate.WithStatusCode((HttpStatusCode)507);
            }

            // Reached only through the out-of-memory catch, so this is the one path that returns
            // null instead of an object.
            return null;
            
        }

        /// <summary>
        /// The lists start empty, so the early returns still serialise as empty arrays.
        /// </summary>
        private class Estatistica
        {
            public List<double> MediasAluno { get; set; } = new List<double>();
            public List<double> MediasTurma {get; set; } = new List<double>();
            public List<double> MediasAno { get; set; } = new List<double>();
            public List<Disciplina> Disciplinas { get; set; } = new List<Disciplina>();

            public class Disciplina
            {
                public string Nome { get; set; } = "";
                public string Abreviatura { get; set; } = "";
            }
        }
    }


}
