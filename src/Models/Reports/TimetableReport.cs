/*
 * Builds a one-week timetable PDF for an enrolment. Events for the week are loaded per teaching
 * type (professional, recurrent or basic), and the class name and class director are filled in.
 * The events' distinct time slots become rows of a grid, with blank rows inserted for long gaps.
 * Weekdays Monday to Saturday become columns. Each event is placed in the cell matching its
 * weekday and exact start/end times. Subjects that appear in the loaded schedule are listed with
 * their teachers, and the whole form is rendered through CS14.
 */
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Extensions.Linq;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.Enumeracoes;
using InovarServices.EnsinoBasico;
using InovarProfissionalDAL.DAL;
using Relatorios.Common.SubProfessoresDisciplinas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using static InovarServices.Consulta.MatriculaService;
using InovarMais.Core.Extensions;
using MatriculaService = InovarServices.Consulta.MatriculaService;

namespace ConsultaAlunos.Models.Reports
{
    class TimetableReport
    {
        /// <summary>
        /// Gap in minutes between consecutive slots at or above which `ConstroiListaTempos` inserts
        /// an empty slot row.
        /// </summary>
        const int INTERVALO_MIN_PARA_FAZER_REGISTO_VAZIO_NO_HORARIO = 30;

        public byte[] Get(int matriculaId, TiposEnsino tipoEnsino, DateTime dataSemana)
        {
            var horario = new List<Evento>();
            var agendaLoader = new AgendaLoader();
            var matriculaService = new MatriculaService();

            // The full week including weekend days is used, so its earliest and latest dates bound
            // the event loading below.
            var diasDaSemana = dataSemana.GetWeekDates(onlyWeekdays: false);

            var matricula = matriculaService.GetStudentDetails(matriculaId, tipoEnsino);

            var aluno = new InovarDal.DALIDENT.IdentAluno(matricula.AlunoId);

            var form = new Relatorios.Alunos.EB067_HLT_PR.Formula();
            form.FromConsulta = true;
            form.NumProcesso = aluno.NumeroProcesso;
            form.Nome = aluno.Nome;

            // Only these three teaching types load events and set `Turma`; any other value leaves
            // `horario` empty and `Turma` and `DiretorTurma` unset.
            switch (tipoEnsino)
            {
                case TiposEnsino.Profissional:
                    horario = agendaLoader.LoadAgendaComHorarioProfissional(matriculaId, dataInicio: diasDaSemana.Min().Date, dataFim: diasDaSemana.Max().Date);

                    var turmaSrvPro = new InovarProfissionalDAL.DAL.TurmaService();
                    var configPro = new Configuracao(Configuracao.Columns.Fk_Escola, 1);
                    form.Turma = turmaSrvPro.DaNomeDaTurma(matricula.TurmaId, configPro.AnoCurricular123);
                    var directorTurmaPro = turmaSrvPro.DaDadosDirectorTurma(matricula.TurmaId).FirstOrDefault();
                    if (directorTurmaPro != null)
                    {
                        var docente = new InovarDal.DALIDENT.Professor(directorTurmaPro.PK_Professor);
                        var nome = docente.NomeReduzido;
                        // The short teacher name is preferred; the full name is used when the
                        // short one is null or empty. The same fallback is repeated in each
                        // branch.
                        if (string.IsNullOrEmpty(nome)) nome = docente.Nome;
                        form.DiretorTurma = nome;
                    }
                    break;
                case TiposEnsino.Recorrente:
                    horario = agendaLoader.LoadAgendaComHorarioRecorrente(matriculaId, dataInicio: diasDaSemana.Min().Date, dataFim: diasDaSemana.Max().Date);
                    var turmaSrvRec = new RecorrenteService.Services.TurmaService();

                    var directorTurmaRec = turmaSrvRec.DaDadosDirectorTurma(matricula.TurmaId).FirstOrDefault();
                    if (directorTurmaRec != null)
                    {
                        var docente = new InovarDal.DALIDENT.Professor(directorTurmaRec.PK_Professor);
                        var nome = docente.NomeReduzido;
                        if (string.IsNullOrEmpty(nome)) nome = docente.Nome;
                        form.DiretorTurma = nome;
                    }

                    form.Turma = turmaSrvRec.DaNomeDaTurma(matricula.TurmaId);
                    break;
                case TiposEnsino.Basico:
                    horario = agendaLoader.LoadAgendaComHorarioRegular(matriculaId, dataInicio: diasDaSemana.Min().Date, dataFim: diasDaSemana.Max().Date);

                    var turmaSrv = new InovarServices.EnsinoBasico.TurmaService();

                    // The basic-education service returns a single director object rather than a
                    // list, so no `FirstOrDefault` is needed here.
                    var directorTurmaEB = turmaSrv.DaDadosDirectorTurma(matricula.TurmaId);

                    if (directorTurmaEB != null)
                    {
                        var docente = new InovarDal.DALIDENT.Professor(directorTurmaEB.PK_Professor);
                        var nome = docente.NomeReduzido;
                        if (string.IsNullOrEmpty(nome)) nome = docente.Nome;
                        form.DiretorTurma = nome;
                    }

                    form.Turma = turmaSrv.DaNomeTurmaComAno(matricula.TurmaId, true);
                    break;
            }

            // Slots are built from the still-unfiltered list; `ConstroiListaTempos` skips
            // placeholder events itself.
            var dictHorarios = ConstroiListaTempos(horario);

            //tira os registros vazios do horario
            horario.RemoveAll(x => x.Data.Year <= 1900);
            // Slots whose start or end text is empty cannot be matched to events, so they are
            // dropped before the grid is created.
            dictHorarios.RemoveAll(x => x.HoraInicio.NullOrEmpty() || x.HoraTermo.NullOrEmpty());

            using (var matriz = ListarGrelhaComTempos(dictHorarios))
            {
                var eventos = new Dictionary<Tuple<int, int>, List<Evento>>();

                // `DayOfWeek` runs Sunday = 0 to Saturday = 6. Skipping Sunday leaves 1–6, which
                // are exactly the grid's column indexes: Monday goes to column 1
                // (Disciplina_2feira) and Saturday to column 6. Column 0 holds the hours.
                foreach (var weekDay in Enum.GetValues(typeof(DayOfWeek))) //gera a matriz do horario
                {
                    if ((DayOfWeek)weekDay == DayOfWeek.Sunday) continue;

                    var eventosDia = horario.Where(x => x.Data.DayOfWeek == (DayOfWeek)weekDay);
                    foreach (var evento in eventosDia)
                    {
                        // An event's row is the index of the slot whose start and end text equal
                        // the event's own times formatted the same way. This relies on both sides
                        // using the same culture's short time format.
                        var indx = dictHorarios.FindIndex(x => x.HoraInicio == evento.DataInicio.ToShortTimeString() && x.HoraTermo == evento.DataTermo.ToShortTimeString());
                        // The key is (column, row); several events with the same weekday and slot
                        // share one list and end up in one cell.
                        var pos = Tuple.Create((int)weekDay, indx);
                        if (!eventos.ContainsKey(pos)) eventos[pos] = new List<Evento>();
                        List<Evento> colEventos = eventos[pos];
                        colEventos.Add(evento);
                        eventos[pos] = colEventos;
                    }
                }

                foreach (var evento in eventos)
                {
                    // `Item2` is the row (slot index) and `Item1` the column (weekday number).
                    matriz.Rows[evento.Key.Item2][evento.Key.Item1] = ListarEventoParaCelula(evento.Value);
                }

                matriz.AcceptChanges();
                // Saturday is dropped only for the header's date range; Saturday events have
                // already been placed in the grid.
                diasDaSemana.RemoveAll(x => x.DayOfWeek == DayOfWeek.Saturday);

                form.DataXToY = $"{diasDaSemana.Min().To_ddmmyyyy_ZeroPadded()} - {diasDaSemana.Max().To_ddmmyyyy_ZeroPadded()}";
                // The school year label is the stored start year followed by the next year,
                // separated by a slash.
                form.AnoLetivo = $"{matricula.AnoLectivo}/{matricula.AnoLectivo + 1}";
                form.Horario = matriz.ToTypedList<Relatorios.Common.SubHorario.DiaHorario>();

                var mas = matriculaService.GetDisciplinasMatricula(matriculaId, tipoEnsino);
                // Keeps only subjects whose name contains, as a substring, the subject of at least
                // one loaded event.
                mas.RemoveAll(x => !horario.Any(y => x.Disciplina.Contains(y.Disciplina)));
                // A subject's teachers are joined with line breaks into a single cell.
                form.ProfessoresDisciplinas = mas.Select(x => new DisciplinaProfessor { Disciplina = x.Disciplina, Professor = String.Join(Environment.NewLine, x.Professores.Values) }).ToList();
            }

            var relatorio = new i9.relatorios.consulta.CS14();
            relatorio.SetToReport(Relatorios.Common.SubHorario.Tipo.DiretorCursoEntidade, form, "Diretor(a) de turma");

            return relatorio.ToPDF();
        }

        /// <summary>
        /// constroi a lista dos tempos obtidos na lista de eventos recebida, e depois preenche os tempos em branco
        /// para facilitar o processamento do gride.
        /// o que ha a fazer ha preencher o intervalo entre quaisquer dois tempos com intervalos onde ha 30 ou mais minutos de diferença
        /// </summary>
        private List<Tempo> ConstroiListaTempos(List<Evento> horario)
        {
            // Placeholder events (year ≤ 1900) are excluded, and slots are ordered by start then
            // end time. `Distinct` relies on `Tempo` being a struct with value equality, so equal
            // start/end pairs from different days collapse into one slot.
            var tempos = horario
                    .Where(n => n.Data.Year > 1900)
                    .OrderBy(n => DateTime.Parse(n.DataInicio.ToShortTimeString()))
                    .ThenBy(n => DateTime.Parse(n.DataTermo.ToShortTimeString()))
                    .Select(n => new Tempo { HoraInicio = n.DataInicio.ToShortTimeString(), HoraTermo = n.DataTermo.ToShortTimeString() })
                    .Distinct().ToList();

            // The list is walked backwards so an insertion at `indx + 1` never shifts the entries
            // still to be visited. For example, slots 08:15–09:05 and 10:00–10:50 differ by 55
            // minutes, so 09:05–10:00 is inserted; a 20-minute gap is left as is.
            for (int indx = tempos.Count - 2; indx >= 0; indx--)
            {
                var tempoAtual = tempos[indx];
                var proximoTempo = tempos[indx + 1];

                // Both strings hold only a time, so the parsed values share the same date and the
                // subtraction yields just the minute gap. Overlapping slots give a negative value
                // and get no blank row.
                var diffMin = (DateTime.Parse(proximoTempo.HoraInicio) - DateTime.Parse(tempoAtual.HoraTermo)).TotalMinutes;

                if (diffMin >= INTERVALO_MIN_PARA_FAZER_REGISTO_VAZIO_NO_HORARIO)
                {
                    // cria um registo em branco
                    tempos.Insert(indx + 1, new Tempo
                    {
                        HoraInicio = tempoAtual.HoraTermo,
                        HoraTermo = proximoTempo.HoraInicio
                    });
                }
            }
            return tempos;
        }

        /// <summary>
        /// Creates one row per slot in the given order, with only the hours column filled. Row
        /// index therefore equals the slot's index in `dictHorarios`, which the cell placement
        /// depends on.
        /// </summary>
        private DataTable ListarGrelhaComTempos(IEnumerable<Tempo> tempos)
        {
            var table = new DataTable();

            table.Columns.Add("Horas", typeof(string));
            table.Columns.Add("Disciplina_2feira", typeof(string));
            table.Columns.Add("Disciplina_3feira", typeof(string));
            table.Columns.Add("Disciplina_4feira", typeof(string));
            table.Columns.Add("Disciplina_5feira", typeof(string));
            table.Columns.Add("Disciplina_6feira", typeof(string));
            table.Columns.Add("Disciplina_Sabado", typeof(string));

            table.AcceptChanges();

            foreach (var tempo in tempos)
            {
                table.Rows.Add($"{tempo.HoraInicio} - {tempo.HoraTermo}");
            }

            table.AcceptChanges();
            return table;
        }
        /// <summary>
        /// Builds the text for one cell. For each event it uses the abbreviated description when it
        /// is not blank, otherwise the full one. The teacher's short name is appended on a new line
        /// when the event asks for it. All values are HTML-encoded, and multiple events are
        /// separated by `&lt;br/&gt;`.
        /// </summary>
        private string ListarEventoParaCelula(IEnumerable<Evento> eventos)
        {
            return String.Join("<br/>", eventos.Select(x => 
                    (String.IsNullOrWhiteSpace(x.DescricaoAbreviada) ? System.Web.HttpUtility.HtmlEncode(x.Descricao) 
                    : System.Web.HttpUtility.HtmlEncode(x.DescricaoAbreviada))
                + (x._MostraNomeDocenteCelulaHorario ? $"{Environment.NewLine}{System.Web.HttpUtility.HtmlEncode(x._NomeReduzidoDocenteParaCelulaHorario)}" : "")
                ));

        }

        /// <summary>
        /// A value type, so two slots with equal start and end text compare equal in `Distinct`.
        /// </summary>
        struct Tempo
        {
            public string HoraInicio, HoraTermo;
        }
    }
}
