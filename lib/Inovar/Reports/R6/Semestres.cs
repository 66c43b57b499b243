using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.DataStructRegular;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;

namespace InovarDal.IdentOrmModel
{
    /// <summary>A moment (semester, or an interim inside one) of an evaluation organisation (OrganizacaoPeriodo of the Ident database).</summary>
    public partial class OrganizacaoPeriodo
    {
        public int IdOrganizacao { get; set; }
        public string DesignacaoExtensaIntercalarCurta { get; set; }
    }
}

namespace InovarDal.DataAcessFactorys
{
    public static partial class OrganizacaoFactory
    {



        /// <summary>All the moments of an organisation, by start date.</summary>
        public static List<OrganizacaoPeriodo> GetPeriodos(int idOrganizacao) =>
            Ler(Sql.Q(BdItem.Ident, Colunas + "WHERE Fk_Organizacao = @p0 ORDER BY Inicio", idOrganizacao));

    }
}

namespace InovarDal.DataStructRegular
{
    /// <summary>A class's publication settings per term (kept in DadosExtraTurma).</summary>
    public partial class ConfigTurmaAvaliacao
    {
        public bool Publicar1P { get; set; }
        public bool Publicar2P { get; set; }
        public bool Publicar3P { get; set; }
        public bool PublicarSinteses1P { get; set; }
        public bool PublicarSinteses2P { get; set; }
        public bool PublicarSinteses3P { get; set; }
    }

    /// <summary>A class evaluated by semesters: its organisation and the publication of each moment (kept in DadosExtraTurma).</summary>
    public partial class ConfigTurmaAvaliacaoSemestres
    {
        public partial class ConfigComplementarPeriodos
        {
            public int IdPeriodo { get; set; }
            public bool Publicar { get; set; }
            public bool PublicarSinteses { get; set; }
        }

        public int IdOrganizacao { get; set; }
        public List<InovarDal.IdentOrmModel.OrganizacaoPeriodo> Periodos { get; set; } = new List<InovarDal.IdentOrmModel.OrganizacaoPeriodo>();
        public List<ConfigComplementarPeriodos> ConfigExtra { get; set; } = new List<ConfigComplementarPeriodos>();
    }
}

namespace InovarServices.Consulta.Conf
{
    /// <summary>A class's periods and what of them is published, for its teaching type.</summary>
    public partial class Turma
    {
        public partial class Configuracao
        {
            public bool UsaSemestres { get; set; }
            /// <summary>With semesters: each moment and its publication (null when it has none).</summary>
            public Dictionary<OrganizacaoPeriodo, ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos> ConfigSemestres { get; set; } =
                new Dictionary<OrganizacaoPeriodo, ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos>();
            public DateTime Inicio1P { get; set; }
            public DateTime Inicio2P { get; set; }
            public DateTime Inicio3P { get; set; }
            public DateTime Fim1P { get; set; }
            public DateTime Fim2P { get; set; }
            public DateTime Fim3P { get; set; }
            public DateTime Intercalar1P { get; set; }
            public DateTime Intercalar2P { get; set; }
            public DateTime Intercalar3P { get; set; }
            public bool[] PublicarNotas { get; set; } = new bool[4];
            public bool[] PublicarSinteses { get; set; } = new bool[4];
        }

        public Configuracao Conf { get; private set; }

        /// <summary>Reads the class's school year (AnoLectivo table of its database) and its settings in DadosExtraTurma.</summary>
        public Turma(int turmaId, TiposEnsino tipoEnsino = TiposEnsino.Regular)
        {
            var bd = BasesDados.De(tipoEnsino);
            var extra = tipoEnsino == TiposEnsino.Profissional ? new DadosExtraTurmaProfissionalService() : new DadosExtraTurmaService();
            Conf = new Configuracao();
            var ano = Sql.Q(bd, "SELECT a.* FROM AnoLectivo a JOIN Turma t ON t.AnoLectivo = a.Ano WHERE t.Pk_Turma = @p0", turmaId);
            if (ano.Rows.Count > 0)
            {
                var r = ano.Rows[0];
                DateTime D(string c) => r[c] is DateTime d ? d : new DateTime(1900, 1, 1);
                Conf.Inicio1P = D("P1DataInicio"); Conf.Inicio2P = D("P2DataInicio"); Conf.Inicio3P = D("P3DataInicio");
                Conf.Fim1P = D("P1DataFim"); Conf.Fim2P = D("P2DataFim"); Conf.Fim3P = D("P3DataFim");
                Conf.Intercalar1P = D("P1Intercalar"); Conf.Intercalar2P = D("P2Intercalar"); Conf.Intercalar3P = D("P3Intercalar");
                for (int p = 1; p <= 3; p++) Conf.PublicarNotas[p] = r[$"PublicarNotas{p}P"] is bool b && b;
            }

            var semestres = extra.Get<ConfigTurmaAvaliacaoSemestres>(turmaId);
            if (semestres != null && semestres.IdOrganizacao > 0)
            {
                Conf.UsaSemestres = true;
                foreach (var periodo in InovarDal.DataAcessFactorys.OrganizacaoFactory.GetPeriodos(semestres.IdOrganizacao))
                    Conf.ConfigSemestres[periodo] = semestres.ConfigExtra.FirstOrDefault(x => x.IdPeriodo == periodo.Id);
                return;
            }

            var avaliacao = extra.Get<ConfigTurmaAvaliacao>(turmaId);
            if (avaliacao != null)
            {
                Conf.PublicarNotas = new[] { false, avaliacao.Publicar1P, avaliacao.Publicar2P, avaliacao.Publicar3P };
                Conf.PublicarSinteses = new[] { false, avaliacao.PublicarSinteses1P, avaliacao.PublicarSinteses2P, avaliacao.PublicarSinteses3P };
            }
        }

        /// <summary>Whether the grades of the period are published (with semesters, periodo is a moment's id).</summary>
        public bool CanShowScores(int periodo) => Publicado(periodo, c => c.Publicar, Conf.PublicarNotas);

        /// <summary>Whether the team's summaries of the period are published (with semesters, periodo is a moment's id).</summary>
        public bool CanShowSinteses(int periodo) => Publicado(periodo, c => c.PublicarSinteses, Conf.PublicarSinteses);

        private bool Publicado(int periodo, Func<ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos, bool> flag, bool[] porPeriodo)
        {
            if (Conf.UsaSemestres)
            {
                var info = Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo);
                return info.Key != null && info.Value != null && flag(info.Value);
            }
            return periodo >= 1 && periodo <= 3 && porPeriodo[periodo];
        }
    }
}

namespace InovarServices.Semestres
{
    public static partial class MomentosAvaliacaoHelper
    {
    }
}

namespace InovarServices.Semestres.Relatorios
{
    /// <summary>Assessment sheet of a class evaluated by semesters: every moment's grades of the enrolment.</summary>
    public partial class S15
    {
        public DataTable Imprimir(int turmaId, int matriculaId, bool usaSumarios, bool intercalar, bool acumulado)
        {
            var table = new DataTable();
            foreach (var periodo in new Consulta.Conf.Turma(turmaId).Conf.ConfigSemestres.Keys.Where(p => p.Intercalar == intercalar).OrderBy(p => p.Inicio))
            {
                var rows = new S16().Imprimir(matriculaId, turmaId, usaSumarios, intercalar, acumulado, periodo);
                if (!rows.Columns.Contains("Periodo")) rows.Columns.Add("Periodo", typeof(string));
                foreach (DataRow r in rows.Rows) r["Periodo"] = periodo.Designacao;
                table.Merge(rows);
            }
            return table;
        }
    }

    /// <summary>Results of one semester moment: grades stored under the moment's id, absences within its dates.</summary>
    public partial class S16
    {
        public DataTable Imprimir(int matriculaId, int turmaId, bool usaSumarios, bool intercalar, bool acumulado, OrganizacaoPeriodo periodo)
        {
            if (periodo == null) return new DataTable();
            var inicio = acumulado ? new Consulta.Conf.Turma(turmaId).Conf.ConfigSemestres.Keys.Select(p => p.Inicio).DefaultIfEmpty(periodo.Inicio).Min() : periodo.Inicio;
            return EnsinoBasico.MapaAvaliacao.Listar(matriculaId, turmaId, periodo.Id, intercalar || periodo.Intercalar, inicio, periodo.Fim, usaSumarios);
        }
    }
}
