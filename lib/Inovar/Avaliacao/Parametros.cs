using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DTODominiosEParametros;
using SubSonic;

namespace InovarServices.DTODominiosEParametros
{
    /// <summary>A domain (Tipo_E_Dominio) or parameter of a subject and the mark the student got in it.</summary>
    public partial class DTOSintesesParametrosDominiosAvaliacao
    {
        public int PK_ProfessorSinteseDominioAvaliacao { get; set; }
        public string Nome_Dominio { get; set; }
        public string Valor_Avaliacao { get; set; }
        public string Descricao_Avaliacao { get; set; }
        public bool Tipo_E_Dominio { get; set; }
    }

    /// <summary>A vocational subject's domain (EDominio) or parameter with the student's mark.</summary>
    public partial class DTODominioParametroConsulta
    {
        public bool EDominio { get; set; }
        public int IdDominio { get; set; }
        public string Descricao { get; set; }
        public string Nota { get; set; }
        public string NotaDescricao { get; set; }
    }

    /// <summary>A global evaluation parameter of a vocational course and the student's grade in it.</summary>
    public partial class DTOParametroGlobalNota
    {
        public string Parametro { get; set; }
        public string Nota { get; set; }
        public string NotaDescritiva { get; set; }
    }
}

namespace InovarServices.EnsinoBasico
{
    using InovarDal.DALENSINOBASICO;
    using InovarServices.EnsinoBasico.ParametroAvaliacao;

    public partial class ParametroAvaliacaoService
    {
        /// <summary>
        /// The parameters of an enrolment with its grades of the period's final (or interim) assessment: those of every class (Fk_Turma 0)
        /// and those of the class (the enrolment's when turmaId is 0).
        /// </summary>
        public List<InovarServices.DALDTOs.DTOParametroAvaliacaoNota> DaListaParametrosPossiveisMatricula(bool intercalar, int matriculaId, int turmaId, int areaId, TipoParametro tipo, int periodoId) =>
            Sql.Q(BdItem.basico,
                "SELECT p.Descricao, n.NotaDescricao FROM ParametroAvaliacao p LEFT JOIN ParametroAvaliacaoNota n ON n.Fk_ParametroAvaliacao = p.Pk_ParametroAvaliacao " +
                "AND n.Fk_Matricula = @p0 AND n.Periodo = @p4 AND n.Intercalar = @p5 " +
                "WHERE (@p3 = 0 OR (@p3 = 4 AND p.Fk_Disciplina = 0) OR p.Tipo = @p3) AND (@p2 = 0 OR p.Fk_Disciplina = @p2) " +
                "AND p.Fk_Turma IN (0, COALESCE(NULLIF(@p1, 0), (SELECT Fk_Turma FROM Matricula WHERE Pk_Matricula = @p0))) ORDER BY p.Ordem",
                matriculaId, turmaId, areaId, (int)tipo, periodoId, intercalar)
                .Rows.Cast<DataRow>().Select(r => new InovarServices.DALDTOs.DTOParametroAvaliacaoNota { Parametro = r["Descricao"] as string, NotaDescricao = r["NotaDescricao"] as string ?? "" }).ToList();
    }

    /// <summary>The domains and parameters of a regular subject and an enrolment's marks in them.</summary>
    internal static class DominiosParametros
    {
        /// <summary>The domain marks of the subject's mark (AvaliacaoDominio of its AvaliacaoPeriodo), then the subject's parameters (of every class or the enrolment's) with a grade.</summary>
        internal static List<DTOSintesesParametrosDominiosAvaliacao> Ler(int idMatricula, int idDisciplina, int periodo, bool intercalar) =>
            Sql.Q(BdItem.basico,
                "SELECT o.Pk_AvaliacaoDominio AS Pk, o.Dominio AS Nome, o.Classificacao AS Valor, true AS EDominio, o.Ordem FROM AvaliacaoDominio o " +
                "JOIN AvaliacaoPeriodo a ON a.Pk_AvaliacaoPeriodo = o.Fk_AvaliacaoPeriodo WHERE a.Fk_Matricula = @p0 AND a.Fk_Disciplina = @p1 AND a.Periodo = @p2 AND a.Intercalar = @p3 " +
                "UNION ALL SELECT p.Pk_ParametroAvaliacao, p.Descricao, n.NotaDescricao, false, 1000 + p.Ordem FROM ParametroAvaliacao p " +
                "JOIN ParametroAvaliacaoNota n ON n.Fk_ParametroAvaliacao = p.Pk_ParametroAvaliacao AND n.Fk_Matricula = @p0 AND n.Periodo = @p2 AND n.Intercalar = @p3 " +
                "WHERE p.Fk_Disciplina = @p1 AND p.Fk_Turma IN (0, (SELECT Fk_Turma FROM Matricula WHERE Pk_Matricula = @p0)) ORDER BY 5",
                idMatricula, idDisciplina, periodo, intercalar).Rows.Cast<DataRow>().Select(r => new DTOSintesesParametrosDominiosAvaliacao
                {
                    PK_ProfessorSinteseDominioAvaliacao = Convert.ToInt32(r["Pk"]), Nome_Dominio = r["Nome"] as string ?? "", Valor_Avaliacao = r["Valor"] as string ?? "",
                    Descricao_Avaliacao = r["Valor"] as string ?? "", Tipo_E_Dominio = (bool)r["EDominio"],
                }).ToList();

        /// <summary>The enrolment and subject of a subject line.</summary>
        internal static Tuple<int, int> Linha(int idLinha)
        {
            var rows = Sql.Q(BdItem.basico, "SELECT Fk_Matricula, Fk_Disciplina FROM (" + LinhaMatricula.Linhas + ") l WHERE Pk_LinhaMatricula = @p0", idLinha);
            return rows.Rows.Count == 0 ? Tuple.Create(0, 0) : Tuple.Create(Convert.ToInt32(rows.Rows[0][0]), Convert.ToInt32(rows.Rows[0][1]));
        }
    }

    public partial class ProfessorService
    {
        public List<DTOSintesesParametrosDominiosAvaliacao> DaListaParametrosDominiosAvaliacaoSintesesPeriodo(int idMatricula, int idDisciplina, int idGrupoOpcao, int periodo, int anoLectivo, int idAno) =>
            DominiosParametros.Ler(idMatricula, idDisciplina, periodo, false);

        public List<DTOSintesesParametrosDominiosAvaliacao> DaListaParametrosDominiosAvaliacaoSintesesIntercalres(int idMatricula, int idDisciplina, int idGrupoOpcao, int periodo, int anoLectivo, int idAno) =>
            DominiosParametros.Ler(idMatricula, idDisciplina, periodo, true);
    }

    public partial class MatriculasNovoLayoutService
    {
        /// <summary>The marks record of the enrolment's subject line (the line itself); 0 when none.</summary>
        public static int GetIdLinhaMatriculaNota(int idMatricula, int idDisciplina, int idGrupoOpcao) =>
            new MatriculaService().DaIDLinhaMatriculaAlunoPelaMatriculaDisciplina(idMatricula, idDisciplina, idGrupoOpcao);

        /// <summary>The subject line's marks record and its interim descriptive synthesis of the period ("" when none).</summary>
        public Tuple<int, string> DaSinteseDescritivaAlunoIntercalar(int idMatricula, int idDisciplina, int periodo, int idGrupoOpcao) => Tuple.Create(
            GetIdLinhaMatriculaNota(idMatricula, idDisciplina, idGrupoOpcao),
            Sql.Scalar(BdItem.basico, "SELECT SinteseDescritiva FROM AvaliacaoPeriodo WHERE Fk_Matricula = @p0 AND Fk_Disciplina = @p1 AND Periodo = @p2 AND Intercalar", idMatricula, idDisciplina, periodo) as string ?? "");
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class ProfessorService
    {
        /// <summary>The domains and parameters of a secondary subject line's marks record in the period.</summary>
        public List<DTOSintesesParametrosDominiosAvaliacao> DaListaParametrosDominiosAvaliacaoSinteses(int idLinhaMatriculaNota, int periodo, int anoLectivo, int idAno)
        {
            var linha = DominiosParametros.Linha(idLinhaMatriculaNota);
            return DominiosParametros.Ler(linha.Item1, linha.Item2, periodo, false);
        }

        public List<DTOSintesesParametrosDominiosAvaliacao> DaListaParametrosDominiosAvaliacaoSintesesIntercalares(int idLinhaMatriculaNota, int periodo, int anoLectivo, int idAno)
        {
            var linha = DominiosParametros.Linha(idLinhaMatriculaNota);
            return DominiosParametros.Ler(linha.Item1, linha.Item2, periodo, true);
        }
    }
}

namespace InovarServices.Consulta
{
    using InovarServices.Enumeracoes;

    /// <summary>The domains and parameters of a vocational subject with a student's marks.</summary>
    public partial class ParametrosServices
    {
        /// <summary>
        /// The subject's domains (ParametroAvaliacao Tipo 3), each followed by its parameters (Tipo 4), of the class's course and year, with the
        /// enrolment's marks of the period (a term, or a moment id when the class is evaluated by semesters).
        /// </summary>
        public List<DTODominioParametroConsulta> DaDominiosParametrosConsulta(int periodo, bool intercalar, int idTurma, int idAluno, int idMatricula, int idDisciplina, TiposEnsino tipoEnsino)
        {
            var turma = GLOBAL_.Profissional.ProfisionalService.GetDadosAnosNomeEscolarTurma(idTurma, 0, false);
            var chave = (Semestres.MomentosAvaliacaoHelper.PeriodosDaTurma(idTurma, AppItem.Clt).Any() ? "SEME#" : "PERI#") + periodo;
            return Sql.Q(BdItem.profissional,
                "SELECT p.Pk_ParametroAvaliacao, p.Tipo, p.Fk_Dominio, p.Descricao, n.Nota, n.NotaDescritiva FROM ParametroAvaliacao p " +
                "LEFT JOIN ParametroAvaliacaoNota n ON n.Fk_ParametroAvaliacao = p.Pk_ParametroAvaliacao AND n.Fk_Matricula = @p0 AND n.Periodo = @p1 AND n.Intercalar = @p2 " +
                "WHERE p.Tipo IN (3, 4) AND p.Fk_Disciplina = @p3 AND p.Fk_Curso IN (0, @p4) AND p.Fk_Ano IN (0, @p5) " +
                "ORDER BY CASE WHEN p.Tipo = 3 THEN p.Ordem ELSE (SELECT d.Ordem FROM ParametroAvaliacao d WHERE d.Pk_ParametroAvaliacao = p.Fk_Dominio) END, " +
                "CASE WHEN p.Tipo = 3 THEN p.Pk_ParametroAvaliacao ELSE p.Fk_Dominio END, p.Tipo, p.Ordem",
                idMatricula, chave, intercalar, idDisciplina, turma.IdCurso, turma.IdAno).Rows.Cast<DataRow>().Select(r =>
                {
                    var dominio = Convert.ToInt32(r["Tipo"]) == 3;
                    return new DTODominioParametroConsulta
                    {
                        EDominio = dominio, IdDominio = dominio ? Convert.ToInt32(r["Pk_ParametroAvaliacao"]) : Convert.ToInt32(r["Fk_Dominio"]),
                        Descricao = r["Descricao"] as string ?? "", Nota = r["Nota"] as string ?? "", NotaDescricao = r["NotaDescritiva"] as string ?? "",
                    };
                }).ToList();
        }
    }
}

namespace InovarServices
{
    /// <summary>The global evaluation parameters of the vocational courses.</summary>
    public partial class DominiosEParametrosProfissional
    {
        /// <summary>The course and year's global parameters (ParametroAvaliacao Tipo 2) with the enrolment's grade of the period (term, or moment id under semesters).</summary>
        public List<DTOParametroGlobalNota> GetAvaliacoesParametrosGlobais(int idMatricula, int idTurma, int idAno, int idCurso, bool intercalar, int periodo)
        {
            var chave = (Semestres.MomentosAvaliacaoHelper.PeriodosDaTurma(idTurma, AppItem.Clt).Any() ? "SEME#" : "PERI#") + periodo;
            return Sql.Q(BdItem.profissional,
                "SELECT p.Descricao, n.Nota, n.NotaDescritiva FROM ParametroAvaliacao p LEFT JOIN ParametroAvaliacaoNota n ON n.Fk_ParametroAvaliacao = p.Pk_ParametroAvaliacao " +
                "AND n.Fk_Matricula = @p0 AND n.Periodo = @p1 AND n.Intercalar = @p2 WHERE p.Tipo = @p3 AND p.Fk_Curso IN (0, @p4) AND p.Fk_Ano IN (0, @p5) ORDER BY p.Ordem, p.Descricao",
                idMatricula, chave, intercalar, Profissional.P051.ParametroGlobal, idCurso, idAno).Rows.Cast<DataRow>().Select(r => new DTOParametroGlobalNota
                {
                    Parametro = r["Descricao"] as string ?? "", Nota = r["Nota"] as string ?? "", NotaDescritiva = r["NotaDescritiva"] as string ?? "",
                }).ToList();
        }
    }
}

namespace InovarProfissionalDAL.DALDTOs
{
    /// <summary>A qualitative parameter's appraisal in a term synthesis.</summary>
    public partial class DTOAvaliacaoEquipaPedagogica
    {
        public string Descricao { get; set; }
        public bool NaoRevela { get; set; }
        public bool RevelaPorVezes { get; set; }
        public bool Revela { get; set; }
        public bool NaoObservado { get; set; }
    }
}

namespace InovarProfissionalDAL.DAL
{
    using InovarProfissionalDAL.DALDTOs;

    /// <summary>The class council's synthesis of a student in a period (a SinteseAluno row of the vocational database).</summary>
    public partial class EquipaPedagogicaSintese : ActiveRecord<EquipaPedagogicaSintese>
    {
        public EquipaPedagogicaSintese() { }
        public EquipaPedagogicaSintese(object keyId) { LoadByKey(keyId); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("SinteseAluno", DB.Provider);
            table.AddColumn("Pk_SinteseAluno", DbType.Int32, true, true);
            table.AddColumn("Fk_Matricula", DbType.Int32);
            table.AddColumn("Periodo", DbType.String);
            table.AddColumn("Intercalar", DbType.Boolean);
            table.AddColumn("Observacoes", DbType.String);
            return table;
        }

        public int Fk_Matricula => GetColumnValue<int>("Fk_Matricula");
        public string Periodo => GetColumnValue<string>("Periodo");
        public bool Intercalar => GetColumnValue<bool>("Intercalar");
        public string Observacoes => GetColumnValue<string>("Observacoes");
    }

    public partial class ProfessorService
    {
        /// <summary>The class council's (final) synthesis of the student's enrolment in the class for the term; 0 when none.</summary>
        public int DaPKEquipaPedagogicaSinteses(int idAluno, int idTurma, int periodo) =>
            Convert.ToInt32(Sql.Scalar(BdItem.profissional, "SELECT Pk_SinteseAluno FROM SinteseAluno WHERE Fk_Matricula = @p0 AND Periodo = @p1 AND NOT Intercalar",
                new MatriculaService().DaIDMatriculaAluno(idAluno, idTurma, ""), "PERI#" + periodo) ?? 0);

        /// <summary>The qualitative parameters' appraisals of the synthesis (none for no synthesis).</summary>
        public List<DTOAvaliacaoEquipaPedagogica> DaDadosAvaliacaoEquipaPedagogica(int idSintese, int idEscola)
        {
            var sintese = new EquipaPedagogicaSintese(idSintese);
            if (sintese.IsNew) return new List<DTOAvaliacaoEquipaPedagogica>();
            var turma = Convert.ToInt32(Sql.Scalar(BdItem.profissional, "SELECT Fk_Turma FROM Matricula WHERE Pk_Matricula = @p0", sintese.Fk_Matricula) ?? 0);
            return Qualitativos.Ler(sintese.Fk_Matricula, turma, sintese.Periodo, sintese.Intercalar).Select(q => new DTOAvaliacaoEquipaPedagogica
            {
                Descricao = q._Descricao, NaoRevela = q._NaoRevela, RevelaPorVezes = q._RevelaPorVezes, Revela = q._Revela, NaoObservado = q._NaoObservado,
            }).ToList();
        }
    }
}
