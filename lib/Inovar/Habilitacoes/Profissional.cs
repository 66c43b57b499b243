using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarProfissionalDAL.DALDTOs;
using SubSonic;

namespace InovarProfissionalDAL.DALDTOs
{
    /// <summary>A subject of a vocational class and the student's final mark in it (LinhaMatricula of the class's enrolment).</summary>
    public partial class DTODisciplinasHabilitacoes
    {
        public int Pk_Disciplina { get; set; }
        public string NomeExtenso { get; set; }
        public int ClassificacaoFinal { get; set; }
        /// <summary>The enrolment's line of the subject; 0 when it has no final mark yet.</summary>
        public int PK_LinhaMatricula { get; set; }
        /// <summary>The class's offer of the subject (TurmaDisciplina).</summary>
        public int Pk_OfertaCurricular { get; set; }
    }

    public partial class DTOMatriculaDeAlunoEmModulo
    {
        /// <summary>The mark's date as yyyy-MM-dd (any culture reads it); empty when undated.</summary>
        public string DataNota => _DataNota_Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "";
    }

}

namespace InovarProfissionalDAL.DAL
{
    /// <summary>The record of a vocational course concluded (by its last enrolment): the final test (PAP), placement (FCT), averages and certificate.</summary>
    public partial class Habilitacao : ActiveRecord<Habilitacao>
    {
        public Habilitacao() { }
        public Habilitacao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("Habilitacao", DB.Provider);
            table.AddColumn("Pk_Habilitacao", DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Matricula, DbType.Int32);
            return table;
        }

        public struct Columns
        {
            public const string Fk_Matricula = "Fk_Matricula";
        }

        public int Pap => GetColumnValue<int>("Pap");
        public int Fct => GetColumnValue<int>("Fct");
        /// <summary>The average of the subjects' final marks, and under Decree-Law 139/2012.</summary>
        public double Mcd => GetColumnValue<double>("Mcd");
        public double Mcd_DecLei139 => GetColumnValue<double>("Mcd_DecLei139");
        public double MediaCurso => GetColumnValue<double>("MediaCurso");
        public double MediaCurso_DecLei139 => GetColumnValue<double>("MediaCurso_DecLei139");
        /// <summary>The course average for access to higher education (0-200).</summary>
        public double MediaAcessoES => GetColumnValue<double>("MediaAcessoES");
        public double MediaAcessoES_DecLei139 => GetColumnValue<double>("MediaAcessoES_DecLei139");
        public string AnoLectivoConclusao => GetColumnValue<string>("AnoLectivoConclusao") ?? "";
        public DateTime DataCartaCurso => GetColumnValue<DateTime>("DataCartaCurso");
        public string TermoLivro => GetColumnValue<string>("TermoLivro") ?? "";
        public string TermoFolha => GetColumnValue<string>("TermoFolha") ?? "";
    }

    public partial class CursoService
    {
        /// <summary>
        /// The student's courses: key "course#class1#year1#class2#year2#class3#year3#first year#last year" (the classes of the 1st to 3rd
        /// curricular years, Turma.Fk_Ano 14 to 16, the latest of each, 0 when none), value the course's name.
        /// </summary>
        public List<KeyValuePair<string, string>> DaListaCursosDoAluno(int alunoId)
        {
            var rows = Sql.Q(BdItem.profissional,
                "SELECT c.Pk_Curso, c.Designacao, c.AnoInicio, c.AnoFim, t.Pk_Turma, t.Fk_Ano, t.AnoLectivo FROM Matricula m JOIN Turma t ON t.Pk_Turma = m.Fk_Turma " +
                "JOIN Curso c ON c.Pk_Curso = t.Fk_Curso WHERE m.Fk_Aluno = @p0 ORDER BY c.Designacao, t.AnoLectivo, m.Pk_Matricula", alunoId);
            return rows.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["Pk_Curso"])).Select(curso =>
            {
                var partes = new List<object> { curso.Key };
                foreach (var ano in new[] { 14, 15, 16 })
                {
                    var turma = curso.LastOrDefault(r => Convert.ToInt32(r["Fk_Ano"]) == ano);
                    partes.Add(turma?["Pk_Turma"] ?? 0);
                    partes.Add(turma?["AnoLectivo"] ?? 0);
                }
                partes.Add(curso.First()["AnoInicio"]);
                partes.Add(curso.First()["AnoFim"]);
                return new KeyValuePair<string, string>(string.Join("#", partes), curso.First()["Designacao"] as string ?? "");
            }).ToList();
        }
    }

    public partial class CursoServiceNew
    {
        /// <summary>The school year from which the school's courses follow Portaria 235-A/2018 (Configuracao.AnoLetivoPortaria235).</summary>
        /// <param name="codigoCurso">A course's internal code; empty for the school's setting (the only one kept).</param>
        /// <param name="paraImpressao">Asked for a print; the same year either way.</param>
        public int GetAnoLetivoParaPortaria235(string codigoCurso, bool paraImpressao) =>
            Convert.ToInt32(Sql.Scalar(BdItem.profissional, "SELECT AnoLetivoPortaria235 FROM Configuracao WHERE Fk_Escola = 1") ?? 0);
    }

    public partial class TurmaWebService
    {
        /// <summary>The first school year of the course of the offer (TurmaDisciplina), else of the enrolment's class, else of the class; 0 when none.</summary>
        public int GetAnoInicialCursoDaOferta_PelaOfertaOuMatriculaIDTurma(int idOferta, int idMatricula, int idTurma)
        {
            var ano = Sql.Scalar(BdItem.profissional,
                "SELECT c.AnoInicio FROM Turma t JOIN Curso c ON c.Pk_Curso = t.Fk_Curso WHERE t.Pk_Turma = COALESCE((SELECT Fk_Turma FROM TurmaDisciplina WHERE Pk_TurmaDisciplina = @p0), " +
                "(SELECT Fk_Turma FROM Matricula WHERE Pk_Matricula = @p1), @p2)", idOferta, idMatricula, idTurma);
            return Convert.ToInt32(ano ?? 0);
        }
    }

    public partial class MatriculaService
    {
        /// <summary>The student's enrolment in the class (any situation); with a date (dd/MM/yyyy), one made by then. 0 when none.</summary>
        public int DaIDMatriculaAluno(int alunoId, int turmaId, string data)
        {
            var ate = data.ToDate();
            return Convert.ToInt32(Sql.Scalar(BdItem.profissional,
                "SELECT Pk_Matricula FROM Matricula WHERE Fk_Aluno = @p0 AND Fk_Turma = @p1 AND (@p2::timestamp IS NULL OR DataMatricula <= @p2) ORDER BY Pk_Matricula DESC LIMIT 1",
                alunoId, turmaId, (object)ate ?? DBNull.Value) ?? 0);
        }

        /// <summary>Whether the student is enrolled in the class and still attends it (situation Normal).</summary>
        public bool VerificaAlunoMatriculado(int alunoId, int turmaId) => Convert.ToBoolean(Sql.Scalar(BdItem.profissional,
            "SELECT count(*) > 0 FROM Matricula WHERE Fk_Aluno = @p0 AND Fk_Turma = @p1 AND Fk_Situacao = 1", alunoId, turmaId));
    }

    public partial class ModuloService
    {
        /// <summary>The curricular year of the class the module was marked in: "1.º" to "3.º" when anoCurricular123, else "10.º" to "12.º".</summary>
        public string DaAnoDoModulo(int idLinhaMatriculaModulo, bool anoCurricular123)
        {
            var ano = Convert.ToInt32(Sql.Scalar(BdItem.profissional,
                "SELECT t.Fk_Ano FROM ModuloAvaliacao a JOIN Matricula m ON m.Pk_Matricula = a.Fk_Matricula JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE a.Pk_ModuloAvaliacao = @p0",
                idLinhaMatriculaModulo) ?? 0);
            if (ano >= 14 && ano <= 16) ano -= anoCurricular123 ? 13 : 4;
            return ano > 0 ? ano + ".º" : "";
        }
    }

    public partial class HabilitacaoService
    {
        /// <summary>The class's subjects (TurmaDisciplina) with the student's final mark in each, from the student's enrolment in the class.</summary>
        /// <param name="fkEscola">The vocational database serves one school.</param>
        /// <param name="dataInicio">With dataFim (dd/MM/yyyy), only final marks given in those dates; empty for all.</param>
        public List<DTODisciplinasHabilitacoes> DaListaDisciplinasHabilitacoes(int turmaId, int alunoId, int fkEscola, string dataInicio, string dataFim)
        {
            object inicio = (object)dataInicio.ToDate() ?? DBNull.Value, fim = (object)dataFim.ToDate() ?? DBNull.Value;
            return Sql.Q(BdItem.profissional,
                "SELECT td.Pk_TurmaDisciplina, d.Pk_Disciplina, d.NomeExtenso, l.Pk_LinhaMatricula, l.ClassificacaoFinal FROM TurmaDisciplina td " +
                "JOIN Disciplina d ON d.Pk_Disciplina = td.Fk_Disciplina LEFT JOIN LinhaMatricula l ON l.Fk_Disciplina = td.Fk_Disciplina AND (@p2::timestamp IS NULL OR l.Data >= @p2) " +
                "AND (@p3::timestamp IS NULL OR l.Data <= @p3) AND l.Fk_Matricula = (SELECT Pk_Matricula FROM Matricula WHERE Fk_Aluno = @p1 AND Fk_Turma = @p0 ORDER BY Pk_Matricula DESC LIMIT 1) " +
                "WHERE td.Fk_Turma = @p0 ORDER BY d.Ordem, d.NomeExtenso", turmaId, alunoId, inicio, fim)
                .Rows.Cast<DataRow>().Select(r => new DTODisciplinasHabilitacoes
                {
                    Pk_Disciplina = Convert.ToInt32(r["Pk_Disciplina"]),
                    NomeExtenso = r["NomeExtenso"] as string ?? "",
                    ClassificacaoFinal = r["ClassificacaoFinal"] is DBNull ? 0 : Convert.ToInt32(r["ClassificacaoFinal"]),
                    PK_LinhaMatricula = r["Pk_LinhaMatricula"] is DBNull ? 0 : Convert.ToInt32(r["Pk_LinhaMatricula"]),
                    Pk_OfertaCurricular = Convert.ToInt32(r["Pk_TurmaDisciplina"]),
                }).ToList();
        }
    }
}
