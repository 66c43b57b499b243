using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;

namespace InovarServices.DOCENTES { internal static class NamespaceMarkerDiaEscolar { } }

namespace InovarServices.DTOConsultas
{
    /// <summary>A lesson summary: the day, its time, number, subject, the teacher who signed it, its text and attached files.</summary>
    public partial class Sumario
    {
        public int IdSumario { get; set; }
        public DateTime Data { get; set; }
        public string Tempo { get; set; }
        public int Numero { get; set; }
        public int IdDisciplina { get; set; }
        public string Disciplina { get; set; }
        public string Professor { get; set; }
        public string Texto { get; set; }
        public List<Conteudo> Conteudos { get; set; } = new List<Conteudo>();

        public partial class Conteudo
        {
            public int Id { get; set; }
            public string Designacao { get; set; }
            public string Descricao { get; set; }
        }
    }
}

namespace InovarServices.Consulta
{
    /// <summary>A file attached to a summary, with its content.</summary>
    public partial class AnexoSumario
    {
        public string Designacao { get; set; }
        public byte[] Bytes { get; set; }
    }

    /// <summary>The lesson summaries of a class (Sumario and SumarioAnexo of each teaching type's database).</summary>
    public partial class SumariosLoader
    {
        /// <summary>The summaries of the class in the subject (every subject when disciplinaId is 0), newest first, with their files.</summary>
        public List<DTOConsultas.Sumario> LoadFrom(int disciplinaId, int turmaId, int matriculaId, TiposEnsino tipoEnsino)
        {
            var bd = BasesDados.De(tipoEnsino);
            var rows = Sql.Q(bd,
                "SELECT s.Pk_Sumario, s.Data, s.HoraInicio, s.HoraTermo, s.Numero, s.Texto, s.Fk_Disciplina, s.Fk_Professor, d.Designacao FROM Sumario s " +
                "LEFT JOIN Disciplina d ON d.Pk_Disciplina = s.Fk_Disciplina WHERE s.Fk_Turma = @p0 AND (@p1 = 0 OR s.Fk_Disciplina = @p1) ORDER BY s.Data DESC, s.HoraInicio DESC",
                turmaId, disciplinaId).Rows.Cast<DataRow>().ToList();
            var ids = rows.Select(r => Convert.ToInt32(r["Pk_Sumario"])).ToArray();
            var anexos = Sql.Q(bd, "SELECT Pk_SumarioAnexo, Fk_Sumario, Nome, Descricao FROM SumarioAnexo WHERE Fk_Sumario = ANY(@p0) ORDER BY Pk_SumarioAnexo", ids)
                .Rows.Cast<DataRow>().ToLookup(r => Convert.ToInt32(r["Fk_Sumario"]));
            var professores = EnsinoBasico.UtilService.HashNomesProfessores(rows.Select(r => r["Fk_Professor"] is int p ? p : 0).Distinct().ToList(), false);
            return rows.Select(r => new DTOConsultas.Sumario
            {
                IdSumario = Convert.ToInt32(r["Pk_Sumario"]),
                Data = ((DateTime)r["Data"]).Date,
                Tempo = string.Join(" - ", new[] { r["HoraInicio"] as string, r["HoraTermo"] as string }.Where(h => !string.IsNullOrEmpty(h))),
                Numero = r["Numero"] is int n ? n : 0,
                IdDisciplina = Convert.ToInt32(r["Fk_Disciplina"]),
                Disciplina = r["Designacao"] as string ?? "",
                Professor = r["Fk_Professor"] is int p && professores.TryGetValue(p, out var nome) ? nome : "",
                Texto = r["Texto"] as string ?? "",
                Conteudos = anexos[Convert.ToInt32(r["Pk_Sumario"])].Select(a => new DTOConsultas.Sumario.Conteudo
                {
                    Id = Convert.ToInt32(a["Pk_SumarioAnexo"]),
                    Designacao = a["Nome"] as string ?? "",
                    Descricao = a["Descricao"] as string ?? "",
                }).ToList(),
            }).ToList();
        }

        /// <summary>A file of the summary (vocational database when profissional, else the regular one); null when the summary has no such file.</summary>
        public AnexoSumario GetAnexo(int sumarioId, int anexoId, bool secundario, bool profissional)
        {
            var rows = Sql.Q(profissional ? BdItem.profissional : BdItem.basico,
                "SELECT Nome, Ficheiro FROM SumarioAnexo WHERE Pk_SumarioAnexo = @p0 AND Fk_Sumario = @p1", anexoId, sumarioId);
            if (rows.Rows.Count == 0) return null;
            return new AnexoSumario { Designacao = rows.Rows[0]["Nome"] as string ?? "", Bytes = rows.Rows[0]["Ficheiro"] as byte[] };
        }
    }

    public partial class MatriculaService
    {
        public partial class DisciplinaMatricula
        {
            public int DisciplinaId { get; set; }
            public int GrupoOpcaoDisciplinarId { get; set; }
            /// <summary>Weekly lessons (timetable slots) and their hours.</summary>
            public int Tempos { get; set; }
            public double Horas { get; set; }
            public int Turno { get; set; }
        }

        /// <summary>
        /// The subjects of the enrolment's class timetable whose name starts with the filter (every subject for ""), each with its
        /// teachers, weekly lessons and hours; a regular enrolment's subject also with the option group and shift of its subject line
        /// (0 for the other teaching types and for a subject the enrolment has no line of).
        /// </summary>
        public List<DisciplinaMatricula> GetDisciplinasMatricula(int matriculaId, TiposEnsino tipoEnsino, string filtro)
        {
            var bd = BasesDados.De(tipoEnsino);
            var rows = Sql.Q(bd,
                "SELECT h.Fk_Disciplina, d.Designacao, h.Fk_Professor, h.HoraInicio, h.HoraTermo FROM Horario h JOIN Disciplina d ON d.Pk_Disciplina = h.Fk_Disciplina " +
                "JOIN Matricula m ON m.Fk_Turma = h.Fk_Turma WHERE m.Pk_Matricula = @p0 AND d.Designacao LIKE @p1 || '%' ORDER BY d.Designacao", matriculaId, filtro ?? "");
            var linhas = bd != BdItem.basico ? new Dictionary<int, DataRow>() : Sql.Q(BdItem.basico,
                "SELECT Fk_Disciplina, Fk_GrupoOpcaoDisciplinar, Turno FROM (" + InovarDal.DALENSINOBASICO.LinhaMatricula.Linhas + ") l WHERE Fk_Matricula = @p0 ORDER BY Pk_LinhaMatricula",
                matriculaId).Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["Fk_Disciplina"])).ToDictionary(g => g.Key, g => g.First());
            var professores = EnsinoBasico.UtilService.HashNomesProfessores(rows.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Fk_Professor"])).Distinct().ToList(), false);
            return rows.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["Fk_Disciplina"])).Select(g =>
            {
                linhas.TryGetValue(g.Key, out var linha);
                return new DisciplinaMatricula
                {
                    DisciplinaId = g.Key,
                    GrupoOpcaoDisciplinarId = linha == null ? 0 : Convert.ToInt32(linha["Fk_GrupoOpcaoDisciplinar"]),
                    Disciplina = g.First()["Designacao"] as string ?? "",
                    Professores = g.Select(r => Convert.ToInt32(r["Fk_Professor"])).Distinct().ToDictionary(id => id, id => professores.TryGetValue(id, out var nome) ? nome : ""),
                    Tempos = g.Count(),
                    Horas = g.Sum(r => ((TimeSpan)r["HoraTermo"] - (TimeSpan)r["HoraInicio"]).TotalHours),
                    Turno = linha == null ? 0 : Convert.ToInt32(linha["Turno"]),
                };
            }).ToList();
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class MatriculaService
    {
        /// <summary>The class of a regular enrolment; 0 when there is none.</summary>
        public int Get_PKTurma(int idMatricula) => new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Fk_Turma;
    }
}

namespace InovarServices.EnsinoBasico.Configuracao
{
    /// <summary>The regular school's settings (Configuracao of the basic database, one row a school).</summary>
    public partial class Escola
    {
        public partial class Dados
        {
            /// <summary>Lessons are counted in hours instead of weekly periods.</summary>
            public bool CalculaContagemPelasHoras { get; set; }
        }

        public Dados Listar(int idEscola) => new Dados
        {
            CalculaContagemPelasHoras = Sql.Scalar(BdItem.basico, "SELECT CalculaContagemPelasHoras FROM Configuracao WHERE Fk_Escola = @p0", idEscola) is bool b && b,
        };
    }
}

namespace InovarProfissionalDAL.DAL
{
    public partial class TurmaService
    {
        /// <summary>The class of a vocational enrolment; 0 when there is none.</summary>
        public int DaIDTurmaPelaMatricula(int idMatricula) => new Matricula(idMatricula).Fk_Turma;
    }
}
