/*
 * Serves a student's weekly timetable as JSON through two GET routes. Both routes check that the
 * agenda menu is visible for the teaching type, then call GetHorario. GetHorario takes the Monday
 * and the Saturday from the dates that UtilService.DaDatasSemana returns, works out the school
 * year, and branches on the teaching type. The Profissional and Recorrente branches map the
 * loader's entries directly. The Secundario branch runs three raw SQL queries on the timetable
 * table (enrolled subjects, non-teaching activities and support groups), then labels and merges
 * the rows. Every result is sorted by start time and shaped by the nested Horario class.
 */
using InovarDal.DALENSINOBASICO;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InovarServices.EnsinoBasico;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using Nancy;
using SubSonic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbIdent = InovarDal.DALIDENT.DB;
using HorarioBd = InovarDal.DALIDENT.Horario;
using Sala = InovarDal.DALIDENT.Sala;
using UtilService = InovarServices.GLOBAL_.UtilService;

namespace ConsultaAlunos.Controllers
{
    /// <summary>
    /// A Nancy module whose base class is SecureNancyModule. It registers both routes in its
    /// constructor and keeps no state between requests.
    /// </summary>
    public class HorarioController : SecureNancyModule
    {
        public HorarioController()
        {
            // The route with an explicit date. The segments are bound by Nancy's int and datetime
            // constraints and then cast from the dynamic parameter bag.
            Get["api/horario/{turmaId:int}/{tipoEnsino:int}/{dataDaSemana:datetime}/{matriculaId:int}"] = p =>
            {
                var turmaId = (int)p.turmaId;
                var matriculaId = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var dataDaSemana = (DateTime)p.dataDaSemana;
                // Runs before any database work, so a request that fails this check issues no
                // queries.
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Agenda, tipoEnsino);
                return Response.AsJson(GetHorario(turmaId, tipoEnsino, dataDaSemana, matriculaId));
            };

            // The route without a date passes DateTime.Now, so it shows the current week.
            Get["api/horario/{turmaId:int}/{tipoEnsino:int}/{matriculaId:int}"] = p =>
            {
                var turmaId = (int)p.turmaId;
                var matriculaId = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Agenda, tipoEnsino);
                return Response.AsJson(GetHorario(turmaId, tipoEnsino, DateTime.Now, matriculaId));
            };

        }

        /// <summary>
        /// Returns an empty list for any teaching type other than Profissional, Recorrente and
        /// Secundario, because the switch has no default and result starts empty.
        /// </summary>
        private List<Horario> GetHorario(int turmaId, TiposEnsino tipoEnsino, DateTime dataDaSemana, int matriculaId)
        {
            // First throws InvalidOperationException if the returned dates contain no Monday or no
            // Saturday. Those two dates bound every range query below.
            var allDatesDaSemana = new UtilService().DaDatasSemana(dataDaSemana, false);

            var segunda = allDatesDaSemana.First(x => x.DayOfWeek == DayOfWeek.Monday);
            var sabado = allDatesDaSemana.First(x => x.DayOfWeek == DayOfWeek.Saturday);

            var horarioSvc = new InovarServices.Consulta.HorariosLoader();
            var svc = new HorariosService();

            // January to August belong to the school year that started the previous September. A
            // date in March of year Y gives Y−1, and a date in October of Y gives Y.
            var anoLectivo = dataDaSemana.Year;
            if (dataDaSemana.Month < 9)
                anoLectivo = dataDaSemana.Year - 1;

            var result = new List<Horario>();
            switch (tipoEnsino)
            {
                // Loads the enrolment only to reach its student id, then asks the loader for
                // Monday to Saturday of that school year. Room is left empty, and the hour strings
                // use the current culture's short time format.
                case TiposEnsino.Profissional:
                    var matriculaProf = new InovarProfissionalDAL.DAL.Matricula(matriculaId);
                    result = horarioSvc.DaListaHorarioAlunoProfissional(matriculaProf.Fk_Aluno, segunda, sabado, anoLectivo)
                    .Select(x => new Horario
                    {
                        DataInicio = x.DataInicio,
                        Celula = x.Celula,
                        DataTermo = x.DataTermo,
                        HoraInicio = x.DataInicio.ToShortTimeString(),
                        HoraFim = x.DataTermo.ToShortTimeString(),
                        Sala = "",
                        Dia = x.DataInicio.Date
                    }).ToList();
                    break;
                // Receives turmaId and the raw date rather than the Monday–Saturday bounds.
                // turmaId is read only by this branch.
                case TiposEnsino.Recorrente:
                    result = horarioSvc.DaListaHorarioRecorrente(turmaId, dataDaSemana)
                    .Select(x => new Horario
                    {
                        DataInicio = x.DataInicio,
                        Celula = x.Celula,
                        DataTermo = x.DataTermo,
                        HoraInicio = x.DataInicio.ToShortTimeString(),
                        HoraFim = x.DataTermo.ToShortTimeString(),
                        Sala = "",
                        Dia = x.DataInicio.Date
                    }).ToList();
                    break;
                case TiposEnsino.Secundario:
                    // Returns one DISTINCT row per class, subject, option group, discipline type
                    // and shift number across the enrolment's lines. Each row identifies one
                    // timetabled slot set.
                    var matricula = DB.Select("DISTINCT " + OfertaCurricular.Columns.Fk_Turma, MatrizCurricular.Columns.Fk_Disciplina,
                            MatrizCurricular.Columns.Fk_GrupoOpcaoDisciplinar,
                            CorrespondenciaTipoDisciplinasSecundario.Columns.Fk_TipoDisciplina,
                            OfertaTurno.Columns.Numero)
                        .From(LinhaMatricula.Schema)
                        .InnerJoin(OfertaTurno.Pk_OfertaTurnoColumn, LinhaMatricula.Fk_OfertaTurnoColumn)
                        .InnerJoin(OfertaCurricular.Pk_OfertaCurricularColumn, OfertaTurno.Fk_OfertaCurricularColumn)
                        .InnerJoin(MatrizCurricular.Pk_MatrizCurricularColumn, OfertaCurricular.Fk_MatrizCurricularColumn)
                        .InnerJoin(CorrespondenciaTipoDisciplinasSecundario.Fk_MatrizCurricularColumn, MatrizCurricular.Pk_MatrizCurricularColumn)
                        .Where(LinhaMatricula.Columns.Fk_Matricula).IsEqualTo(matriculaId)
                        .ExecuteDataSet()
                        .Tables[0];

                    // Each enrolment row becomes one parenthesised AND clause. Missing values fall
                    // back to 0 via Try. For example, class 12, subject 5, group 0, shift 1 and
                    // type 3 give (Fk_Turma = 12 AND Fk_Disciplina = 5 AND … = 0 AND NumeroTurno =
                    // 1 AND Fk_TipoDisciplina = 3).
                    var wheres = new List<string>();
                    foreach (DataRow row in matricula.Rows)
                    {
                        var tur = row.Try(OfertaCurricular.Columns.Fk_Turma, 0);
                        var disc = row.Try(MatrizCurricular.Columns.Fk_Disciplina, 0);
                        var gr = row.Try(MatrizCurricular.Columns.Fk_GrupoOpcaoDisciplinar, 0);
                        var tp = row.Try(CorrespondenciaTipoDisciplinasSecundario.Columns.Fk_TipoDisciplina, 0);
                        var no = row.Try(OfertaTurno.Columns.Numero, 0);

                        wheres.Add(
                            $"({HorarioBd.Columns.Fk_Turma} = {tur} " +
                            $"AND {HorarioBd.Columns.Fk_Disciplina} = {disc} " +
                            $"AND {HorarioBd.Columns.Fk_GrupoOpcaoDisciplinar} = {gr} " +
                            $"AND {HorarioBd.Columns.NumeroTurno} = {no} " +
                            $"AND {HorarioBd.Columns.Fk_TipoDisciplina} = {tp})");
                    }

                    // SubSonic builds only the SELECT with the room join. The WHERE is appended as
                    // text because it is an OR of several composite conditions.
                    var horarios = DbIdent.Select().From(HorarioBd.Schema)
                        .LeftOuterJoin(Sala.Pk_SalaColumn, HorarioBd.Fk_SalaColumn)
                        .BuildSqlStatement();

                    // With no enrolment rows the condition becomes 1 = 0, which keeps the SQL
                    // valid and returns no rows.
                    horarios += $" WHERE ({(wheres.Any() ? string.Join(" OR ", wheres) : "1 = 0")})";

                    // BETWEEN is inclusive, so slots on both Monday and Saturday are kept.
                    horarios += $" AND ({HorarioBd.Columns.Dia} BETWEEN '{segunda.ToSqlDate()}' AND '{sabado.ToSqlDate()}')";

                    var horariosTabelaDisciplinas = SQL.Q(BdItem.Ident, horarios);

                    // The enrolment is loaded to get the student id used by both the activity and
                    // support lookups.
                    var matriculaInfo = new Matricula(matriculaId);
                    // Matches activities of this school year whose AlunosInscritos text contains
                    // the student id wrapped in single quotes.
                    var atividadesNaoLectivas = DB.Select().From(ProfessorActividadesNaoLectiva.Schema)
                        .Where(ProfessorActividadesNaoLectiva.Columns.AnoLectivo).IsEqualTo(anoLectivo)
                        .And(ProfessorActividadesNaoLectiva.Columns.AlunosInscritos).Like("%'" + matriculaInfo.Fk_Aluno + "'%")
                        .ExecuteAsCollection<ProfessorActividadesNaoLectivaCollection>().GetList();

                    var horariosAtividades = DbIdent.Select().From(HorarioBd.Schema)
                        .LeftOuterJoin(Sala.Pk_SalaColumn, HorarioBd.Fk_SalaColumn)
                        .BuildSqlStatement();

                    // An empty activity list yields IN (NULL), which matches nothing but keeps the
                    // statement well formed.
                    horariosAtividades += $" WHERE {HorarioBd.Columns.Fk_ProfessorActividadeNaoLectiva} IN ({(atividadesNaoLectivas.Any() ? string.Join(",", atividadesNaoLectivas.Select(x => x.Pk_ProfessorActividadeNaoLectiva)) : "NULL")})";

                    horariosAtividades += $" AND ({HorarioBd.Columns.Dia} BETWEEN '{segunda.ToSqlDate()}' AND '{sabado.ToSqlDate()}')";

                    var horariostabelaAtividades = SQL.Q(BdItem.Ident, horariosAtividades);

                    // Support records for the student in this school year. Their distinct Grupo
                    // values select the support timetable rows.
                    var fichasApoio = DB.Select().From(FichaApoio.Schema).Where(FichaApoio.Columns.Fk_Aluno).IsEqualTo(matriculaInfo.Fk_Aluno).And(FichaApoio.Columns.AnoLectivo)
                        .IsEqualTo(anoLectivo).ExecuteAsCollection<FichaApoioCollection>().GetList();

                    var gruposApoio = fichasApoio.Select(x => x.Grupo).Distinct();

                    var horariosApoio = DbIdent.Select().From(HorarioBd.Schema)
                        .LeftOuterJoin(Sala.Pk_SalaColumn, HorarioBd.Fk_SalaColumn)
                        .BuildSqlStatement();
                    // Each group is quoted with embedded quotes doubled, and a null group becomes
                    // an empty string. No groups yields IN (NULL).
                    horariosApoio += $" WHERE {HorarioBd.Columns.GrupoApoio} IN ({(gruposApoio.Any() ? String.Join(",", gruposApoio.Select(g => "'" + (g ?? "").Replace("'", "''") + "'")) : "NULL")})";
                    horariosApoio += $" AND ({HorarioBd.Columns.Dia} BETWEEN '{segunda.ToSqlDate()}' AND '{sabado.ToSqlDate()}')";
                    var horariostabelaApoio = SQL.Q(BdItem.Ident, horariosApoio);

                    // Subject ids come from both the subject and the support tables, so one load
                    // can label both loops. Activity rows are labelled from activities instead.
                    var disciplinasIds = horariosTabelaDisciplinas.Distinct(HorarioBd.Columns.Fk_Disciplina).ToList();
                    disciplinasIds.AddRange(horariostabelaApoio.Distinct(HorarioBd.Columns.Fk_Disciplina));

                    // A single IN query loads every subject needed.
                    var disciplinas = new DisciplinaCollection().Where(Disciplina.Columns.Pk_Disciplina, Comparison.In, disciplinasIds).Load()
                        .GetList();

                    // Each row's start and end are built by formatting Dia with
                    // To_ddmmyyyy_ZeroPadded, appending the stored time text and calling
                    // DateTime.Parse under the current culture. A missing Dia uses the fallback
                    // DateTime.
                    foreach (DataRow row in horariosTabelaDisciplinas.Rows)
                    {
                        var ht = new Horario();
                        ht.DataInicio = DateTime.Parse($"{row.Try(HorarioBd.Columns.Dia, new DateTime(1900, 1, 1)).To_ddmmyyyy_ZeroPadded()} {row.Try(HorarioBd.Columns.HoraInicio)}");
                        ht.DataTermo = DateTime.Parse($"{row.Try(HorarioBd.Columns.Dia, new DateTime(1900, 1, 1)).To_ddmmyyyy_ZeroPadded()} {row.Try(HorarioBd.Columns.HoraTermo)}");
                        ht.HoraInicio = row.Try(HorarioBd.Columns.HoraInicio);
                        ht.HoraFim = row.Try(HorarioBd.Columns.HoraTermo);
                        ht.Sala = row.Try(Sala.Columns.Abreviatura);
                        ht.Dia = row.Try(HorarioBd.Columns.Dia, new DateTime(1900, 1, 1));
                        var dbDisciplina = disciplinas.Find(x => x.Pk_Disciplina == row.Try(HorarioBd.Columns.Fk_Disciplina, 0));
                        // The cell label is the subject's short name followed by the room
                        // abbreviation in parentheses, such as "Mat (S12)".
                        ht.Celula = $"{dbDisciplina.NomeReduzido} ({ht.Sala})";
                        result.Add(ht);
                    }
                    foreach (DataRow row in horariostabelaAtividades.Rows)
                    {
                        var ht = new Horario();
                        ht.DataInicio = DateTime.Parse($"{row.Try(HorarioBd.Columns.Dia, new DateTime(1900, 1, 1)).To_ddmmyyyy_ZeroPadded()} {row.Try(HorarioBd.Columns.HoraInicio)}");
                        ht.DataTermo = DateTime.Parse($"{row.Try(HorarioBd.Columns.Dia, new DateTime(1900, 1, 1)).To_ddmmyyyy_ZeroPadded()} {row.Try(HorarioBd.Columns.HoraTermo)}");
                        ht.HoraInicio = row.Try(HorarioBd.Columns.HoraInicio);
                        ht.HoraFim = row.Try(HorarioBd.Columns.HoraTermo);
                        ht.Sala = row.Try(Sala.Columns.Abreviatura);
                        ht.Dia = row.Try(HorarioBd.Columns.Dia, new DateTime(1900, 1, 1));
                        // Two steps get the label: the activity record is found by the row's
                        // foreign key, then ActividadesNaoLectiva is loaded from its
                        // Fk_ActividadeNaoLectiva to read the activity name.
                        var dbAtividade = new ActividadesNaoLectiva(atividadesNaoLectivas.Find(x => x.Pk_ProfessorActividadeNaoLectiva == row.Try(HorarioBd.Columns.Fk_ProfessorActividadeNaoLectiva, 0)).Fk_ActividadeNaoLectiva);
                        ht.Celula = $"{dbAtividade.Actividade} ({ht.Sala})";
                        result.Add(ht);
                    }
                    // Support rows are resolved through the student's support record with the same
                    // group. Find takes the first such record, and its subject gives the name
                    // prefixed with "AP - ".
                    foreach (DataRow row in horariostabelaApoio.Rows)
                    {
                        var ht = new Horario();
                        ht.DataInicio = DateTime.Parse($"{row.Try(HorarioBd.Columns.Dia, new DateTime(1900, 1, 1)).To_ddmmyyyy_ZeroPadded()} {row.Try(HorarioBd.Columns.HoraInicio)}");
                        ht.DataTermo = DateTime.Parse($"{row.Try(HorarioBd.Columns.Dia, new DateTime(1900, 1, 1)).To_ddmmyyyy_ZeroPadded()} {row.Try(HorarioBd.Columns.HoraTermo)}");
                        ht.HoraInicio = row.Try(HorarioBd.Columns.HoraInicio);
                        ht.HoraFim = row.Try(HorarioBd.Columns.HoraTermo);
                        ht.Sala = row.Try(Sala.Columns.Abreviatura);
                        ht.Dia = row.Try(HorarioBd.Columns.Dia, new DateTime(1900, 1, 1));
                        var fichaApoio = fichasApoio.Find(x => x.Grupo == row.Try(HorarioBd.Columns.GrupoApoio));
                        var bdDisciplina = disciplinas.Find(x => x.Pk_Disciplina == fichaApoio.Fk_Disciplina);
                        ht.Celula = $"AP - {bdDisciplina.NomeReduzido} ({ht.Sala})";
                        result.Add(ht);
                    }
                    break;
            }

            // Merges the three sources chronologically. OrderBy is stable, so slots with equal
            // starts keep the order subjects, activities, support.
            result = result.OrderBy(x => x.DataInicio).ToList();

            return result.ToList();

        }

        /// <summary>
        /// The JSON shape returned by both routes. DiaFriendly, DiaSemana and Hoje are read-only
        /// values derived from Dia.
        /// </summary>
        class Horario
        {
            public DateTime Dia { get; set; }
            public DateTime DataInicio { get; set; }
            public DateTime DataTermo { get; set; }
            public string HoraInicio { get; set; }
            public string HoraFim { get; set; }
            public string Celula { get; set; }
            public string Sala { get; set; }
            public string DiaFriendly => Dia.To_ddmmyyyy_ZeroPadded();
            public string DiaSemana => Dia.WeekDayPortuguese();
            /// <summary>
            /// Compares against the server clock's date at the moment the property is read.
            /// </summary>
            public bool Hoje => Dia.Date == DateTime.Now.Date;
        }

    }
}
