using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;

namespace InovarServices.ModelosDeInstrumentosDeAvaliacao
{
    /// <summary>A teaching level (NivelEnsino of the Ident database).</summary>
    public partial class NivelDeEnsino
    {
        public int Id { get; set; }
        public string Designacao { get; set; }

        /// <summary>The teaching level the class is of (Turma.Fk_NivelEnsino of the application's database); none when it has none.</summary>
        public static List<NivelDeEnsino> GetNivelEnsinoTurma(int turmaId, AppItem app)
        {
            var id = InstrumentosDeAvaliacao.GetIDNivelEnsinoTurma(turmaId, app);
            return Sql.Q(BdItem.Ident, "SELECT Pk_NivelEnsino, Designacao FROM NivelEnsino WHERE Pk_NivelEnsino = @p0", id).Rows.Cast<DataRow>()
                .Select(r => new NivelDeEnsino { Id = Convert.ToInt32(r["Pk_NivelEnsino"]), Designacao = r["Designacao"] as string ?? "" }).ToList();
        }
    }

    /// <summary>The mentions of a teaching level's assessment instruments, each over a range of marks (MencaoInstrumentoAvaliacao of the Ident database).</summary>
    public static partial class MencoesInstrumentosDeAvaliacao
    {
        public partial class Mencao
        {
            public string Valor { get; set; }
            public string Descricao { get; set; }
            public int Ordem { get; set; }
            public decimal Inicio { get; set; }
            public decimal Fim { get; set; }
            public bool Positiva { get; set; }
        }

        public static List<Mencao> Get(NivelDeEnsino nivel) =>
            Sql.Q(BdItem.Ident, "SELECT Valor, Descricao, Ordem, Inicio, Fim, Positiva FROM MencaoInstrumentoAvaliacao WHERE Fk_NivelEnsino = @p0 ORDER BY Ordem", nivel.Id)
                .Rows.Cast<DataRow>().Select(r => new Mencao
                {
                    Valor = r["Valor"] as string ?? "",
                    Descricao = r["Descricao"] as string ?? "",
                    Ordem = Convert.ToInt32(r["Ordem"]),
                    Inicio = Convert.ToDecimal(r["Inicio"]),
                    Fim = Convert.ToDecimal(r["Fim"]),
                    Positiva = (bool)r["Positiva"],
                }).ToList();
    }

    public static partial class InstrumentosDeAvaliacao
    {
        /// <summary>A qualitative band: the mention, its description, order, whether it is positive and the marks it covers.</summary>
        public partial class AvaliacaoQualitativa
        {
            public string Mencao { get; set; }
            public string DescricaoMensao { get; set; }
            public int Ordem { get; set; }
            public List<int> Notas { get; set; }
            public bool Positiva { get; set; }
        }

        /// <summary>The class's teaching level; 0 when it has none.</summary>
        public static int GetIDNivelEnsinoTurma(int turmaId, AppItem app) =>
            Sql.Scalar(app == AppItem.Clt ? BdItem.profissional : BdItem.basico, "SELECT Fk_NivelEnsino FROM Turma WHERE Pk_Turma = @p0", turmaId) is int id ? id : 0;

        /// <summary>The school's qualitative bands for the teaching level's courses (AvaliacaoQualitativaCurso of the Ident database), in order; only the positive ones when apenasPositivas.</summary>
        public static List<AvaliacaoQualitativa> DaAvaliacaoQualitativaCurso(int idEscola, int idNivelEnsino, bool apenasPositivas) =>
            Sql.Q(BdItem.Ident, "SELECT Mencao, DescricaoMencao, Positiva, Ordem FROM AvaliacaoQualitativaCurso WHERE Fk_Escola = @p0 AND Fk_NivelEnsino = @p1 AND (Positiva OR NOT @p2) ORDER BY Ordem",
                idEscola, idNivelEnsino, apenasPositivas).Rows.Cast<DataRow>().Select(r => new AvaliacaoQualitativa
                {
                    Mencao = r["Mencao"] as string ?? "",
                    DescricaoMensao = r["DescricaoMencao"] as string ?? "",
                    Positiva = (bool)r["Positiva"],
                    Ordem = Convert.ToInt32(r["Ordem"]),
                }).ToList();
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class UtilService
    {
        /// <summary>The whole numbers from x to y, both included (none when y is below x).</summary>
        public List<int> ForXtoY(int x, int y) => y < x ? new List<int>() : Enumerable.Range(x, y - x + 1).ToList();
    }
}
