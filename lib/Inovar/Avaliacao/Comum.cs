using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using SubSonic;

// Namespaces the assessment files import before any of their types is used.
namespace ConsultaAlunos.Helpers { internal static class AvaliacaoMarker { } }
namespace ConsultaAlunos.CustomAuthenticationModule { internal static class AvaliacaoMarker { } }
namespace ConsultaAlunos.Models.Global { internal static class AvaliacaoMarker { } }
namespace InovarMais.Core.Nancy { internal static class AvaliacaoMarker { } }
namespace InovarDal.IdentOrmModel.Escalas { internal static class AvaliacaoMarker { } }
namespace InovarServices.DOCENTES { internal static class AvaliacaoMarker { } }
namespace InovarServices.Utils { internal static class AvaliacaoMarker { } }
namespace InovarServices.GLOBAL_.Administracao { internal static class AvaliacaoMarker { } }
namespace i9.API.Core.Identity { internal static class AvaliacaoMarker { } }
namespace i9.Proprietary.Map { internal static class AvaliacaoMarker { } }
namespace MembershipRolesProfiles.DAL { internal static class AvaliacaoMarker { } }

namespace InovarMais.Core.Extensions
{
    public static partial class DateExt
    {
        /// <summary>The date lies between the two, both included.</summary>
        public static bool IsBetween(this DateTime date, DateTime inicio, DateTime fim) => date >= inicio && date <= fim;
    }
}

namespace InovarMais.Core.Extensions.Statistical
{
    public static class StatisticsExt
    {
        public static double Mean(this IEnumerable<double> values) => values.Average();

        /// <summary>The population standard deviation (the spread of the values themselves).</summary>
        public static double StandardDeviation(this IEnumerable<double> values)
        {
            var lista = values.ToList();
            var media = lista.Average();
            return Math.Sqrt(lista.Sum(v => (v - media) * (v - media)) / lista.Count);
        }
    }
}

namespace InovarMais.Core.Data
{
    public static class DataTables
    {
        /// <summary>The distinct whole numbers of a column, in the order they first appear.</summary>
        public static List<int> Distinct(DataTable table, string column) =>
            InovarMais.Core.Extensions.Data.DataTables.Distinct(table, column).Select(v => Convert.ToInt32(v)).Distinct().ToList();
    }
}

namespace i9.Proprietary
{
    public static class Dates
    {
        /// <summary>The date lies between the two, both included.</summary>
        public static bool IsBetween(DateTime date, DateTime inicio, DateTime fim) => InovarMais.Core.Extensions.DateExt.IsBetween(date, inicio, fim);

        /// <summary>dd/MM/yyyy, or the text given for no date.</summary>
        public static string To_ddmmyyyy_ZeroPadded(DateTime? date, string semData) => InovarMais.Core.Extensions.DateExt.To_ddmmyyyy_ZeroPadded(date, semData);
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class UtilService
    {
        /// <summary>A dd/MM/yyyy (or ISO) date; null for empty text or text that is no date.</summary>
        public static DateTime? CDateMinhaNullable(string data) => InovarMais.Core.Extensions.StringExt.ToDate(data);
    }
}

namespace InovarServices
{
    using InovarDal.DataStructRegular;
    using InovarServices.Enumeracoes;

    /// <summary>Which classic terms (1 to 3) a class publishes its marks of.</summary>
    public static partial class PublicacaoNotas
    {
        /// <summary>
        /// The school year's flags (the regular years are the Ident database's, the vocational ones the vocational database's),
        /// replaced by the class's own evaluation settings (ConfigTurmaAvaliacao) when it has them. Recurrent classes publish every term.
        /// </summary>
        public static bool[] Periodos(int idTurma, TiposEnsino tipo)
        {
            if (tipo == TiposEnsino.Recorrente) return new[] { false, true, true, true };
            var bd = BasesDados.De(tipo);
            var turma = Sql.Q(bd, "SELECT AnoLectivo, DadosExtra FROM Turma WHERE Pk_Turma = @p0", idTurma);
            var publica = new bool[4];
            if (turma.Rows.Count == 0) return publica;
            var ano = Sql.Q(bd == BdItem.basico ? BdItem.Ident : bd, "SELECT PublicarNotas1P, PublicarNotas2P, PublicarNotas3P FROM AnoLectivo WHERE Ano = @p0", turma.Rows[0]["AnoLectivo"]);
            for (int p = 1; p <= 3 && ano.Rows.Count > 0; p++) publica[p] = ano.Rows[0][p - 1] is bool b && b;
            var dadosExtra = turma.Rows[0]["DadosExtra"] as string;
            IDadosExtraTurmaService servico = new DadosExtraTurmaService();
            if (servico.Exists(dadosExtra, IDadosExtraTurmaService.Key.ConfigTurmaAvaliacao))
            {
                var config = servico.Get<ConfigTurmaAvaliacao>(dadosExtra);
                publica = new[] { false, config.Publicar1P, config.Publicar2P, config.Publicar3P };
            }
            return publica;
        }
    }
}

namespace InovarDal.DALENSINOBASICO
{
    /// <summary>The table names of the regular database.</summary>
    public static partial class Tables
    {
        public const string Turma = "Turma";
    }

    public partial class Matricula
    {
        public static TableSchema.TableColumn Pk_MatriculaColumn => Schema.GetColumn(Columns.Pk_Matricula);
    }

    public partial class Turma
    {
        public static TableSchema.TableColumn Pk_TurmaColumn => Schema.GetColumn(Columns.Pk_Turma);
    }

    public partial class TurmaCollection : ActiveList<Turma, TurmaCollection> { }

    public partial class LinhaMatricula
    {
        public static TableSchema.TableColumn Pk_LinhaMatriculaColumn => Schema.GetColumn(Columns.Pk_LinhaMatricula);
        public static TableSchema.TableColumn Fk_MatriculaColumn => Schema.GetColumn(Columns.Fk_Matricula);

        /// <summary>The subject lines of the regular database: each line with its enrolment, class, subject, option group, shift and kind of subject.</summary>
        internal const string Linhas =
            "SELECT l.Pk_LinhaMatricula, l.Fk_Matricula, oc.Fk_Turma, mc.Fk_Disciplina, mc.Fk_GrupoOpcaoDisciplinar, ot.Numero AS Turno, " +
            "COALESCE((SELECT c.Fk_TipoDisciplina FROM CorrespondenciaTipoDisciplinasSecundario c WHERE c.Fk_MatrizCurricular = mc.Pk_MatrizCurricular LIMIT 1), 0) AS Fk_TipoDisciplina " +
            "FROM LinhaMatricula l JOIN OfertaTurno ot ON ot.Pk_OfertaTurno = l.Fk_OfertaTurno JOIN OfertaCurricular oc ON oc.Pk_OfertaCurricular = ot.Fk_OfertaCurricular " +
            "JOIN MatrizCurricular mc ON mc.Pk_MatrizCurricular = oc.Fk_MatrizCurricular";
    }

    public partial class OfertaCurricular
    {
        public static TableSchema.TableColumn Fk_TurmaColumn => Schema.GetColumn(Columns.Fk_Turma);
    }

    /// <summary>The marks record of a subject line (a view over LinhaMatricula: the line itself).</summary>
    public partial class LinhaMatriculaNota
    {
        public static readonly TableSchema.Table Schema = BuildSchema();
        public static TableSchema.TableColumn Fk_LinhaMatriculaColumn => Schema.GetColumn(Columns.Fk_LinhaMatricula);

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("LinhaMatriculaNota", DB.Provider);
            table.AddColumn(Columns.Pk_LinhaMatriculaNota, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_LinhaMatricula, DbType.Int32);
            return table;
        }

        public struct Columns
        {
            public const string Pk_LinhaMatriculaNota = "Pk_LinhaMatriculaNota", Fk_LinhaMatricula = "Fk_LinhaMatricula";
        }
    }
}

namespace InovarDal.IdentOrmModel
{
    public partial class OrganizacaoPeriodo
    {
        /// <summary>The moment has a real end date (not an empty or placeholder one).</summary>
        public bool TemDataFim() => Fim > DateTime.MinValue && Fim.Year > 1900;
    }
}
