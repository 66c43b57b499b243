using Sql = InovarMais.Core.SQL;
using System.Collections.Generic;
using System.Data;
using InovarMais.Core.Shared;
using InovarMais.Reporting;

namespace InovarProfissionalDAL.DAL
{
    /// <summary>The vocational prints' data.</summary>
    public partial class ImpressoesService
    {
        /// <summary>
        /// The overdue modules of the class's students (only those in idsAlunos when given): modules graded for the student whose
        /// grades are all failing (below 9.5 or not a number), one row each (IdAluno, NomeAluno, NumeroProcesso, Disciplina, Modulo,
        /// NomeModulo, Nota, Data, Escola), by student, subject and module number (ordemNaturalModulos) or last grading date.
        /// soNestaTurma keeps the grades of the enrolment in this class only (else all the student's enrolments);
        /// incluirNaoAtivos also lists students whose enrolment in the class is not active (situation other than 1);
        /// mostraNota fills Nota with the last failing grade (else empty).
        /// </summary>
        public DataTable ImprimirRelacaoAlunosModuloAtraso(int idTurma, int idEscola, bool ordemNaturalModulos, bool soNestaTurma, List<int> idsAlunos,
            bool incluirNaoAtivos, bool mostraNota)
        {
            var tabela = Sql.Q(BdItem.profissional,
                "SELECT m.Fk_Aluno AS IdAluno, d.Designacao AS Disciplina, mo.Numero AS Modulo, mo.Designacao AS NomeModulo, " +
                "(SELECT a2.Nota FROM ModuloAvaliacao a2 JOIN Matricula x2 ON x2.Pk_Matricula = a2.Fk_Matricula WHERE x2.Fk_Aluno = m.Fk_Aluno AND a2.Fk_Modulo = mo.Pk_Modulo " +
                "ORDER BY a2.Data DESC NULLS LAST LIMIT 1) AS Nota, MAX(a.Data) AS Data " +
                "FROM Matricula m JOIN Matricula x ON x.Fk_Aluno = m.Fk_Aluno JOIN ModuloAvaliacao a ON a.Fk_Matricula = x.Pk_Matricula " +
                "JOIN Modulo mo ON mo.Pk_Modulo = a.Fk_Modulo JOIN Disciplina d ON d.Pk_Disciplina = mo.Fk_Disciplina " +
                "WHERE m.Fk_Turma = @p0 AND (@p1 OR m.Fk_Situacao = 1) AND (NOT @p2 OR x.Pk_Matricula = m.Pk_Matricula) " +
                "AND (cardinality(@p3::int[]) = 0 OR m.Fk_Aluno = ANY(@p3::int[])) " +
                "GROUP BY m.Fk_Aluno, d.Pk_Disciplina, d.Ordem, d.Designacao, mo.Pk_Modulo, mo.Numero, mo.Designacao " +
                "HAVING bool_and(NOT (a.Nota ~ '^[0-9]+([.,][0-9]+)?$' AND replace(a.Nota, ',', '.')::numeric >= 9.5)) " +
                "ORDER BY m.Fk_Aluno, d.Ordem, d.Designacao, " + (ordemNaturalModulos ? "mo.Numero" : "MAX(a.Data)"),
                idTurma, incluirNaoAtivos, soNestaTurma, (idsAlunos ?? new List<int>()).ToArray());
            var escola = Sql.Scalar(BdItem.profissional, "SELECT NomeImpressao FROM Escola WHERE Pk_Escola = @p0", idEscola) as string ?? "";
            tabela.Columns.Add("NomeAluno", typeof(string));
            tabela.Columns.Add("NumeroProcesso", typeof(string));
            tabela.Columns.Add("Escola", typeof(string));
            foreach (DataRow r in tabela.Rows)
            {
                var aluno = new InovarDal.DALIDENT.IdentAluno(r["IdAluno"]);
                r["NomeAluno"] = aluno.Nome;
                r["NumeroProcesso"] = aluno.IsNew ? "" : aluno.NumeroProcesso.ToString();
                r["Escola"] = escola;
                if (!mostraNota) r["Nota"] = System.DBNull.Value;
            }
            return tabela;
        }
    }
}

namespace Relatorios.Profissional
{
    /// <summary>The list of a class's students with overdue modules (layout P18).</summary>
    public partial class P18 : RelatorioBase
    {
        public partial class Construtor
        {
            public string AnoLetivo { get; set; }
            public string NomeCurso { get; set; }
            public string NomeTurma { get; set; }
            public string AnoInicioFim { get; set; }
            public string NomeMod { get; set; }
        }

        public partial class Configuracao
        {
            /// <summary>Each student starts a new page.</summary>
            public bool AlunoPorPagina { get; set; }
        }

        public P18(string nome, Construtor construtor, Configuracao configuracao) : base(nome, construtor)
        {
            SetToReport(configuracao);
        }
    }
}

namespace i9.relatorios.consulta
{
    using Relatorios.Profissional;

    /// <summary>The portal's overdue modules of one student, on the P18 layout.</summary>
    public partial class CS17 : P18
    {
        public CS17(Construtor construtor, Configuracao configuracao) : base("CS17", construtor, configuracao) { }
    }
}
