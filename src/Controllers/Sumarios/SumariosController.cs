using ConsultaAlunos.Controllers.Aluno.Matricula;
using ConsultaAlunos.Controllers.Sumarios.Extensions;
using InovarMais.Core.Extensions;
using InovarProfissionalDAL.DAL;
using InovarServices;
using InovarServices.DTOConsultas;
using InovarServices.Enumeracoes;
using InovarServices.EnsinoBasico;
using InovarServices.Eventos;
using InovarServices.Security;
using Nancy;
using Nancy.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using MatriculaService = InovarServices.EnsinoBasico.MatriculaService;
using TurmaService = InovarProfissionalDAL.DAL.TurmaService;

namespace ConsultaAlunos.Controllers.Sumarios
{
    public class SumariosController : SecureNancyModule
    {
        private class SumariosPackage
        {
            public List<Sumario> Sumarios { get; set; }
            public string NextRequest { get; set; }
            public string RequestAbsences { get; set; }
        }

        class Sumario
        {
            public System.DateTime Data { get; set; }
            public string Tempo { get; set; }
            public string Assinaturas { get; set; }
            public int Numero { get; set; }
            public string Descricao { get; set; }
            public string Disciplina { get; set; }
            public List<Anexo> Anexos { get; set; }

            /// <summary>
            /// Dates are sent already formatted as zero-padded day, month and year for display.
            /// </summary>
            public string DataPrettyPrint { get { return Data.To_ddmmyyyy_ZeroPadded(); } }
        }

        class Anexo
        {
            public string Nome { get; set; }
            public string Descricao { get; set; }
            public string RequestAnexo { get; set; }
        }


        /// <summary>
        /// This is the row count used for the first page; a page can hold more so that days are not
        /// split.
        /// </summary>
        private const int DEFAULT_COUNT_LOAD = 15;

        public SumariosController() : base()
        {
            Get["api/sumarios/{matriculaId:int}/{tipoEnsino:int}/{disciplinaId:int}/{data:datetime}"] =
                p =>
                {
                    int matriculaId = p.matriculaId;
                    TiposEnsino tipoEnsino = ((TiposEnsino)(int)p.tipoEnsino);
                    int disciplinaId = p.disciplinaId;
                    System.DateTime data = p.data;

                    // Both checks run before any data is loaded; each throws instead of returning
                    // when access is denied.
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Sumarios, tipoEnsino);
                    AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);



                    return Response.AsJson(GetSumarios(matriculaId, tipoEnsino, disciplinaId, data), HttpStatusCode.OK);
                };

            Get["api/sumarios/{matriculaId:int}/{tipoEnsino:int}/{disciplinaId:int}/{data:datetime}/{dataMaxima:datetime}/{nRegistos:int}"] =
                p =>
                {
                    int matriculaId = p.matriculaId;
                    TiposEnsino tipoEnsino = ((TiposEnsino)(int)p.tipoEnsino);
                    int disciplinaId = p.disciplinaId;
                    System.DateTime data = p.data;
                    System.DateTime dataMaxima = p.dataMaxima;
                    int nRegistos = ((int)p.nRegistos);

                    // Paged requests carry dataMaxima and nRegistos in the URL, so the same access
                    // checks are needed again here.
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Sumarios, tipoEnsino);
                    AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);

                    return Response.AsJson(GetSumarios(matriculaId, tipoEnsino, disciplinaId, data, dataMaxima, nRegistos), HttpStatusCode.OK);
                };
        }

        private SumariosPackage GetSumarios(int matriculaId, TiposEnsino tipoEnsino, int disciplinaId, DateTime data)
        {
            // The first page works out its own date limit from the class settings, while later
            // pages take the limit from the URL.
            var maxDateToLoadOn = GetDataMaximaParaMostrarSumarios(matriculaId, tipoEnsino);
            return GetSumarios(matriculaId, tipoEnsino, disciplinaId, data, maxDateToLoadOn, DEFAULT_COUNT_LOAD);
        }

        private DateTime GetDataMaximaParaMostrarSumarios(int matriculaId, TiposEnsino tipoEnsino)
        {
            // Without the class setting for future summaries, nothing after the current moment is
            // returned.
            var maxDateToLoadOn = DateTime.Now;
            // If the teaching type is neither Basico nor Profissional, the class id stays 0 and is
            // still used to read the settings.
            int idTurma = 0;
            if (tipoEnsino == TiposEnsino.Basico)
            {
                idTurma = new MatriculaService().Get_PKTurma(matriculaId);
            }
            else if (tipoEnsino == TiposEnsino.Profissional)
            {
                idTurma = new TurmaService().DaIDTurmaPelaMatricula(matriculaId);
            }
            //Obter se está voice a mostrar todos os dias ou apenas até à data atual.
            var turma = new ConsultaAlunos.Models.Conf.Turma(idTurma, tipoEnsino);
            // When future summaries are allowed, the limit becomes the period's last date instead
            // of now.
            if (turma.Conf.MostraSumariosFuturos)
            {
                maxDateToLoadOn = turma.GetMaxDatePeriodo();
            }
            return maxDateToLoadOn;

        }

        private SumariosPackage GetSumarios(int matriculaId, TiposEnsino tipoEnsino, int disciplinaId, DateTime data, DateTime dataMaxima, int nRegistos)
        {
            //Get all the summaries of all disciplines the student has.
            var loader = new InovarServices.Consulta.SumariosLoader();

            //First we need to get the class

            var matriculaService = new InovarServices.Consulta.MatriculaService();
            var student = matriculaService.GetStudentDetails(matriculaId, tipoEnsino);



            var partialList = new List<InovarServices.DTOConsultas.Sumario>();
            // Summaries are loaded for the requested subject, then narrowed down in memory by the
            // filters below.
            partialList.AddRange(loader.LoadFrom(disciplinaId, student.TurmaId, matriculaId, tipoEnsino));

            //Get the disciplines we allow.
            var disciplinaController = new DisciplinasController();
            var disciplinas = disciplinaController.GetDisciplinas(matriculaId, tipoEnsino);

            // This is evaluated lazily and searched once for every summary checked in the subject
            // filter.
            var listaCombinadaDeDisciplina = disciplinas.Select(x => x.DisciplinaId);

            //When data is null, means load anywhere on the interval
            if (data.Year > 1900)
            {
                //This is here to filter the summaries we need to show. It filters by specified date.
                //This is here because we cannot know the index of the summary.
                partialList.RemoveAll(x => x.Data.Date != data.Date);
            }


            //This filter only allows summaries that were given before the max date.
            //example of use: if we only want to allow future summaries up to today.
            partialList.RemoveAll(x => x.Data.Date > dataMaxima.Date);

            //This filter removes summaries that are not from 
            partialList.RemoveAll(x => !listaCombinadaDeDisciplina.Contains(x.IdDisciplina));


            // Days are visited newest first, so each page goes back in time from dataMaxima.
            var filtered = new List<Sumario>();
            //Now we need to load all the days of summaries.
            //We need to make sure the daily summaries are not cut in the middle.
            foreach (var date in partialList.Select(x => x.Data).Distinct().OrderByDescending(x => x))
            {
                // The cap is checked only before a day is added, so a whole day is always kept
                // together; the page can pass nRegistos, e.g. 14 rows plus a day of 3 gives 17.
                if (filtered.Count >= nRegistos) break;
                //Get all summaries from that day.
                filtered.AddRange(partialList.Where(x => x.Data == date).Select(x => new Sumario()
                {
                    Assinaturas = x.Professor,
                    Data = x.Data,
                    Descricao = x.Texto,
                    Tempo = x.Tempo,
                    Numero = x.Numero,
                    Disciplina = x.Disciplina,
                    Anexos = x.Conteudos.Select(y => new Anexo()
                    {
                        Nome = y.Designacao,
                        Descricao = y.Descricao,
                        RequestAnexo = "api/sumarios/anexos/{0}/{1}/{2}".FormatWith(x.IdSumario, y.Id, (int)tipoEnsino)
                    }).ToList()
                }));
            }
            //Next request header
            string nextRequest = "";
            //Only if we've got any element.
            if (filtered.Count > 0 && partialList.Exists(x => x.Data < filtered.Min(y => y.Data)))
            {
                //Get the next request number, and add the new header.
                //We've got a set before it.
                var minDate = filtered.Min(y => y.Data);
                // Older pages are fetched by using the day before the oldest returned day as the
                // new maximum date, so no day repeats across pages, e.g. oldest 10/03 gives a next
                // maximum of 09/03.
                var endDate = minDate.AddDays(-1); //-1 Day
                // The original data value is kept in the link so a single-day filter still applies
                // on the next page.
                nextRequest = "api/sumarios/{0}/{1}/{2}/{3}/{4}/{5}".FormatWith(matriculaId, (int)tipoEnsino, disciplinaId, data.To_yyyymmdd_ZeroPadded(), endDate.To_yyyymmdd_ZeroPadded(), nRegistos);
            }

            // With no summaries both bounds stay at DateTime's default value, and the absences
            // link is still built from those values.
            var minDay = new DateTime();
            var maxDay = new DateTime();
            if (filtered.Count > 0)
            {
                minDay = filtered.Min(x => x.Data);
                maxDay = filtered.Max(x => x.Data);
            }

            // Within one day, rows are sorted by Tempo in descending string order.
            return new SumariosPackage()
            {
                Sumarios = filtered
                    .OrderByDescending(x => x.Data)
                    .ThenByDescending(x => x.Tempo)
                    .ToList(),
                NextRequest = nextRequest,
                RequestAbsences = "api/faltas/{0}/{1}/{2}/{3}/{4}/{5}".FormatWith(matriculaId, student.TurmaId, (int)tipoEnsino, 0,
                minDay.To_yyyymmdd_ZeroPadded(), maxDay.To_yyyymmdd_ZeroPadded())
            };



        }
    }
}
