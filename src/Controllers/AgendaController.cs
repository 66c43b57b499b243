/*
 * Serves a student's agenda as JSON through Nancy routes. Each student route first checks that the
 * agenda menu is visible for the teaching type and that the current user may see the enrolment. It
 * then merges events from several sources: the agenda loader, evaluations (regular teaching only),
 * the annual activity plan fetched over HTTP, and institution schedule events. The full-year,
 * this-week and grouped views all reuse the same event building. The grouped views merge items
 * that share identical start and end times. A POST route sends a guardian message tied to an
 * enrolment.
 */
using ConsultaAlunos.Models;
using ConsultaAlunos.Models.PAA;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Shared;
using InovarServices;
using InovarServices.Consulta;
using ConsultaAlunos.Models.Conf;
using InovarServices.EnsinoBasico;
using InovarServices.Enumeracoes;
using InovarServices.Services;
using static InovarServices.UtilzadoresService;
using i9.Services.AtividadesExtra.Services;
using i9.Services.Responses;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;
using static InovarServices.Consulta.MatriculaService;
using MatriculaService = InovarServices.Consulta.MatriculaService;

namespace ConsultaAlunos.Controllers
{
    public class AgendaController : SecureNancyModule
    {
        /// <summary>
        /// Absence type codes treated as unjustifiable: GetDescricaoFaltas marks matching absence
        /// details with "*", and VerifyFaltasInjustificaveis flags any event that has one.
        /// </summary>
        int[] TiposFaltasInjustificaveis = new int[] { (int)TipoFalta.ParticipaçãoDisciplinar, (int)TipoFalta.FaltaMaterial, (int)TipoFalta.TrocaDeDisciplina, (int)TipoFalta.Outro };

        public AgendaController()
        {
            // Returns the most recent nRegistos events over the school year, newest first, as flat
            // records with a formatted date.
            Get["api/agendaProf/{matriculaId:int}/{tipoEnsino:int}/{nRegistos:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                TiposEnsino tipoEnsino = (TiposEnsino)p.tipoEnsino;
                int nRegistos = (int)p.nRegistos;

                // Neither check's result is used, so the route relies on these calls to stop the
                // request before any student data is loaded.
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Agenda, tipoEnsino);
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);


                return Response.AsJson(GetAgendaProf(matriculaId, tipoEnsino, nRegistos));
            };

            Get["api/agenda/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                TiposEnsino tipoEnsino = (TiposEnsino)p.tipoEnsino;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Agenda, tipoEnsino);
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return Response.AsJson(GetAgenda(matriculaId, tipoEnsino));
            };

            Get["api/agenda/semana/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                TiposEnsino tipoEnsino = (TiposEnsino)p.tipoEnsino;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Agenda, tipoEnsino);
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return Response.AsJson(GetAgendaDestaSemana(matriculaId, tipoEnsino));
            };

            Get["api/agenda/agrupada/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                TiposEnsino tipoEnsino = (TiposEnsino)p.tipoEnsino;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Agenda, tipoEnsino);
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return Response.AsJson(GetAgendaAgrupada(matriculaId, tipoEnsino));
            };

            Get["api/agenda/agrupada/semana/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = (int)p.matriculaId;
                TiposEnsino tipoEnsino = (TiposEnsino)p.tipoEnsino;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Agenda, tipoEnsino);
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return Response.AsJson(GetAgendaAgrupadaDestaSemana(matriculaId, tipoEnsino));
            };

            Post["api/agenda/enviar"] = p =>
            {
                // The body is bound to AgendaMensagem; the enrolment, student and teaching type
                // used for the checks below all come from the body rather than the route.
                AgendaMensagem AgendaMensagem = this.Bind();

                // When binding produces no object, the handler returns null instead of a JSON
                // response.
                if (AgendaMensagem == null) return null;

                UserIdentity user = (UserIdentity)Context.CurrentUser;
                string IP = LoginController.GetCallerIP(Context);

                // The sender must be allowed to act for the student and the enrolment named in the message body.
                AllowedStudent.ByIdAluno(AgendaMensagem.AlunoId, user);
                AllowedStudent.ByIdMatricula(AgendaMensagem.MatriculaId, user, AgendaMensagem.TipoEnsino);

                // The application is Inovar by default and ConsultaAlunos for professional
                // teaching, the same mapping GetAgenda uses to read the class messaging setting.
                AppItem tipoEE = AppItem.Inovar;

                if (AgendaMensagem.TipoEnsino == TiposEnsino.Profissional) tipoEE = AppItem.ConsultaAlunos;


                return Response.AsJson(HorarioMensagemEEService.EnviaMensagem(AgendaMensagem.Mensagem, AgendaMensagem.Id, AgendaMensagem.MatriculaId, AgendaMensagem.AlunoId, tipoEE, user.UserName, IP));

            };

            // Only reports menu visibility for the teaching type; it involves no student, so no
            // enrolment check is made.
            Get["api/agenda/mostrar/{tipoEnsino:int}"] = p =>
            {
                TiposEnsino tipoEnsino = (TiposEnsino)p.tipoEnsino;

                return MenuAuthorizer.IsVisible(MenuAuthorizer.Item.Agenda, tipoEnsino); 
            };
        }

        private List<RegistoAgenda> GetAgendaProf(int matriculaId, TiposEnsino tipoEnsino, int nRegistos)
        {
            AgendaLoader loadAgenda = new AgendaLoader();
            MatriculaService _matriculas = new MatriculaService();

            StudentDetail student = _matriculas.GetStudentDetails(matriculaId, tipoEnsino);
            // The class configuration supplies the window from Inicio1P to Fim3P that bounds every
            // source queried below.
            Turma CTurma = new Turma(student.TurmaId, tipoEnsino);

            List<Evento> eventos = new List<Evento>();

            // Teaching types other than Regular and Profissional leave eventos empty, so only
            // activity-plan and institution events are returned for them.
            switch (tipoEnsino)
            {
                case TiposEnsino.Regular:
                    eventos = loadAgenda.LoadAgendaRegular(matriculaId, CTurma.Conf.Inicio1P, CTurma.Conf.Fim3P);

                    var nonExamProcessor = new ProfessorService();
                    var dbEvls = nonExamProcessor.DaListaAvaliacoesAluno(matriculaId, CTurma.Conf.Inicio1P, CTurma.Conf.Fim3P);

                    // Professor ids are deduplicated so all names can be resolved in one lookup;
                    // with no evaluations an empty list is passed.
                    var allProfNames = dbEvls.Any() ? dbEvls.Distinct(x => x.Fk_Professor) : new List<int>();

                    var prfNamesHash = UtilService.HashNomesProfessores(allProfNames, true);

                    foreach (var evltn in dbEvls)
                    {
                        // A professor id missing from the name lookup falls back to an empty name
                        // rather than failing.
                        var pName = prfNamesHash.Try(evltn.Fk_Professor, "");

                        // Start and end times are built by parsing the zero-padded date text
                        // joined with the evaluation's hour text, so both must be parseable in the
                        // current culture.
                        eventos.Add(new Evento(
                            evltn.DataAvaliacao,
                            string.Join("-", evltn.HoraInicio, evltn.HoraTermo),
                            evltn.Nome_Disciplina,
                            pName,
                            "{0} ({1} - {2})".FormatWith(evltn.TipoAvaliacao, pName, evltn.Nome_Disciplina),
                            DateTime.Parse(evltn.DataAvaliacao.To_ddmmyyyy_ZeroPadded() + " " + evltn.HoraInicio),
                            DateTime.Parse(evltn.DataAvaliacao.To_ddmmyyyy_ZeroPadded() + " " + evltn.HoraTermo),
                            FonteAgenda.Avaliacoes,
                            evltn.Comentarios));
                    }
                    break;
                case TiposEnsino.Profissional:
                    eventos = loadAgenda.LoadAgendaPro(matriculaId, CTurma.Conf.Inicio1P, CTurma.Conf.Fim3P);
                    break;
            }

            List<StudentActivities> PAA = new List<StudentActivities>();

            // A failed activity-plan request is swallowed, leaving PAA empty so the agenda still
            // returns the other sources.
            try
            {
                PAA = Models.Request.Get<List<StudentActivities>>(AppItem.Main, string.Format("api/activities/{0}/{1}", student.Processo, student.AnoLectivo));
                if (PAA == null) PAA = new List<StudentActivities>();
            }
            catch
            {
            }

            foreach (StudentActivities studentActivities in PAA)
            {
                if (studentActivities.lDatas != null)
                {
                    foreach (StudentActivities.Data data in studentActivities.lDatas)
                    {
                        DateTime act_data = data.data.Date;
                        // Times are expected as "HH:MM": the first token is added as hours and the
                        // last as minutes, e.g. "14:30" gives the activity day plus 14 hours and
                        // 30 minutes.
                        string[] tokens_inicio = data.inicio.Split(':');
                        string[] tokens_fim = data.termo.Split(':');
                        // Activity-plan entries carry no discipline or professor and are tagged
                        // with the Avaliacoes source.
                        eventos.Add(new Evento(data.data, string.Format("{0}-{1}", data.inicio, data.termo), "", "", string.Format("{0} (Plano anual de atividades)", studentActivities.NomeAtividade), act_data.AddHours(Convert.ToDouble(tokens_inicio.First())).AddMinutes(Convert.ToDouble(tokens_inicio.Last())), act_data.AddHours(Convert.ToDouble(tokens_fim.First())).AddMinutes(Convert.ToDouble(tokens_fim.Last())), FonteAgenda.Avaliacoes));
                    }
                }
            }

            var eventosAE = i9.Services.AtividadesExtra.Services.HorarioService.GetHorarioAlunoConsulta(student.AnoLectivo, student.AlunoId, CTurma.Conf.Inicio1P, CTurma.Conf.Fim3P);
            // Institution events are added only when the call reports Ok and returns at least one
            // event.
            if (eventosAE.Ok && eventosAE.Value != null && eventosAE.Value.Any())
            {
                eventos.AddRange(eventosAE.Value);
            }

            // Sorting descending by Data before Take keeps the newest entries: nRegistos of 0
            // yields an empty list, and a value above the event count returns every event.
            return eventos.OrderByDescending(x => x.Data).Take(nRegistos).Select(x =>
            {
                RegistoAgenda cRegisto = new RegistoAgenda();

                cRegisto.RealDate = x.Data;
                // PrettyDate shows the date followed by the start and end times in short form,
                // e.g. "dd/mm/yyyy (10:00-11:00)" for a one-hour event.
                cRegisto.PrettyDate = x.Data.To_ddmmyyyy_ZeroPadded() + " (" + x.DataInicio.ToShortTimeString() + "-" + x.DataTermo.ToShortTimeString() + ")";
                cRegisto.Disciplina = x.Disciplina;
                cRegisto.Evento = x.Descricao;
                cRegisto.Professor = x.Professor;

                return cRegisto;
            }).ToList();
        }

        /// <summary>
        /// Full-year view: reads the class configuration and delegates to the ranged overload with
        /// Inicio1P to Fim3P.
        /// </summary>
        private List<Discriminada> GetAgenda(int matriculaId, TiposEnsino tipoEnsino)
        {
            MatriculaService _matriculas = new MatriculaService();
            StudentDetail student = _matriculas.GetStudentDetails(matriculaId, tipoEnsino);

            Turma CTurma = new Turma(student.TurmaId, tipoEnsino);

            return GetAgenda(matriculaId, tipoEnsino, CTurma.Conf.Inicio1P, CTurma.Conf.Fim3P);
        }

        /// <summary>
        /// Builds the itemised agenda for an arbitrary range; the weekly and grouped routes all end
        /// here.
        /// </summary>
        private List<Discriminada> GetAgenda(int matriculaId, TiposEnsino tipoEnsino, DateTime dataInicio, DateTime dataTermo)
        {
            AgendaLoader loadAgenda = new AgendaLoader();
            MatriculaService _matriculas = new MatriculaService();
            StudentDetail student = _matriculas.GetStudentDetails(matriculaId, tipoEnsino);

            List<Evento> eventos = new List<Evento>();

            AppItem tipoEE = AppItem.Inovar;
            if (tipoEnsino == TiposEnsino.Profissional) tipoEE = AppItem.ConsultaAlunos;

            // Whether attendance is shown is decided by the attendance menu's visibility, and the
            // loader receives it to decide what absence detail to include.
            bool mostraAssiduidade = MenuAuthorizer.MenuIsVisible(MenuAuthorizer.Item.Assiduidade, tipoEnsino);

            // The loader receives day-truncated bounds, while the institution schedule call
            // further down receives dataInicio and dataTermo unchanged.
            eventos = loadAgenda.LoadAgendaComHorario(matriculaId, dataInicio.Date, dataTermo.Date, tipoEnsino, mostraAssiduidade);

            List<StudentActivities> PAA = new List<StudentActivities>();

            try
            {
                PAA = Models.Request.Get<List<StudentActivities>>(AppItem.Main, string.Format("api/activities/{0}/{1}", student.Processo, student.AnoLectivo));
                if (PAA == null) PAA = new List<StudentActivities>();
            }
            catch
            {
            }

            // Computed once per request and copied onto every returned item.
            bool eePodeEnviarMensagensDocentes = GetEEPodeEnviarMensagensDocentes(student.TurmaId, tipoEE);

            foreach (StudentActivities studentActivities in PAA)
            {
                if (studentActivities.lDatas != null)
                {
                    foreach (StudentActivities.Data data in studentActivities.lDatas)
                    {
                        DateTime act_data = data.data.Date;
                        string[] tokens_inicio = data.inicio.Split(':');
                        string[] tokens_fim = data.termo.Split(':');
                        eventos.Add(new Evento(data.data, string.Format("{0}-{1}", data.inicio, data.termo), "", "", string.Format("{0} (Plano anual de atividades)", studentActivities.NomeAtividade), act_data.AddHours(Convert.ToDouble(tokens_inicio.First())).AddMinutes(Convert.ToDouble(tokens_inicio.Last())), act_data.AddHours(Convert.ToDouble(tokens_fim.First())).AddMinutes(Convert.ToDouble(tokens_fim.Last())), FonteAgenda.Avaliacoes));
                    }
                }
            }

            var ALUNO = ((UserIdentity)Context.CurrentUser).GetAluno(student.AlunoId);

            // True when any loaded event carries an absence detail whose Justificavel flag is set.
            var existeFaltaInjustificavel = eventos.Any(x => x.DetalheFaltas != null && x.DetalheFaltas.Any(z => z.Justificavel));

            // Requires such an absence, a student record for the current user, a user who is not
            // the student, and that record's podeJustificarFaltas flag; the single result is
            // applied to every item.
            var podeJustificarFaltas = existeFaltaInjustificavel && ALUNO != null && ALUNO.IsAluno == false && ALUNO.podeJustificarFaltas;

            // Eventos da instituição criados nas AE (Horario da Instituição)
            var eventosHorarioInstituicao = i9.Services.AtividadesExtra.Services.HorarioService.GetHorarioAlunoConsulta(student.AnoLectivo, student.AlunoId, dataInicio, dataTermo);
            // Institution events are appended after the absence check, so they never affect
            // podeJustificarFaltas.
            if (eventosHorarioInstituicao.Ok && eventosHorarioInstituicao.Value != null && eventosHorarioInstituicao.Value.Any())
            {
                eventos.AddRange(eventosHorarioInstituicao.Value);
            }

            // Inicio and Termo are relabelled as UTC with SpecifyKind, which changes only the kind
            // and leaves the clock value as loaded. Titulo prefers the abbreviated description
            // when it is not blank.
            return eventos.Select(x => new Discriminada
            {
                Id = x.IdHorario,
                Titulo = string.IsNullOrWhiteSpace(x.DescricaoAbreviada) ? x.Descricao : x.DescricaoAbreviada,
                Inicio = DateTime.SpecifyKind(x.DataInicio, DateTimeKind.Utc),
                Termo = DateTime.SpecifyKind(x.DataTermo, DateTimeKind.Utc),
                Fonte = x.Fonte,
                Informacao = x.Informacao,
                Disciplina = x.Disciplina,
                Professor = x._NomeReduzidoDocenteParaCelulaHorario,
                DetalheFaltas = x.DetalheFaltas,
                DescricaoFalta = GetDescricaoFaltas(x.DetalheFaltas),
                TipoFalta = x.TipoFaltaPrincipal,
                PodeJustificarFaltas = podeJustificarFaltas,
                TemFaltaInjustificavel = VerifyFaltasInjustificaveis(x.DetalheFaltas),
                EEPodeEnviarMensagensDocentes = eePodeEnviarMensagensDocentes
            }).ToList();
        }
        /// <summary>
        /// Reads the class SMS configuration from the given application; a missing configuration
        /// yields false.
        /// </summary>
        private bool GetEEPodeEnviarMensagensDocentes(int idTurma, AppItem app)
        {
            var cTurma = DadosExtraTurmaFactory.GetService(app).Get<InovarDal.DataStructRegular.ConfigTurmaSMS>(idTurma);

            return cTurma?.EEPodeEnviarMensagensDocentes ?? false;
        }
        /// <summary>
        /// Each detail becomes "- Descricao", with "*" for unjustifiable types, and entries are
        /// joined with "&lt;br /&gt;"; e.g. details A (type Outro) and B give "- A*&lt;br /&gt;-
        /// B". Null gives an empty string.
        /// </summary>
        private string GetDescricaoFaltas(List<DetalheFaltaParaCelulaHorario> DetalheFaltas)
        {
            if (DetalheFaltas != null)
                return string.Join("<br />", (from x in DetalheFaltas select $"- {x.Descricao}{(x.Tipo.IsIn(TiposFaltasInjustificaveis) ? "*" : "")}"));
            return "";
        }

        /// <summary>
        /// Null details count as having no unjustifiable absence.
        /// </summary>
        private bool VerifyFaltasInjustificaveis(List<DetalheFaltaParaCelulaHorario> DetalheFaltas)
        {
            return DetalheFaltas != null ? DetalheFaltas.Any(x => x.Tipo.IsIn(TiposFaltasInjustificaveis)) : false;
        }

        /// <summary>
        /// Groups items by identical start and end, compared through their second-precision text.
        /// For example, three items where two share a slot produce two groups, one holding two
        /// titles.
        /// </summary>
        private List<Agrupada> GetAgendaAgrupada(List<Discriminada> items)
        {
            Dictionary<string, Agrupada> agrupamentos = new Dictionary<string, Agrupada>();

            foreach (Discriminada c in items)
            {
                string key = string.Join("::", c.InicioPrettyPrint, c.TermoPrettyPrint);

                // Try returns the existing group for the key or a new one already holding this
                // item's values.
                Agrupada a = agrupamentos.Try(key, new Agrupada
                {
                    Inicio = c.Inicio,
                    Termo = c.Termo,
                    Titulo = new List<String> { c.Titulo },
                    Informacao = new List<string> { c.Informacao },
                    Fonte = new List<FonteAgenda> { c.Fonte }
                });

                // This check runs before the store below, so on a key's first occurrence it is
                // false and the item is not added twice.
                if (agrupamentos.ContainsKey(key))
                {
                    a.Titulo.Add(c.Titulo);
                    a.Informacao.Add(c.Informacao);
                    a.Fonte.Add(c.Fonte);
                }

                agrupamentos[key] = a;
            }

            return agrupamentos.Values.ToList();
        }

        private List<Agrupada> GetAgendaAgrupada(int matriculaId, TiposEnsino tipoEnsino)
        {
            return GetAgendaAgrupada(GetAgenda(matriculaId, tipoEnsino));
        }

        private List<Discriminada> GetAgendaDestaSemana(int matriculaId, TiposEnsino tipoEnsino)
        {
            // The smallest and largest dates returned by GetWeekDates for the current moment bound
            // the range passed to GetAgenda.
            List<DateTime> weekDates = DateTime.Now.GetWeekDates();
            return GetAgenda(matriculaId, tipoEnsino, weekDates.Min(), weekDates.Max());
        }

        private List<Agrupada> GetAgendaAgrupadaDestaSemana(int matriculaId, TiposEnsino tipoEnsino)
        {
            List<DateTime> weekDates = DateTime.Now.GetWeekDates();
            return GetAgendaAgrupada(GetAgenda(matriculaId, tipoEnsino, weekDates.Min(), weekDates.Max()));
        }

        /// <summary>
        /// Shared base for both views; the text forms of Inicio and Termo serve as the grouping
        /// key.
        /// </summary>
        class Agenda
        {
            public DateTime Inicio { get; set; }

            public DateTime Termo { get; set; }

            public string InicioPrettyPrint => Inicio.To_ddmmyyyyhhmmss();

            public string TermoPrettyPrint => Termo.To_ddmmyyyyhhmmss();
        }

        class Discriminada : Agenda
        {
            public int Id { get; set; }

            public string Titulo { get; set; }

            public string Informacao { get; set; }

            public FonteAgenda Fonte { get; set; }

            public string Disciplina { get; set; }

            public string Professor { get; set; }

            public bool TemFaltaInjustificavel { get; set; }

            /// <summary>
            /// Derived from DetalheFaltas rather than stored, so it is true only when the list is
            /// non-null and non-empty.
            /// </summary>
            public bool TemFalta { get { return DetalheFaltas != null && DetalheFaltas.Any(); } }

            public int TipoFalta { get; set; }
            public string DescricaoFalta { get; set; }

            public bool EEPodeEnviarMensagensDocentes { get; set; }

            public bool PodeJustificarFaltas { get; set; }

            /// <summary>
            /// Sending is offered only when messaging is enabled for the class, the item has a
            /// positive Id, it comes from the Horario source and it starts after the current time.
            /// </summary>
            public bool PodeEnviarInformacao => EEPodeEnviarMensagensDocentes && Id > 0 && Fonte == FonteAgenda.Horario && Inicio > DateTime.Now;

            /// <summary>
            /// Initialised empty, but GetAgenda assigns the event's list directly, which may be
            /// null; TemFalta and the helpers allow for that.
            /// </summary>
            public List<DetalheFaltaParaCelulaHorario> DetalheFaltas = new List<DetalheFaltaParaCelulaHorario>();
        }

        class Agrupada : Agenda
        {
            public List<string> Titulo { get; set; }

            public List<string> Informacao { get; set; }

            public List<FonteAgenda> Fonte { get; set; }
        }

        /// <summary>
        /// Request body for the send route; Id is forwarded to the messaging service alongside the
        /// message, enrolment and student.
        /// </summary>
        public class AgendaMensagem
        {
            public int Id { get; set; }
            public string Mensagem { get; set; }
            public int MatriculaId { get; set; }
            public int AlunoId { get; set; }
            public TiposEnsino TipoEnsino { get; set; }
        }
    }
}
