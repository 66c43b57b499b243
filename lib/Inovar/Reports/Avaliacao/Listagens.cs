using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InovarServices.EnsinoBasico;

namespace InovarServices.EnsinoBasico.Impressao
{
    /// <summary>The grades of an enrolment in one moment (term number, or semester moment id), one row a subject.</summary>
    internal static class ListagemAvaliacao
    {
        /// <summary>
        /// Columns Disciplina, Classificacao, Alinea, APrevistas, ADadas, AAssistidas, FJustificadas, FInjustificadas, SinteseDescritiva,
        /// AvaliacaoQualitativa; with dominios a row per domain (Dominio, ClassifDominio), with parametros a row per parameter (Parametro, NotaParametro).
        /// With sumarios (and both dates) the lessons given are the class's lesson summaries of the subject between the dates.
        /// </summary>
        public static DataTable Ler(int idMatricula, int idTurma, int momento, bool intercalar, bool sumarios, DateTime? inicio, DateTime? fim, bool dominios = false, bool parametros = false)
        {
            var porSumarios = sumarios && inicio.HasValue && fim.HasValue;
            var sql = "SELECT av.Disciplina, av.Classificacao, av.Alinea, av.APrevistas, av.ADadas, av.AAssistidas, av.FJustificadas, av.FInjustificadas, " +
                "av.SinteseDescritiva, av.Mencao AS AvaliacaoQualitativa" +
                (dominios ? ", COALESCE(o.Dominio, '') AS Dominio, COALESCE(o.Classificacao, '') AS ClassifDominio" : "") +
                (parametros ? ", COALESCE(p.Descricao, '') AS Parametro, COALESCE(pn.NotaDescricao, '') AS NotaParametro" : "") +
                " FROM av " +
                (dominios ? "LEFT JOIN AvaliacaoDominio o ON o.Fk_AvaliacaoPeriodo = av.Pk_AvaliacaoPeriodo " : "") +
                (parametros ? "LEFT JOIN ParametroAvaliacao p ON p.Fk_Disciplina = av.Fk_Disciplina AND (p.Fk_Turma = 0 OR p.Fk_Turma = @p7) " +
                    "LEFT JOIN ParametroAvaliacaoNota pn ON pn.Fk_ParametroAvaliacao = p.Pk_ParametroAvaliacao AND pn.Fk_Matricula = @p0 AND pn.Periodo = @p1 AND pn.Intercalar = @p3 " : "") +
                "ORDER BY av.Ordem, av.Disciplina" + (dominios ? ", o.Ordem" : "") + (parametros ? ", p.Ordem" : "");
            return Avaliacoes.Q(sql, Avaliacoes.Valores(idMatricula, momento, momento, intercalar, inicio, fim, porSumarios, idTurma));
        }

        /// <summary>Renames columns (pairs of old, new name) and adds the total of absences under the given name.</summary>
        public static DataTable Nomes(DataTable tabela, string total, params string[] pares)
        {
            if (total != null)
            {
                tabela.Columns.Add(total, typeof(int));
                foreach (DataRow r in tabela.Rows)
                    r[total] = Convert.ToInt32(r["FJustificadas"]) + Convert.ToInt32(r["FInjustificadas"]);
            }
            for (int i = 0; i + 1 < pares.Length; i += 2)
                if (tabela.Columns.Contains(pares[i])) tabela.Columns[pares[i]].ColumnName = pares[i + 1];
            return tabela;
        }

        /// <summary>The EB056/EB060 layout: Disciplina, Classificacao, Alinea, A_Previstas, A_Dadas, A_Assistidas, F_Justificadas, F_InJustificadas, F_Total, SinteseDescritiva, Avaliacao_Qualitativa, Dominio, Classif_Dominio.</summary>
        public static DataTable LayoutPautaAluno(DataTable tabela) => Nomes(tabela, "F_Total",
            "APrevistas", "A_Previstas", "ADadas", "A_Dadas", "AAssistidas", "A_Assistidas", "FJustificadas", "F_Justificadas", "FInjustificadas", "F_InJustificadas",
            "AvaliacaoQualitativa", "Avaliacao_Qualitativa", "ClassifDominio", "Classif_Dominio");

        /// <summary>The EB003 layout: Disc1, Classif_Disc, Classificacao (qualitative), SD1, Dominio, Classif_Dominio, counts and Total.</summary>
        public static DataTable LayoutIntercalar(DataTable tabela) => Nomes(tabela, "Total",
            "Classificacao", "Classif_Disc", "Disciplina", "Disc1", "AvaliacaoQualitativa", "Classificacao", "SinteseDescritiva", "SD1",
            "ClassifDominio", "Classif_Dominio", "FInjustificadas", "FInJustificadas");

        /// <summary>The dates bounding the lesson counts: the term's, or from the start of the year when the totals are not per term.</summary>
        public static Tuple<DateTime?, DateTime?> Datas(List<DatasPeriodo> datas, int periodo, bool porPeriodo)
        {
            var atual = datas?.FirstOrDefault(x => x.Periodo == periodo);
            if (atual == null) return new Tuple<DateTime?, DateTime?>(null, null);
            return new Tuple<DateTime?, DateTime?>(porPeriodo ? atual.Inicio : datas.Min(x => x.Inicio), atual.Fim);
        }
    }

    /// <summary>The dates a term's sheets are bounded by.</summary>
    public partial class DadosPeriodoParaPautas
    {
        public DateTime DataInicio { get; set; }
        public DateTime DataTermo { get; set; }
        /// <summary>The last date a physical-education situation (e.g. exemption) counts for the term.</summary>
        public DateTime DataMaxSituacaoEF { get; set; }
    }

    public static partial class Helper
    {
        /// <summary>The start and end of the term; desdeInicioAno starts at the first term instead. No dates give the whole calendar.</summary>
        public static DadosPeriodoParaPautas BuildDatasPeriodos(int periodo, List<DatasPeriodo> datas, bool desdeInicioAno)
        {
            var limites = ListagemAvaliacao.Datas(datas, periodo, !desdeInicioAno);
            var fim = limites.Item2 ?? DateTime.MaxValue;
            return new DadosPeriodoParaPautas { DataInicio = limites.Item1 ?? DateTime.MinValue, DataTermo = fim, DataMaxSituacaoEF = fim };
        }
    }

    /// <summary>Interim report sheet of a student (layout EB003): a row per subject and domain.</summary>
    public partial class EB003A
    {
        public DataTable Listar(int idMatricula, int periodo, bool totalPorPeriodo, List<DatasPeriodo> datas, int idTurma, bool usaSumarios, bool mesmaPagina = true)
        {
            var limites = ListagemAvaliacao.Datas(datas, periodo, totalPorPeriodo);
            return ListagemAvaliacao.LayoutIntercalar(ListagemAvaliacao.Ler(idMatricula, idTurma, periodo, true, usaSumarios, limites.Item1, limites.Item2, dominios: mesmaPagina));
        }
    }

    /// <summary>Term report sheet of a student (layout EB056): a row per subject and domain.</summary>
    public partial class EB056
    {
        public DataTable Listar(bool terceiroCiclo, int idTurma, int idMatricula, int periodo, bool calculaSumarios, bool dominios, bool intercalar, bool isLocPerco, bool inclDispensas, DateTime dtMax, DateTime dtEf)
        {
            var inicio = Sql.Scalar(BdItem.Ident, "SELECT P1DataInicio FROM AnoLectivo WHERE Ano = @p0", Sql.Scalar(BdItem.basico, "SELECT AnoLectivo FROM Turma WHERE Pk_Turma = @p0", idTurma)) as DateTime?;
            return ListagemAvaliacao.LayoutPautaAluno(ListagemAvaliacao.Ler(idMatricula, idTurma, periodo, intercalar, calculaSumarios, inicio, dtMax, dominios));
        }

        /// <summary>The interim sheet (lessons and absences from the period's start to its interim date); comParametros gives a row per assessment parameter of each subject.</summary>
        public DataTable ListarA(int idTurma, int idMatricula, int periodo, bool usaSumarios, bool comParametros)
        {
            var limites = ListagemAvaliacao.Datas(new AnoLectivoService().DaListaDatasPeriodosAnoLectivoIntercalar(new InovarDal.DALENSINOBASICO.Turma(idTurma).AnoLectivo), periodo, true);
            return ListagemAvaliacao.LayoutPautaAluno(ListagemAvaliacao.Ler(idMatricula, idTurma, periodo, true, usaSumarios, limites.Item1, limites.Item2, true, comParametros));
        }
    }

    /// <summary>Term report sheet of a student (layout EB060).</summary>
    public partial class EB060
    {
        public DataTable Listar(int anoLectivo, int idTurma, int idMatricula, int periodo, bool calculaSumarios, bool intercalar, bool dominios)
        {
            var limites = ListagemAvaliacao.Datas(new AnoLectivoService().DaListaDatasPeriodos(anoLectivo), periodo, true);
            return ListagemAvaliacao.LayoutPautaAluno(ListagemAvaliacao.Ler(idMatricula, idTurma, periodo, intercalar, calculaSumarios, limites.Item1, limites.Item2, dominios));
        }
    }

    /// <summary>Term report sheet of a student (layout EB061): a row per subject.</summary>
    public partial class EB061
    {
        public DataTable Listar(int idMatricula, int periodo, bool totalPorPeriodo, List<DatasPeriodo> datas, int idTurma, bool calculaSumarios, bool intercalar, bool dominios, bool parametros, bool dispensas)
        {
            var limites = ListagemAvaliacao.Datas(datas, periodo, totalPorPeriodo);
            return ListagemAvaliacao.Nomes(ListagemAvaliacao.Ler(idMatricula, idTurma, periodo, intercalar, calculaSumarios, limites.Item1, limites.Item2, dominios, parametros), "FTotal");
        }

        /// <summary>The name of the student's school year.</summary>
        public static string DaAnoAluno(InovarDal.DALENSINOBASICO.Matricula matricula) => new InovarDal.DALIDENT.NomeAnoEscolar(matricula.Fk_Nivel).Designacao ?? "";
    }
}

namespace InovarServices.Semestres.Relatorios
{
    using InovarServices.EnsinoBasico.Impressao;

    /// <summary>The EB003 interim sheet of a semester moment.</summary>
    public partial class EB003a
    {
        public DataTable Listar(int idMatricula, OrganizacaoPeriodo periodo, int idTurma, bool usaSumarios, bool mesmaPagina = true) =>
            ListagemAvaliacao.LayoutIntercalar(ListagemAvaliacao.Ler(idMatricula, idTurma, periodo?.Id ?? 0, periodo?.Intercalar ?? true, usaSumarios, periodo?.Inicio, periodo?.Fim, dominios: mesmaPagina));
    }

    /// <summary>The EB056 sheet of a semester moment.</summary>
    public partial class EB056
    {
        public DataTable Listar(bool terceiroCiclo, int idTurma, int idMatricula, OrganizacaoPeriodo periodo, bool calculaSumarios, bool dominios, bool intercalar, bool isLocPerco, bool inclDispensas, DateTime dtMax) =>
            ListagemAvaliacao.LayoutPautaAluno(ListagemAvaliacao.Ler(idMatricula, idTurma, periodo?.Id ?? 0, intercalar, calculaSumarios, periodo?.Inicio, dtMax, dominios));
    }

    /// <summary>The EB056 interim sheet of a semester moment.</summary>
    public partial class EB056a
    {
        public DataTable ListarSemestres(int idTurma, int idMatricula, int idAluno, OrganizacaoPeriodo periodo, bool usaSumarios, bool comParametros) =>
            ListagemAvaliacao.LayoutPautaAluno(ListagemAvaliacao.Ler(idMatricula, idTurma, periodo?.Id ?? 0, periodo?.Intercalar ?? true, usaSumarios, periodo?.Inicio, periodo?.Fim, true, comParametros));
    }

    /// <summary>The EB060 sheet of a semester moment.</summary>
    public partial class EB060
    {
        public DataTable Listar(int anoLectivo, int idTurma, int idMatricula, OrganizacaoPeriodo periodo, bool calculaSumarios, bool intercalar, bool dominios) =>
            ListagemAvaliacao.LayoutPautaAluno(ListagemAvaliacao.Ler(idMatricula, idTurma, periodo?.Id ?? 0, intercalar, calculaSumarios, periodo?.Inicio, periodo?.Fim, dominios));
    }

    /// <summary>The EB061 sheet of a semester moment.</summary>
    public partial class EB061
    {
        public DataTable Listar(int idMatricula, OrganizacaoPeriodo periodo, int idTurma, bool calculaSumarios, bool intercalar, bool dominios, bool parametros, bool dispensas) =>
            ListagemAvaliacao.Nomes(ListagemAvaliacao.Ler(idMatricula, idTurma, periodo?.Id ?? 0, intercalar, calculaSumarios, periodo?.Inicio, periodo?.Fim, dominios, parametros), "FTotal");
    }
}

namespace InovarServices.Consulta.Impressao
{
    /// <summary>A student's grades of the school year in a class, every term, printed under the report's id.</summary>
    public abstract class ImpressaoAvaliacaoAno
    {
        public partial class Input
        {
            public int AlunoId { get; set; }
            public int TurmaId { get; set; }
            public string Id { get; set; }
            public DownloadContentType ContentType { get; set; }
        }

        public byte[] Print(Input input)
        {
            var aluno = new InovarDal.DALIDENT.IdentAluno(input.AlunoId);
            var turma = new InovarDal.DALENSINOBASICO.Turma(input.TurmaId);
            var relatorio = new RelatorioBase(input.Id, new { Relatorio = input.Id, Aluno = aluno.Nome, Processo = aluno.NumeroProcesso, Turma = turma.Designacao, AnoLetivo = turma.AnoLectivo });
            var idMatricula = Convert.ToInt32(Sql.Scalar(BdItem.basico, "SELECT COALESCE(max(Pk_Matricula), 0) FROM Matricula WHERE Fk_Aluno = @p0 AND Fk_Turma = @p1", input.AlunoId, input.TurmaId));
            var datas = new EnsinoBasico.AnoLectivoService().DaListaDatasPeriodos(turma.AnoLectivo);
            var tabela = new DataTable();
            for (int periodo = 1; periodo <= 3; periodo++)
            {
                var dp = datas.Find(x => x.Periodo == periodo);
                tabela.Merge(InovarServices.EnsinoBasico.Impressao.Avaliacoes.Q("SELECT @p1 AS Periodo, av.Disciplina, av.Classificacao, av.FJustificadas, av.FInjustificadas FROM av ORDER BY av.Ordem, av.Disciplina",
                    InovarServices.EnsinoBasico.Impressao.Avaliacoes.Valores(idMatricula, periodo, periodo, false, dp?.Inicio, dp?.Fim, false)));
            }
            relatorio.AddSource(tabela);
            return relatorio.ToPDF();
        }
    }

    /// <summary>The year's assessment record of a student (EB017 layout).</summary>
    public partial class EB017 : ImpressaoAvaliacaoAno { }

    /// <summary>The year's assessment record of a student (EB007 layout).</summary>
    public partial class EB007 : ImpressaoAvaliacaoAno { }
}
