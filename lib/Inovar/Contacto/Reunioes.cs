using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices.DALDTOs
{
    public partial class DTOReuniaoEncarregadoEducacao
    {
        public int PK_ReuniaoEncarregadoDeEducacao { get; set; }
        public DateTime Data { get; set; }
        public string Observacoes { get; set; }
        public bool Encerrada { get; set; }
    }

    public partial class DTOReuniaoEncEdcOrdemTrabalho
    {
        public int Ordem { get; set; }
        public string OrdemTrabalho { get; set; }
    }

    /// <summary>A student's booking of a meeting's slot; its date and hour are the slot's.</summary>
    public partial class DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao
    {
        public DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao() { }

        public DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao(int pkConfirmacao, int idBloco, int idAluno, DateTime data, string hora)
        {
            Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao = pkConfirmacao;
            FK_BlocoReuniaoEncarregadoDeEducacao = idBloco;
            FK_Aluno = idAluno;
            DataConfirmacao = data;
            HoraConfirmacao = hora;
        }

        public int Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao { get; set; }
        public int FK_BlocoReuniaoEncarregadoDeEducacao { get; set; }
        public int FK_Aluno { get; set; }
        public DateTime DataConfirmacao { get; set; }
        public string HoraConfirmacao { get; set; }
    }

    public partial class DTOAlunoAutorizadoBlocoReuniao
    {
        public int FK_Aluno { get; set; }
    }

    /// <summary>A meeting's slot seen by one student: who booked it, who may, and the student's own booking (key 0 when none).</summary>
    public partial class DTOInscricaoBlocoReuniaoEncarregadoDeEducao
    {
        public int FK_BlocoReuniaoEncarregadoDeEducacao { get; set; }
        public int FK_ReuniaoEncarregadoDeEducacao { get; set; }
        public DateTime Data { get; set; }
        public string Hora { get; set; }
        public int Lotacao { get; set; }
        public int Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao { get; set; }
        public List<DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao> ListaEncaregadosDeEducacao { get; set; } = new List<DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao>();
        public List<DTOAlunoAutorizadoBlocoReuniao> ListaNumProcessosAlunosAutorizados { get; set; } = new List<DTOAlunoAutorizadoBlocoReuniao>();
    }
}

namespace InovarServices.EnsinoBasico
{
    /// <summary>Parent-teacher meetings of a class (basic-education database).</summary>
    public partial class TurmaServiceNovoLayout
    {
        /// <summary>The class's meetings and their dates.</summary>
        public Dictionary<int, DateTime> DaListaDatasReunioesEncarregadoEducacao(int idTurma) =>
            Datas(Sql.Q(BdItem.basico, "SELECT PK_ReuniaoEncarregadoDeEducacao, Data FROM ReuniaoEncarregadoDeEducacao WHERE Fk_Turma = @p0", idTurma));

        /// <summary>The class's meetings the student was notified of.</summary>
        public Dictionary<int, DateTime> DaListaDatasReunioesEncarregadoEducacaoConsulta(int idTurma, int idAluno) =>
            Datas(Sql.Q(BdItem.basico, "SELECT r.PK_ReuniaoEncarregadoDeEducacao, r.Data FROM ReuniaoEncarregadoDeEducacao r WHERE r.Fk_Turma = @p0 AND EXISTS " +
                "(SELECT 1 FROM ReuniaoEncEdcNotificacao n WHERE n.Fk_ReuniaoEncarregadoDeEducacao = r.PK_ReuniaoEncarregadoDeEducacao AND n.Fk_Aluno = @p1)", idTurma, idAluno));

        public DTOReuniaoEncarregadoEducacao DaDadosReuniaoEncarregadoEducacao(int idReuniao) =>
            Sql.Q(BdItem.basico, "SELECT PK_ReuniaoEncarregadoDeEducacao, Data, Observacoes, Encerrada FROM ReuniaoEncarregadoDeEducacao WHERE PK_ReuniaoEncarregadoDeEducacao = @p0", idReuniao)
                .ToTypedList<DTOReuniaoEncarregadoEducacao>().FirstOrDefault() ?? new DTOReuniaoEncarregadoEducacao();

        public List<DTOReuniaoEncEdcOrdemTrabalho> DaListaOrdemTrabalhoReuniaoEncEdc(int idReuniao) =>
            Sql.Q(BdItem.basico, "SELECT Ordem, OrdemTrabalho FROM ReuniaoEncEdcOrdemTrabalho WHERE Fk_ReuniaoEncarregadoDeEducacao = @p0 ORDER BY Ordem, Pk_ReuniaoEncEdcOrdemTrabalho", idReuniao)
                .ToTypedList<DTOReuniaoEncEdcOrdemTrabalho>();

        private static Dictionary<int, DateTime> Datas(DataTable rows) => rows.Rows.Cast<DataRow>().ToDictionary(r => r.Field<int>(0), r => r.Field<DateTime>(1));
    }

    /// <summary>The slots of the meetings, who may book each, and the bookings.</summary>
    public partial class BlocosReunioesEncarregadosDeEducacaoService
    {
        /// <summary>The meeting's slots the student may book.</summary>
        public List<DTOInscricaoBlocoReuniaoEncarregadoDeEducao> GetInscricoesBlocosReunioesEncaregadosDeEducacao(int idReuniao, int idAluno) =>
            Sql.Q(BdItem.basico, "SELECT b.Pk_BlocoReuniaoEncarregadoDeEducacao FROM BlocoReuniaoEncarregadoDeEducacao b WHERE b.Fk_ReuniaoEncarregadoDeEducacao = @p0 AND EXISTS " +
                "(SELECT 1 FROM BlocoReuniaoEncEdcAluno a WHERE a.Fk_BlocoReuniaoEncarregadoDeEducacao = b.Pk_BlocoReuniaoEncarregadoDeEducacao AND a.Fk_Aluno = @p1)", idReuniao, idAluno)
                .Rows.Cast<DataRow>().Select(r => GetInscricaoBlocosReunioesEncaregadosDeEducacao(r.Field<int>(0), idAluno)).ToList();

        /// <summary>One slot as the student sees it; an empty one when the slot doesn't exist.</summary>
        public DTOInscricaoBlocoReuniaoEncarregadoDeEducao GetInscricaoBlocosReunioesEncaregadosDeEducacao(int idBloco, int idAluno)
        {
            var dto = Sql.Q(BdItem.basico, "SELECT Pk_BlocoReuniaoEncarregadoDeEducacao AS FK_BlocoReuniaoEncarregadoDeEducacao, Fk_ReuniaoEncarregadoDeEducacao AS FK_ReuniaoEncarregadoDeEducacao, " +
                "Data, Hora, Lotacao FROM BlocoReuniaoEncarregadoDeEducacao WHERE Pk_BlocoReuniaoEncarregadoDeEducacao = @p0", idBloco)
                .ToTypedList<DTOInscricaoBlocoReuniaoEncarregadoDeEducao>().FirstOrDefault() ?? new DTOInscricaoBlocoReuniaoEncarregadoDeEducao();
            dto.ListaEncaregadosDeEducacao = GetAlunosConfirmadosBlocoReuniao(idBloco);
            dto.Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao = dto.ListaEncaregadosDeEducacao.FirstOrDefault(x => x.FK_Aluno == idAluno)?.Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao ?? 0;
            dto.ListaNumProcessosAlunosAutorizados = Sql.Q(BdItem.basico, "SELECT Fk_Aluno AS FK_Aluno FROM BlocoReuniaoEncEdcAluno WHERE Fk_BlocoReuniaoEncarregadoDeEducacao = @p0", idBloco)
                .ToTypedList<DTOAlunoAutorizadoBlocoReuniao>();
            return dto;
        }

        public List<DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao> GetAlunosConfirmadosBlocoReuniao(int idBloco) =>
            Sql.Q(BdItem.basico, "SELECT Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao, Fk_BlocoReuniaoEncarregadoDeEducacao AS FK_BlocoReuniaoEncarregadoDeEducacao, Fk_Aluno AS FK_Aluno, " +
                "DataConfirmacao, HoraConfirmacao FROM ConfirmacaoBlocoReuniaoEncarregadoDeEducacao WHERE Fk_BlocoReuniaoEncarregadoDeEducacao = @p0 ORDER BY Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao", idBloco)
                .ToTypedList<DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao>();

        /// <summary>True when the slot's bookings have reached its capacity.</summary>
        public bool BlocoIsFull(int idBloco) => Convert.ToBoolean(Sql.Scalar(BdItem.basico,
            "SELECT count(c.Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao) >= b.Lotacao FROM BlocoReuniaoEncarregadoDeEducacao b LEFT JOIN ConfirmacaoBlocoReuniaoEncarregadoDeEducacao c " +
            "ON c.Fk_BlocoReuniaoEncarregadoDeEducacao = b.Pk_BlocoReuniaoEncarregadoDeEducacao WHERE b.Pk_BlocoReuniaoEncarregadoDeEducacao = @p0 GROUP BY b.Lotacao", idBloco) ?? true);

        public bool GetSeReuniaoEncerrada(int idReuniao) =>
            Sql.Scalar(BdItem.basico, "SELECT Encerrada FROM ReuniaoEncarregadoDeEducacao WHERE PK_ReuniaoEncarregadoDeEducacao = @p0", idReuniao) as bool? ?? false;

        /// <summary>Saves the booking under its key, or as a new one when the key is 0.</summary>
        public void SaveConfirmacaoBlocoReuniaoEncarregadoDeEducacao(DTOConfirmacaoBlocoReuniaoEncarregadoDeEducacao dto)
        {
            if (dto.Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao > 0)
                Sql.Execute(BdItem.basico, "UPDATE ConfirmacaoBlocoReuniaoEncarregadoDeEducacao SET Fk_BlocoReuniaoEncarregadoDeEducacao = @p1, Fk_Aluno = @p2, DataConfirmacao = @p3, HoraConfirmacao = @p4 " +
                    "WHERE Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao = @p0", dto.Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao, dto.FK_BlocoReuniaoEncarregadoDeEducacao, dto.FK_Aluno, dto.DataConfirmacao, dto.HoraConfirmacao);
            else
                Sql.Execute(BdItem.basico, "INSERT INTO ConfirmacaoBlocoReuniaoEncarregadoDeEducacao (Fk_BlocoReuniaoEncarregadoDeEducacao, Fk_Aluno, DataConfirmacao, HoraConfirmacao) VALUES (@p0, @p1, @p2, @p3)",
                    dto.FK_BlocoReuniaoEncarregadoDeEducacao, dto.FK_Aluno, dto.DataConfirmacao, dto.HoraConfirmacao);
        }

        public void DeleteConfirmacaoBlocoReuniaoEncarregadoDeEducacao(int pkConfirmacao) =>
            Sql.Execute(BdItem.basico, "DELETE FROM ConfirmacaoBlocoReuniaoEncarregadoDeEducacao WHERE Pk_ConfirmacaoBlocoReuniaoEncarregadoDeEducacao = @p0", pkConfirmacao);
    }

    public static partial class UtilService
    {
        /// <summary>The identification of each of the students that has one.</summary>
        public static Dictionary<int, InovarDal.DALIDENT.IdentAluno> DaIdentAlunos(IEnumerable<int> idsAlunos) =>
            idsAlunos.Distinct().Select(id => new InovarDal.DALIDENT.IdentAluno(id)).Where(a => a.IsLoaded).ToDictionary(a => a.Pk_IdentAluno);
    }
}

namespace InovarServices.Consulta.Administracao
{
    public partial class Preferences
    {
        /// <summary>Whether guardians see who booked a meeting's slot.</summary>
        public bool ReunioesVisivel { get; set; }
        /// <summary>Whether guardians see only the meetings their student was notified of.</summary>
        public bool UsaValidacaoEmail { get; set; }
    }
}
