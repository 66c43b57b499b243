/*
 * Turns a class's weekly timetable slots into dated lessons. One query fetches the slots, then
 * each day of the range takes the slots whose weekday number matches that day and adds their start
 * and end times to the date. The file also holds date helpers (SQL date text, Portuguese weekday
 * names, the dates of a week) and a distinct-values helper for data tables. It also declares the
 * SubSonic table schemas of the timetable, rooms, enrolment lines, curricular offers and matrix,
 * non-teaching activities and support plans. Every one of these schemas is built by one helper
 * that adds the integer key first and then the typed columns.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using SubSonic;

namespace InovarMais.Core.Extensions
{
    public static partial class DateExt
    {
        /// <summary>The date as SQL text, yyyy-MM-dd.</summary>
        public static string ToSqlDate(this DateTime date) => date.To_yyyymmdd_ZeroPadded();

        /// <summary>The weekday's Portuguese name, e.g. "Segunda-feira".</summary>
        public static string WeekDayPortuguese(this DateTime date) =>
            new[] { "Domingo", "Segunda-feira", "Terça-feira", "Quarta-feira", "Quinta-feira", "Sexta-feira", "Sábado" }[(int)date.DayOfWeek];
    }
}

namespace InovarMais.Core.Extensions.Data
{
    /// <summary>
    /// Distinct compares the boxed values with object equality, so the same number held as int and
    /// as long (1 and 1L) counts as two values. DBNull cells are dropped, and a table without rows
    /// gives an empty list.
    /// </summary>
    public static class DataTables
    {
        /// <summary>The column's distinct non-null values, in the order they first appear (InovarMais.Core.Data.DataTables.Distinct gives them as whole numbers).</summary>
        public static List<object> Distinct(this DataTable table, string column) =>
            table.Rows.Cast<DataRow>().Select(r => r[column]).Where(v => v != DBNull.Value).Distinct().ToList();
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class UtilService
    {
        /// <summary>The dates of the week (Monday to Sunday) holding the date; Monday to Friday only when apenasDiasUteis.</summary>
        public List<DateTime> DaDatasSemana(DateTime data, bool apenasDiasUteis) => InovarMais.Core.Extensions.WeekExt.GetWeekDates(data, apenasDiasUteis);
    }
}

namespace InovarServices.EnsinoBasico
{
    /// <summary>The timetables of the regular school.</summary>
    public partial class HorariosService { }
}

namespace InovarServices.Consulta
{
    /// <summary>A lesson of a week's timetable.</summary>
    public partial class HorarioAula
    {
        /// <summary>
        /// Both times are the lesson's date plus the slot's time of day; for example, a Monday with
        /// 08:30 gives that Monday at 08:30.
        /// </summary>
        public DateTime DataInicio { get; set; }
        public DateTime DataTermo { get; set; }
        /// <summary>
        /// The subject's designation, or "" when it is NULL.
        /// </summary>
        public string Celula { get; set; }
    }

    /// <summary>A student's week timetable, from the weekly slots (Horario, DiaSemana 1 = Monday) of the class.</summary>
    public partial class HorariosLoader
    {
        /// <summary>The lessons between the dates of every class the student is enrolled in that school year (vocational database).</summary>
        public List<HorarioAula> DaListaHorarioAlunoProfissional(int alunoId, DateTime dataInicio, DateTime dataFim, int anoLectivo) =>
            Aulas(BdItem.profissional, "JOIN Matricula m ON m.Fk_Turma = h.Fk_Turma WHERE m.Fk_Aluno = @p0 AND m.AnoLectivo = @p1", dataInicio, dataFim, alunoId, anoLectivo);

        /// <summary>The lessons of the recurrent-education class in the week (Monday to Saturday) holding the date.</summary>
        public List<HorarioAula> DaListaHorarioRecorrente(int turmaId, DateTime dataDaSemana)
        {
            // Takes the first entry of the weekday list, the day the six-day range below starts
            // from. For a Wednesday this is the Monday two days before.
            var segunda = new GLOBAL_.UtilService().DaDatasSemana(dataDaSemana, true)[0];
            // AddDays(5) ends the range on Saturday; Aulas includes both ends, so six days are
            // covered.
            return Aulas(BdItem.recorrentes, "WHERE h.Fk_Turma = @p0", segunda, segunda.AddDays(5), turmaId);
        }

        private static List<HorarioAula> Aulas(BdItem bd, string filtro, DateTime dataInicio, DateTime dataFim, params object[] valores)
        {
            // The slots are fetched once for the whole range and then matched to each day in
            // memory. The SQL has no ORDER BY, so lessons on the same day come in the order the
            // database returns them.
            var slots = Sql.Q(bd, "SELECT h.DiaSemana, h.HoraInicio, h.HoraTermo, d.Designacao FROM Horario h JOIN Disciplina d ON d.Pk_Disciplina = h.Fk_Disciplina " + filtro, valores)
                .Rows.Cast<DataRow>().ToList();
            var aulas = new List<HorarioAula>();
            // The range is taken by whole dates and includes both ends; a dataFim earlier than
            // dataInicio gives an empty list. DiaSemana is compared with DayOfWeek, where Sunday
            // is 0 and Monday is 1, so a slot stored as 1 falls on Mondays and values outside 0 to
            // 6 match no day. AddRange enumerates the query inside the same loop pass, so the
            // captured dia is still the current day. Deferring that enumeration would make every
            // lesson take the loop's final date.
            for (var dia = dataInicio.Date; dia <= dataFim.Date; dia = dia.AddDays(1))
                aulas.AddRange(slots.Where(s => Convert.ToInt32(s["DiaSemana"]) == (int)dia.DayOfWeek).Select(s => new HorarioAula
                {
                    DataInicio = dia + (TimeSpan)s["HoraInicio"],
                    DataTermo = dia + (TimeSpan)s["HoraTermo"],
                    Celula = s["Designacao"] as string ?? "",
                }));
            // The lessons are grouped by day in date order, because each day's lessons are
            // appended in turn.
            return aulas;
        }
    }
}

namespace InovarDal.DALIDENT
{
    /// <summary>A dated lesson of the school's timetable: a class's subject (option group, shift, kind), a non-teaching activity or a support group.</summary>
    public partial class Horario : ActiveRecord<Horario>
    {
        /// <summary>
        /// Built once when the type is first used and shared by every instance through GetSchema.
        /// Here HoraInicio and HoraTermo are declared as strings, Dia as a date, and the remaining
        /// fields as integers.
        /// </summary>
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("Horario", DB.Provider, "Pk_Horario",
            (DbType.Int32, new[] { Columns.Fk_Turma, Columns.Fk_Disciplina, Columns.Fk_GrupoOpcaoDisciplinar, Columns.NumeroTurno, Columns.Fk_TipoDisciplina, Columns.Fk_Sala, Columns.Fk_ProfessorActividadeNaoLectiva }),
            (DbType.String, new[] { Columns.GrupoApoio, Columns.HoraInicio, Columns.HoraTermo }), (DbType.Date, new[] { Columns.Dia }));
        public override TableSchema.Table GetSchema() => Schema;
        /// <summary>
        /// Each of these accessors looks the column up in the shared schema by name on every call.
        /// </summary>
        public static TableSchema.TableColumn Fk_SalaColumn => Schema.GetColumn(Columns.Fk_Sala);

        public struct Columns
        {
            /// <summary>
            /// The same constants both build Schema and look columns up, so renaming one changes
            /// both places at once.
            /// </summary>
            public const string Pk_Horario = "Pk_Horario", Fk_Turma = "Fk_Turma", Fk_Disciplina = "Fk_Disciplina", Fk_GrupoOpcaoDisciplinar = "Fk_GrupoOpcaoDisciplinar",
                NumeroTurno = "NumeroTurno", Fk_TipoDisciplina = "Fk_TipoDisciplina", Fk_Sala = "Fk_Sala", Fk_ProfessorActividadeNaoLectiva = "Fk_ProfessorActividadeNaoLectiva",
                GrupoApoio = "GrupoApoio", Dia = "Dia", HoraInicio = "HoraInicio", HoraTermo = "HoraTermo";
        }
    }

    /// <summary>A room.</summary>
    public partial class Sala : ActiveRecord<Sala>
    {
        /// <summary>
        /// Only the key and Abreviatura are declared, so these are the only columns the schema
        /// knows.
        /// </summary>
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("Sala", DB.Provider, "Pk_Sala", (DbType.String, new[] { Columns.Abreviatura }));
        public override TableSchema.Table GetSchema() => Schema;
        public static TableSchema.TableColumn Pk_SalaColumn => Schema.GetColumn(Columns.Pk_Sala);

        public struct Columns
        {
            public const string Pk_Sala = "Pk_Sala", Abreviatura = "Abreviatura";
        }
    }
}

namespace InovarDal.DALENSINOBASICO
{
    /// <summary>A line of a secondary enrolment: the shift of a curricular offer the student takes.</summary>
    public partial class LinhaMatricula : ActiveRecord<LinhaMatricula>
    {
        /// <summary>
        /// The exposed columns pair up for joins: Fk_OfertaTurno here matches OfertaTurno's
        /// Pk_OfertaTurno.
        /// </summary>
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("LinhaMatricula", DB.Provider, "Pk_LinhaMatricula", (DbType.Int32, new[] { Columns.Fk_Matricula, Columns.Fk_OfertaTurno }));
        public override TableSchema.Table GetSchema() => Schema;
        public static TableSchema.TableColumn Fk_OfertaTurnoColumn => Schema.GetColumn(Columns.Fk_OfertaTurno);

        public struct Columns
        {
            public const string Pk_LinhaMatricula = "Pk_LinhaMatricula", Fk_Matricula = "Fk_Matricula", Fk_OfertaTurno = "Fk_OfertaTurno";
        }
    }

    /// <summary>A shift (Numero) of a curricular offer.</summary>
    public partial class OfertaTurno : ActiveRecord<OfertaTurno>
    {
        /// <summary>
        /// Fk_OfertaCurricular matches OfertaCurricular's key, which carries the chain on towards
        /// MatrizCurricular.
        /// </summary>
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("OfertaTurno", DB.Provider, "Pk_OfertaTurno", (DbType.Int32, new[] { Columns.Fk_OfertaCurricular, Columns.Numero }));
        public override TableSchema.Table GetSchema() => Schema;
        public static TableSchema.TableColumn Pk_OfertaTurnoColumn => Schema.GetColumn(Columns.Pk_OfertaTurno);
        public static TableSchema.TableColumn Fk_OfertaCurricularColumn => Schema.GetColumn(Columns.Fk_OfertaCurricular);

        public struct Columns
        {
            public const string Pk_OfertaTurno = "Pk_OfertaTurno", Fk_OfertaCurricular = "Fk_OfertaCurricular", Numero = "Numero";
        }
    }

    /// <summary>A class's offer of a line of the curricular matrix.</summary>
    public partial class OfertaCurricular : ActiveRecord<OfertaCurricular>
    {
        /// <summary>
        /// Fk_MatrizCurricular matches MatrizCurricular's key, which holds the subject and its
        /// option group.
        /// </summary>
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("OfertaCurricular", DB.Provider, "Pk_OfertaCurricular", (DbType.Int32, new[] { Columns.Fk_Turma, Columns.Fk_MatrizCurricular }));
        public override TableSchema.Table GetSchema() => Schema;
        public static TableSchema.TableColumn Pk_OfertaCurricularColumn => Schema.GetColumn(Columns.Pk_OfertaCurricular);
        public static TableSchema.TableColumn Fk_MatrizCurricularColumn => Schema.GetColumn(Columns.Fk_MatrizCurricular);

        public struct Columns
        {
            public const string Pk_OfertaCurricular = "Pk_OfertaCurricular", Fk_Turma = "Fk_Turma", Fk_MatrizCurricular = "Fk_MatrizCurricular";
        }
    }

    /// <summary>A line of a course's curricular matrix: a subject, in an option group.</summary>
    public partial class MatrizCurricular : ActiveRecord<MatrizCurricular>
    {
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("MatrizCurricular", DB.Provider, "Pk_MatrizCurricular", (DbType.Int32, new[] { Columns.Fk_Disciplina, Columns.Fk_GrupoOpcaoDisciplinar }));
        public override TableSchema.Table GetSchema() => Schema;
        public static TableSchema.TableColumn Pk_MatrizCurricularColumn => Schema.GetColumn(Columns.Pk_MatrizCurricular);

        public struct Columns
        {
            public const string Pk_MatrizCurricular = "Pk_MatrizCurricular", Fk_Disciplina = "Fk_Disciplina", Fk_GrupoOpcaoDisciplinar = "Fk_GrupoOpcaoDisciplinar";
        }
    }

    /// <summary>The kind of subject (general, specific...) a line of the secondary matrix is.</summary>
    public partial class CorrespondenciaTipoDisciplinasSecundario : ActiveRecord<CorrespondenciaTipoDisciplinasSecundario>
    {
        /// <summary>
        /// Fk_MatrizCurricular matches MatrizCurricular's key, linking a matrix line to its kind of
        /// subject.
        /// </summary>
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("CorrespondenciaTipoDisciplinasSecundario", DB.Provider, "Pk_CorrespondenciaTipoDisciplinasSecundario",
            (DbType.Int32, new[] { Columns.Fk_MatrizCurricular, Columns.Fk_TipoDisciplina }));
        public override TableSchema.Table GetSchema() => Schema;
        public static TableSchema.TableColumn Fk_MatrizCurricularColumn => Schema.GetColumn(Columns.Fk_MatrizCurricular);

        public struct Columns
        {
            public const string Pk_CorrespondenciaTipoDisciplinasSecundario = "Pk_CorrespondenciaTipoDisciplinasSecundario", Fk_MatrizCurricular = "Fk_MatrizCurricular",
                Fk_TipoDisciplina = "Fk_TipoDisciplina";
        }
    }

    /// <summary>A non-teaching activity a teacher runs in a school year, with the students signed up (AlunosInscritos: their ids, each quoted, comma separated).</summary>
    public partial class ProfessorActividadesNaoLectiva : ActiveRecord<ProfessorActividadesNaoLectiva>
    {
        /// <summary>
        /// AlunosInscritos is held as one string column, so listing or testing the students means
        /// splitting and unquoting that text.
        /// </summary>
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("ProfessorActividadesNaoLectiva", DB.Provider, "Pk_ProfessorActividadeNaoLectiva",
            (DbType.Int32, new[] { Columns.Fk_ActividadeNaoLectiva, Columns.AnoLectivo }), (DbType.String, new[] { Columns.AlunosInscritos }));
        public override TableSchema.Table GetSchema() => Schema;

        public struct Columns
        {
            public const string Pk_ProfessorActividadeNaoLectiva = "Pk_ProfessorActividadeNaoLectiva", Fk_ActividadeNaoLectiva = "Fk_ActividadeNaoLectiva",
                AnoLectivo = "AnoLectivo", AlunosInscritos = "AlunosInscritos";
        }

        /// <summary>
        /// These typed reads go by column name through the constants, so they stay in line with the
        /// schema above.
        /// </summary>
        public int Pk_ProfessorActividadeNaoLectiva => GetColumnValue<int>(Columns.Pk_ProfessorActividadeNaoLectiva);
        public int Fk_ActividadeNaoLectiva => GetColumnValue<int>(Columns.Fk_ActividadeNaoLectiva);
    }

    public partial class ProfessorActividadesNaoLectivaCollection : ActiveList<ProfessorActividadesNaoLectiva, ProfessorActividadesNaoLectivaCollection> { }

    /// <summary>A kind of non-teaching activity (clubs, projects...).</summary>
    public partial class ActividadesNaoLectiva : ActiveRecord<ActividadesNaoLectiva>
    {
        public ActividadesNaoLectiva() { }
        /// <summary>
        /// Loads the row with this key as soon as the object is built.
        /// </summary>
        public ActividadesNaoLectiva(object keyId) { LoadByKey(keyId); }

        /// <summary>
        /// The column name is written as a literal here and again in the property below, and the
        /// two must match.
        /// </summary>
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("ActividadesNaoLectiva", DB.Provider, "Pk_ActividadeNaoLectiva", (DbType.String, new[] { "Actividade" }));
        public override TableSchema.Table GetSchema() => Schema;

        public string Actividade => GetColumnValue<string>("Actividade");
    }

    /// <summary>A student's support plan in a subject for a school year, in a support group.</summary>
    public partial class FichaApoio : ActiveRecord<FichaApoio>
    {
        /// <summary>
        /// Besides the key, the student, the year, the subject and the support teacher are
        /// integers, and the group is text.
        /// </summary>
        public static readonly TableSchema.Table Schema = DiaEscolarSchemas.Build("FichaApoio", DB.Provider, "Pk_FichaApoio",
            (DbType.Int32, new[] { Columns.Fk_Aluno, Columns.AnoLectivo, Columns.Fk_Disciplina, Columns.Fk_ProfessorApoio }), (DbType.String, new[] { Columns.Grupo }));
        public override TableSchema.Table GetSchema() => Schema;

        public struct Columns
        {
            public const string Pk_FichaApoio = "Pk_FichaApoio", Fk_Aluno = "Fk_Aluno", AnoLectivo = "AnoLectivo", Fk_Disciplina = "Fk_Disciplina",
                Fk_ProfessorApoio = "Fk_ProfessorApoio", Grupo = "Grupo";
        }

        /// <summary>
        /// Typed reads by name. Grupo is the text that names the support group.
        /// </summary>
        public int Fk_Disciplina => GetColumnValue<int>(Columns.Fk_Disciplina);
        public string Grupo => GetColumnValue<string>(Columns.Grupo);
    }

    public partial class FichaApoioCollection : ActiveList<FichaApoio, FichaApoioCollection> { }

    public partial class Disciplina
    {
        /// <summary>
        /// Read by its column name, so the Disciplina schema must have a column with exactly this
        /// name.
        /// </summary>
        public string NomeReduzido => GetColumnValue<string>("NomeReduzido");
    }

    public partial class DisciplinaCollection : ActiveList<Disciplina, DisciplinaCollection> { }
}

namespace InovarDal
{
    /// <summary>Builds the table schemas of the day-to-day DAL classes: the key, then each type's columns.</summary>
    internal static class DiaEscolarSchemas
    {
        /// <summary>
        /// Columns are added in argument order: the integer key first, then each tuple's names with
        /// that tuple's type. With no tuples the table has only the key.
        /// </summary>
        public static TableSchema.Table Build(string tabela, string provider, string chave, params (DbType Tipo, string[] Colunas)[] colunas)
        {
            var table = new TableSchema.Table(tabela, provider);
            // The key is always Int32, whatever the table.
            table.AddColumn(chave, DbType.Int32, true, true);
            // Each name in a tuple gets that tuple's DbType; this is how one call gives Horario
            // its integer, string and date columns.
            foreach (var (tipo, nomes) in colunas)
                foreach (var nome in nomes) table.AddColumn(nome, tipo);
            return table;
        }
    }
}
