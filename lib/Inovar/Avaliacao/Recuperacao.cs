using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarProfissionalDAL.DALDTOs;

namespace InovarProfissionalDAL.DALDTOs
{
    /// <summary>A recovery period of the vocational school: its dates, whether it is the active one, and the most subjects and modules a student may sign up for (0: no limit).</summary>
    public partial class DTOEpocasRecuperacao
    {
        public int PK_EpocaRecuperacao { get; set; }
        public string Nome_Epoca { get; set; }
        public bool Epoca_Activa { get; set; }
        public DateTime? DataInicio { get; set; }
        public DateTime? DataFim { get; set; }
        public int _MaximoDisciplinas { get; set; }
        public int _MaximoModulos { get; set; }
    }

    /// <summary>A module a student may recover, with the recovery exam (PK_ProvaRecuperacao above 0) when the student signed up for it.</summary>
    public partial class DTOModulosAlunosEPRecup
    {
        public DTOModulosAlunosEPRecup(int pkProvaRecuperacao, int fkLinhaMatriculaModulo, int fkModulo, string nomeModulo, string codigoModulo, string dataProva,
            bool inscrito, bool realizada, double nota, string horaProva, string salaProva, string assiduidade, bool aprovado, string observacoes)
        {
            PK_ProvaRecuperacao = pkProvaRecuperacao; FK_LinhaMatriculaModulo = fkLinhaMatriculaModulo; FK_Modulo = fkModulo; Nome_Modulo = nomeModulo; Codigo_Modulo = codigoModulo;
            _DataProva = dataProva; Inscrito = inscrito; Realizada = realizada; Nota = nota; _HoraProva = horaProva; _SalaProva = salaProva; _Assiduidade = assiduidade;
            Aprovado = aprovado; Observacoes = observacoes;
        }

        public int PK_ProvaRecuperacao { get; set; }
        public int FK_LinhaMatriculaModulo { get; set; }
        public int FK_Modulo { get; set; }
        public string Nome_Modulo { get; set; }
        public string Codigo_Modulo { get; set; }
        public string _DataProva { get; set; }
        public bool Inscrito { get; set; }
        public bool Realizada { get; set; }
        public double Nota { get; set; }
        public string _HoraProva { get; set; }
        public string _SalaProva { get; set; }
        public string _Assiduidade { get; set; }
        public bool Aprovado { get; set; }
        public string Observacoes { get; set; }
    }

    /// <summary>A subject and the modules of it a student may recover.</summary>
    public partial class DTODisciplinasAlunosEPRecup
    {
        public DTODisciplinasAlunosEPRecup(int fkDisciplina, string nomeDisciplina, int ordem, List<DTOModulosAlunosEPRecup> modulos)
        {
            FK_Discipina = fkDisciplina; Nome_Disciplina = nomeDisciplina; Ordem = ordem; Lista_Modulos = modulos;
        }

        public int FK_Discipina { get; set; }
        public string Nome_Disciplina { get; set; }
        public int Ordem { get; set; }
        public List<DTOModulosAlunosEPRecup> Lista_Modulos { get; set; }
    }
}

namespace InovarProfissionalDAL.DAL
{
    /// <summary>The recovery periods and the recovery exams of the vocational students.</summary>
    public partial class ProvasRecuperacaoService
    {
        internal static DTOEpocasRecuperacao Epoca(DataRow r) => new DTOEpocasRecuperacao
        {
            PK_EpocaRecuperacao = Convert.ToInt32(r["Pk_EpocaRecuperacao"]), Nome_Epoca = r["Nome"] as string ?? "", Epoca_Activa = (bool)r["Activa"],
            DataInicio = r["DataInicio"] as DateTime?, DataFim = r["DataFim"] as DateTime?,
            _MaximoDisciplinas = Convert.ToInt32(r["MaximoDisciplinas"]), _MaximoModulos = Convert.ToInt32(r["MaximoModulos"]),
        };

        /// <summary>The school's recovery periods of the school year, in date order.</summary>
        public List<DTOEpocasRecuperacao> DaListaEpocasRecuperacao(int idEscola, int anoLectivo) =>
            Sql.Q(BdItem.profissional, "SELECT * FROM EpocaRecuperacao WHERE Fk_Escola = @p0 AND AnoLectivo = @p1 ORDER BY DataInicio NULLS LAST, Pk_EpocaRecuperacao", idEscola, anoLectivo)
                .Rows.Cast<DataRow>().Select(Epoca).ToList();

        /// <summary>
        /// The modules the student may recover in the period, by subject: the modules of the enrolment's subject lines the student was
        /// marked in without ever passing (a mark of 9.5 or more), each with its latest mark and the student's recovery exam of the period.
        /// </summary>
        public List<DTODisciplinasAlunosEPRecup> GetProvasRecuperacaoAluno_InovarConsulta(int idEpoca, int idAluno, int idMatricula, string codigoEscola) =>
            Agrupa(Sql.Q(BdItem.profissional,
                "SELECT DISTINCT ON (mo.Pk_Modulo) d.Pk_Disciplina, d.Designacao AS Disciplina, d.Ordem, mo.Pk_Modulo, mo.Numero, mo.Designacao, a.Pk_ModuloAvaliacao, " +
                "p.Pk_ProvaRecuperacao, p.DataProva, p.HoraProva, p.Sala FROM LinhaMatricula l JOIN Modulo mo ON mo.Fk_Disciplina = l.Fk_Disciplina " +
                "JOIN Disciplina d ON d.Pk_Disciplina = l.Fk_Disciplina JOIN ModuloAvaliacao a ON a.Fk_Modulo = mo.Pk_Modulo JOIN Matricula m ON m.Pk_Matricula = a.Fk_Matricula AND m.Fk_Aluno = @p1 " +
                "LEFT JOIN ProvaRecuperacao p ON p.Fk_EpocaRecuperacao = @p0 AND p.Fk_Aluno = @p1 AND p.Fk_LinhaMatriculaModulo IN " +
                "(SELECT x.Pk_ModuloAvaliacao FROM ModuloAvaliacao x JOIN Matricula y ON y.Pk_Matricula = x.Fk_Matricula WHERE y.Fk_Aluno = @p1 AND x.Fk_Modulo = mo.Pk_Modulo) " +
                "WHERE l.Fk_Matricula = @p2 AND NOT EXISTS (SELECT 1 FROM ModuloAvaliacao x JOIN Matricula y ON y.Pk_Matricula = x.Fk_Matricula WHERE y.Fk_Aluno = @p1 " +
                "AND x.Fk_Modulo = mo.Pk_Modulo AND x.Nota ~ '^[0-9]+([.,][0-9]+)?$' AND replace(x.Nota, ',', '.')::numeric >= 9.5) " +
                "ORDER BY mo.Pk_Modulo, a.Data DESC NULLS LAST", idEpoca, idAluno, idMatricula));

        /// <summary>The student's recovery exams of the period, by subject.</summary>
        public List<DTODisciplinasAlunosEPRecup> DaListaDisciplinasModulosAlunoProvaRecuperacao(int idEpoca, int idAluno, bool soRealizadas, bool soAprovadas) =>
            Agrupa(Sql.Q(BdItem.profissional,
                "SELECT d.Pk_Disciplina, d.Designacao AS Disciplina, d.Ordem, mo.Pk_Modulo, mo.Numero, mo.Designacao, a.Pk_ModuloAvaliacao, p.Pk_ProvaRecuperacao, p.DataProva, p.HoraProva, p.Sala " +
                "FROM ProvaRecuperacao p JOIN ModuloAvaliacao a ON a.Pk_ModuloAvaliacao = p.Fk_LinhaMatriculaModulo JOIN Modulo mo ON mo.Pk_Modulo = a.Fk_Modulo " +
                "JOIN Disciplina d ON d.Pk_Disciplina = mo.Fk_Disciplina WHERE p.Fk_EpocaRecuperacao = @p0 AND p.Fk_Aluno = @p1 AND (NOT @p2 OR p.DataProva <= now())",
                idEpoca, idAluno, soRealizadas || soAprovadas));

        private static List<DTODisciplinasAlunosEPRecup> Agrupa(DataTable rows) =>
            rows.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["Pk_Disciplina"])).OrderBy(g => Convert.ToInt32(g.First()["Ordem"]))
                .Select(g => new DTODisciplinasAlunosEPRecup(g.Key, g.First()["Disciplina"] as string ?? "", Convert.ToInt32(g.First()["Ordem"]), g.Select(r =>
                {
                    var prova = r["Pk_ProvaRecuperacao"] == DBNull.Value ? 0 : Convert.ToInt32(r["Pk_ProvaRecuperacao"]);
                    return new DTOModulosAlunosEPRecup(prova, Convert.ToInt32(r["Pk_ModuloAvaliacao"]), Convert.ToInt32(r["Pk_Modulo"]), r["Designacao"] as string ?? "",
                        Convert.ToString(r["Numero"]), r["DataProva"] is DateTime data ? data.ToString("dd/MM/yyyy") : "", prova > 0, false, 0,
                        r["HoraProva"] as string ?? "", r["Sala"] as string ?? "", "", false, "");
                }).OrderBy(m => m.Codigo_Modulo).ToList())).ToList();

        /// <summary>Signs the student up for the modules given (those not yet signed up for) and cancels the exams given, recording who did it and from where.</summary>
        public void SaveInscricaoProvasRecuperacaoAluno_InovarConsulta(int idEpoca, int idAluno, List<DTODisciplinasAlunosEPRecup> inscrever, List<DTOModulosAlunosEPRecup> cancelar,
            string utilizador, string ip)
        {
            using (var cnn = Sql.Open(BdItem.profissional))
            using (var tx = cnn.BeginTransaction())
            {
                // As Sql.Execute, inside the transaction: values as @p0, @p1..., a null written as NULL.
                void Executa(string sql, params object[] valores)
                {
                    using (var cmd = new Npgsql.NpgsqlCommand(sql, cnn, tx))
                    {
                        for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("p" + i, valores[i] ?? DBNull.Value);
                        cmd.ExecuteNonQuery();
                    }
                }
                foreach (var m in inscrever.SelectMany(d => d.Lista_Modulos))
                    Executa("INSERT INTO ProvaRecuperacao (Fk_EpocaRecuperacao, Fk_Aluno, Fk_LinhaMatriculaModulo, Utilizador, IP, DataInscricao) SELECT @p0, @p1, @p2, @p3, @p4, now() " +
                        "WHERE NOT EXISTS (SELECT 1 FROM ProvaRecuperacao WHERE Fk_EpocaRecuperacao = @p0 AND Fk_Aluno = @p1 AND Fk_LinhaMatriculaModulo = @p2)",
                        idEpoca, idAluno, m.FK_LinhaMatriculaModulo, utilizador ?? "", ip ?? "");
                foreach (var m in cancelar)
                    Executa("DELETE FROM ProvaRecuperacao WHERE Pk_ProvaRecuperacao = @p0 AND Fk_EpocaRecuperacao = @p1 AND Fk_Aluno = @p2", m.PK_ProvaRecuperacao, idEpoca, idAluno);
                tx.Commit();
            }
        }
    }
}

namespace InovarServices.GLOBAL_.Profissional
{
    public partial class ProfissionalProvasRecuperacaoService
    {
        /// <summary>The recovery period of that id; an empty one (id 0) when there is none.</summary>
        public DTOEpocasRecuperacao DaEpocaRecuperacao(int idEpoca)
        {
            var rows = Sql.Q(BdItem.profissional, "SELECT * FROM EpocaRecuperacao WHERE Pk_EpocaRecuperacao = @p0", idEpoca);
            return rows.Rows.Count == 0 ? new DTOEpocasRecuperacao() : InovarProfissionalDAL.DAL.ProvasRecuperacaoService.Epoca(rows.Rows[0]);
        }
    }
}

namespace InovarServices.Consulta
{
    public static partial class ProvasRecuperacaoService
    {
        /// <summary>Leaves the vocational staff a notice (Notificacao) that the student signed up for or cancelled recovery exams of the period.</summary>
        public static void NotifyInscricoes(int idAluno, int anoLectivo, string nomeEpoca, bool inscreveu, bool cancelou)
        {
            if (!inscreveu && !cancelou) return;
            var aluno = new InovarDal.DALIDENT.IdentAluno(idAluno);
            var accao = inscreveu && cancelou ? "alterou as inscrições" : inscreveu ? "inscreveu-se" : "cancelou inscrições";
            Sql.Execute(BdItem.profissional, "INSERT INTO Notificacao (Data, Fk_Aluno, AnoLectivo, Assunto, Texto) VALUES (now(), @p0, @p1, @p2, @p3)",
                idAluno, anoLectivo, "Provas de recuperação - " + nomeEpoca, $"O aluno {aluno.Nome} (processo {aluno.NumeroProcesso}) {accao} em provas de recuperação da época {nomeEpoca}.");
        }
    }
}
