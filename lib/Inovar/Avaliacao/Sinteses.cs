using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices.DALDTOs
{
    /// <summary>A subject an enrolment has in a class.</summary>
    public partial class DTODisciplinaAluno
    {
        public int Pk_Disciplina { get; set; }
        public int Fk_GrupoOpcaoDisciplinar { get; set; }
        public string NomeDisciplina { get; set; }
        public int IdTipoDisciplina { get; set; }
    }

    /// <summary>A subject's mark (with its qualitative description and clause) and descriptive synthesis in a period.</summary>
    public partial class DTONotaAlineaSinteseAlunoDisciplina
    {
        public int PK_Disciplina { get; set; }
        public int PK_GrupoOpcaoDisciplinar { get; set; }
        public string Valor { get; set; }
        public string Descricao { get; set; }
        public string Sintese { get; set; }
        /// <summary>A label shown in front of the mark; none is kept for the regular marks.</summary>
        public string NotaFantasia { get; set; }
        public bool IsNota { get; set; }
        public bool NotaIsAlinea { get; set; }
        public string AlineaValor { get; set; }
        public string AlineaDescricao { get; set; }
    }

    /// <summary>A subject's mark in an evaluation moment (semester or interim).</summary>
    public partial class DTONotasFaltasMomento
    {
        public int IdPeriodo { get; set; }
        public bool TemNota { get; set; }
        public bool NotaIsAlinea { get; set; }
        public string Nota { get; set; }
        public string NotaDescricao { get; set; }
        public string AlineaAbreviatura { get; set; }
        public string AlineaDescricao { get; set; }
    }
}

namespace InovarServices.EnsinoBasico
{
    /// <summary>The pedagogical team's summary of a student in an interim assessment.</summary>
    public partial class EquipaPedagogicaSintesesIntercalare
    {
        public string ApreciacaoGlobal { get; set; }
        public string MedidasApoio { get; set; }

        public static implicit operator EquipaPedagogicaSintesesIntercalare(EquipaPedagogicaSintese s) =>
            new EquipaPedagogicaSintesesIntercalare { ApreciacaoGlobal = s.ApreciacaoGlobal, MedidasApoio = s.MedidasApoio };
    }

    public partial class TurmaServiceNovoLayout
    {
        /// <summary>The subjects of the enrolment's lines in the class's offers, in order.</summary>
        public List<DTODisciplinaAluno> DaListaDisciplinasAlunoRegAvaliacoes(int idTurma, int idMatricula, bool regAvaliacoes) =>
            Sql.Q(BdItem.basico,
                "SELECT l.Fk_Disciplina, l.Fk_GrupoOpcaoDisciplinar, l.Fk_TipoDisciplina, d.Designacao FROM (" + InovarDal.DALENSINOBASICO.LinhaMatricula.Linhas + ") l " +
                "JOIN Disciplina d ON d.Pk_Disciplina = l.Fk_Disciplina WHERE l.Fk_Matricula = @p0 AND l.Fk_Turma = @p1 ORDER BY d.Ordem, d.Designacao, l.Fk_GrupoOpcaoDisciplinar",
                idMatricula, idTurma).Rows.Cast<DataRow>().Select(r => new DTODisciplinaAluno
                {
                    Pk_Disciplina = Convert.ToInt32(r["Fk_Disciplina"]), Fk_GrupoOpcaoDisciplinar = Convert.ToInt32(r["Fk_GrupoOpcaoDisciplinar"]),
                    IdTipoDisciplina = Convert.ToInt32(r["Fk_TipoDisciplina"]), NomeDisciplina = r["Designacao"] as string ?? "",
                }).ToList();
    }

    public partial class MatriculasNovoLayoutService
    {
        /// <summary>
        /// The text (Alinea.Texto) of the clause a mark row (AvaliacaoPeriodo a) gives by its value, the one of the enrolment's level first;
        /// null when the clauses have no such value.
        /// </summary>
        internal const string TextoAlinea = "(SELECT l.Texto FROM Alinea l WHERE l.Valor = a.Alinea " +
            "ORDER BY l.Fk_Nivel = (SELECT x.Fk_Nivel FROM Matricula x WHERE x.Pk_Matricula = a.Fk_Matricula) DESC, l.Ordem LIMIT 1)";

        public List<DTONotaAlineaSinteseAlunoDisciplina> DaNotasAlineasSinteseDoAlunoEDisciplinas(int idMatricula, IEnumerable<Tuple<int, int>> disciplinas, int periodo, bool comSintese, bool comAlinea) =>
            Notas(idMatricula, disciplinas, periodo, false, comSintese, comAlinea);

        public List<DTONotaAlineaSinteseAlunoDisciplina> DaNotasAlineasSinteseDoAlunoEDisciplinasIntercalar(int idTurma, int idMatricula, IEnumerable<Tuple<int, int>> disciplinas, int periodo, bool comSintese) =>
            Notas(idMatricula, disciplinas, periodo, true, comSintese, true);

        /// <summary>
        /// One row per subject asked (subject, option group): its mark in the period (AvaliacaoPeriodo) with the clause (its value and
        /// text) and the qualitative mention as description, and the descriptive synthesis; empty texts where there are none.
        /// </summary>
        private static List<DTONotaAlineaSinteseAlunoDisciplina> Notas(int idMatricula, IEnumerable<Tuple<int, int>> disciplinas, int periodo, bool intercalar, bool comSintese, bool comAlinea)
        {
            var pedidas = disciplinas.ToList();
            var rows = Sql.Q(BdItem.basico,
                "SELECT d.Pk_Disciplina, a.Classificacao, a.Alinea, " + TextoAlinea + " AS AlineaTexto, a.SinteseDescritiva, a.Mencao FROM Disciplina d " +
                "LEFT JOIN AvaliacaoPeriodo a ON a.Fk_Disciplina = d.Pk_Disciplina AND a.Fk_Matricula = @p0 AND a.Periodo = @p1 AND a.Intercalar = @p2 " +
                "WHERE d.Pk_Disciplina = ANY(@p3)", idMatricula, periodo, intercalar, pedidas.Select(x => x.Item1).ToArray())
                .Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["Pk_Disciplina"])).ToDictionary(g => g.Key, g => g.First());
            return pedidas.Select(x =>
            {
                rows.TryGetValue(x.Item1, out var r);
                string Texto(string coluna) => r == null ? "" : r[coluna] as string ?? "";
                var alinea = comAlinea ? Texto("Alinea") : "";
                return new DTONotaAlineaSinteseAlunoDisciplina
                {
                    PK_Disciplina = x.Item1, PK_GrupoOpcaoDisciplinar = x.Item2,
                    Valor = Texto("Classificacao"), Descricao = Texto("Mencao"), Sintese = comSintese ? Texto("SinteseDescritiva") : "",
                    IsNota = Texto("Classificacao") != "", NotaIsAlinea = alinea != "", AlineaValor = alinea, AlineaDescricao = comAlinea ? Texto("AlineaTexto") : "",
                };
            }).ToList();
        }
    }
}

namespace InovarServices.Semestres
{
    public static partial class AvaliacaoService
    {
        /// <summary>The subject's mark of the enrolment in each of the moments given (marks are kept under the moment's id), with its clause's value and text.</summary>
        public static List<DTONotasFaltasMomento> GetAvaliacoesDosMomentosDaDisciplina(int idMatricula, int idTurma, int idDisciplina, int idGrupoOpcao, int idTipoDisciplina,
            List<OrganizacaoPeriodo> periodos, string separador, string vazio, bool comAlinea)
        {
            var lista = new List<DTONotasFaltasMomento>();
            foreach (var p in periodos.Where(x => x != null))
            {
                var rows = Sql.Q(BdItem.basico,
                    "SELECT a.Classificacao, a.Alinea, " + EnsinoBasico.MatriculasNovoLayoutService.TextoAlinea + " AS AlineaTexto, a.Mencao FROM AvaliacaoPeriodo a " +
                    "WHERE a.Fk_Matricula = @p0 AND a.Fk_Disciplina = @p1 AND a.Periodo = @p2 AND a.Intercalar = @p3",
                    idMatricula, idDisciplina, p.Id, p.Intercalar);
                if (rows.Rows.Count == 0) continue;
                var r = rows.Rows[0];
                var nota = r["Classificacao"] as string ?? "";
                var alinea = comAlinea ? r["Alinea"] as string ?? "" : "";
                lista.Add(new DTONotasFaltasMomento
                {
                    IdPeriodo = p.Id, TemNota = nota != "", Nota = nota, NotaDescricao = r["Mencao"] as string ?? "",
                    NotaIsAlinea = alinea != "", AlineaAbreviatura = alinea, AlineaDescricao = comAlinea ? r["AlineaTexto"] as string ?? "" : "",
                });
            }
            return lista;
        }
    }

    public static partial class AvaliacaoSintesesService
    {
        /// <summary>
        /// The subject's descriptive synthesis of the enrolment in the moment; "" when none. Its marks are kept under the moment's id with
        /// the moment's interim flag, and the id names one moment (an interim one has its own id), so the id alone finds them; should a
        /// classic term's row share the number, the final one is taken.
        /// </summary>
        public static string GetSintesesDescritiva(int idMatricula, int idDisciplina, int periodo, int idGrupoOpcao, int idTipoDisciplina, int anoLectivo, string separador, string vazio) =>
            Sql.Scalar(BdItem.basico, "SELECT SinteseDescritiva FROM AvaliacaoPeriodo WHERE Fk_Matricula = @p0 AND Fk_Disciplina = @p1 AND Periodo = @p2 ORDER BY Intercalar LIMIT 1",
                idMatricula, idDisciplina, periodo) as string ?? "";
    }
}

namespace i9.Services.AtividadesExtra.Types
{
    /// <summary>A student's assessment in an extra activity.</summary>
    public partial class AvaliacaoAtividade
    {
        public string Nome { get; set; }
        public string Sintese { get; set; }
    }

    public partial class Resultado<T>
    {
        public T Value { get; set; }
    }
}

namespace i9.Services.AtividadesExtra.Services
{
    using i9.Services.AtividadesExtra.Types;

    public static partial class ConsultaService
    {
        /// <summary>The student's extra-activity assessments of the year's term, given up to the date.</summary>
        public static Resultado<List<AvaliacaoAtividade>> GetAvaliacaoAluno(int idAluno, int anoLectivo, int periodo, DateTime ate) => new Resultado<List<AvaliacaoAtividade>>
        {
            Value = Sql.Q(BdItem.basico, "SELECT Atividade, Sintese FROM AtividadeExtraAvaliacao WHERE Fk_Aluno = @p0 AND AnoLectivo = @p1 AND Periodo = @p2 AND (Data IS NULL OR Data <= @p3) ORDER BY Atividade",
                idAluno, anoLectivo, periodo, ate).Rows.Cast<DataRow>().Select(r => new AvaliacaoAtividade { Nome = r["Atividade"] as string ?? "", Sintese = r["Sintese"] as string }).ToList(),
        };
    }
}

namespace InovarProfissionalDAL.DALDTOs
{
    /// <summary>A vocational subject's syntheses (difficulties, strategies, observations) of the three terms.</summary>
    public partial class DTOSinteseEquipaPedagogica
    {
        public string Dificuldades1Periodo { get; set; }
        public string Estrategia1Periodo { get; set; }
        public string _Observacoes1Periodo { get; set; }
        public string Dificuldades2Periodo { get; set; }
        public string Estrategia2Periodo { get; set; }
        public string _Observacoes2Periodo { get; set; }
        public string Dificuldades3Periodo { get; set; }
        public string Estrategia3Periodo { get; set; }
        public string _Observacoes3Periodo { get; set; }
    }

    /// <summary>A subject line's interim synthesis.</summary>
    public partial class DTOSinteseIntercalarProfessor
    {
        public int IdLinhaMatricula { get; set; }
        public string _Dificuldade { get; set; }
        public string _Estrategia { get; set; }
        public string _Observacoes { get; set; }
    }

    /// <summary>A qualitative parameter's appraisal: one of not shown, sometimes shown, shown, not observed.</summary>
    public partial class DTOAvaliacaoQualitativaIntercalar
    {
        public DTOAvaliacaoQualitativaIntercalar(int idParametro, int ordem, string descricao, bool naoRevela, bool revelaPorVezes, bool revela, bool naoObservado,
            int idCurso, int idAno, int idMatricula, int idTurma)
        {
            IdParametro = idParametro; Ordem = ordem; _Descricao = descricao; _NaoRevela = naoRevela; _RevelaPorVezes = revelaPorVezes; _Revela = revela; _NaoObservado = naoObservado;
            IdCurso = idCurso; IdAno = idAno; IdMatricula = idMatricula; IdTurma = idTurma;
        }

        public int IdParametro { get; set; }
        public int Ordem { get; set; }
        public string _Descricao { get; set; }
        public bool _NaoRevela { get; set; }
        public bool _RevelaPorVezes { get; set; }
        public bool _Revela { get; set; }
        public bool _NaoObservado { get; set; }
        public int IdCurso { get; set; }
        public int IdAno { get; set; }
        public int IdMatricula { get; set; }
        public int IdTurma { get; set; }
    }

    /// <summary>The class council's interim synthesis of a student: the qualitative parameters and the observations.</summary>
    public partial class DTOSinteseGlobalIntercalar
    {
        public DTOSinteseGlobalIntercalar(int id, string periodo, List<DTOAvaliacaoQualitativaIntercalar> registoAvaliacao, string observacoes)
        {
            Id = id; Periodo = periodo; _RegistoAvaliacao = registoAvaliacao; _Observacoes = observacoes;
        }

        public int Id { get; set; }
        public string Periodo { get; set; }
        public List<DTOAvaliacaoQualitativaIntercalar> _RegistoAvaliacao { get; set; }
        public string _Observacoes { get; set; }
    }
}

namespace InovarProfissionalDAL.DAL
{
    using InovarProfissionalDAL.DALDTOs;

    /// <summary>The qualitative parameters of the vocational syntheses and their appraisals.</summary>
    internal static class Qualitativos
    {
        /// <summary>The appraisal as an index: 0 not shown, 1 sometimes shown, 2 shown, 3 not observed; -1 none.</summary>
        internal static int Indice(string avaliacao)
        {
            var a = (avaliacao ?? "").ToLowerInvariant().Replace(" ", "").Replace("ã", "a");
            return a == "naorevela" || a == "nr" ? 0 : a == "revelaporvezes" || a == "rpv" ? 1 : a == "revela" || a == "r" ? 2 : a == "naoobservado" || a == "no" ? 3 : -1;
        }

        /// <summary>The qualitative parameters of the class's course and year with the enrolment's appraisal under the period key.</summary>
        internal static List<DTOAvaliacaoQualitativaIntercalar> Ler(int idMatricula, int idTurma, string chave, bool intercalar)
        {
            var turma = InovarServices.GLOBAL_.Profissional.ProfisionalService.GetDadosAnosNomeEscolarTurma(idTurma, 0, false);
            return InovarServices.Profissional.P051.Parametros(idMatricula, InovarServices.Profissional.P051.ParametroQualitativo, turma.IdCurso, turma.IdAno, chave, intercalar)
                .Rows.Cast<DataRow>().Select((r, i) =>
                {
                    var n = Indice(r["Avaliacao"] as string);
                    return new DTOAvaliacaoQualitativaIntercalar(0, i + 1, r["Parametro"] as string ?? "", n == 0, n == 1, n == 2, n == 3, turma.IdCurso, turma.IdAno, idMatricula, idTurma);
                }).ToList();
        }
    }

    public partial class ProfessorService
    {
        /// <summary>The subject's syntheses of the enrolment in the three terms (one row; none when nothing is written).</summary>
        public List<DTOSinteseEquipaPedagogica> DaDadosSintesesEquipaPedagogica(int idMatricula, int idDisciplina)
        {
            var rows = Sql.Q(BdItem.profissional, "SELECT Periodo, Dificuldades, Estrategias, Sintese FROM SinteseDisciplina WHERE Fk_Matricula = @p0 AND Fk_Disciplina = @p1 AND NOT Intercalar",
                idMatricula, idDisciplina).Rows.Cast<DataRow>().ToList();
            if (rows.Count == 0) return new List<DTOSinteseEquipaPedagogica>();
            DataRow P(int n) => rows.FirstOrDefault(r => r["Periodo"] as string == "PERI#" + n);
            string T(int n, string coluna) => P(n)?[coluna] as string;
            return new List<DTOSinteseEquipaPedagogica>
            {
                new DTOSinteseEquipaPedagogica
                {
                    Dificuldades1Periodo = T(1, "Dificuldades"), Estrategia1Periodo = T(1, "Estrategias"), _Observacoes1Periodo = T(1, "Sintese"),
                    Dificuldades2Periodo = T(2, "Dificuldades"), Estrategia2Periodo = T(2, "Estrategias"), _Observacoes2Periodo = T(2, "Sintese"),
                    Dificuldades3Periodo = T(3, "Dificuldades"), Estrategia3Periodo = T(3, "Estrategias"), _Observacoes3Periodo = T(3, "Sintese"),
                },
            };
        }
    }

    public partial class SintesesIntercalaresService
    {
        /// <summary>The interim syntheses of the subject lines under the period key ("PERI#n", "SEME#id").</summary>
        public List<DTOSinteseIntercalarProfessor> GetSinteseIntercalarProfessor(string chave, List<int> idsLinhaMatricula, DateTime inicio, DateTime fim) =>
            Sql.Q(BdItem.profissional,
                "SELECT l.Pk_LinhaMatricula, s.Dificuldades, s.Estrategias, s.Sintese FROM SinteseDisciplina s JOIN LinhaMatricula l ON l.Fk_Matricula = s.Fk_Matricula " +
                "AND l.Fk_Disciplina = s.Fk_Disciplina WHERE l.Pk_LinhaMatricula = ANY(@p0) AND s.Periodo = @p1 AND s.Intercalar", idsLinhaMatricula.ToArray(), chave)
                .Rows.Cast<DataRow>().Select(r => new DTOSinteseIntercalarProfessor
                {
                    IdLinhaMatricula = Convert.ToInt32(r[0]), _Dificuldade = r["Dificuldades"] as string, _Estrategia = r["Estrategias"] as string, _Observacoes = r["Sintese"] as string,
                }).ToList();

        /// <summary>The class council's interim synthesis of the enrolment under the period key: the qualitative parameters and the observations.</summary>
        public DTOSinteseGlobalIntercalar GetDadosSinteseGlobalIntercalar(string chave, int idMatricula, int idAluno, int idTurma, int idEscola)
        {
            var rows = Sql.Q(BdItem.profissional, "SELECT Pk_SinteseAluno, Observacoes FROM SinteseAluno WHERE Fk_Matricula = @p0 AND Periodo = @p1 AND Intercalar", idMatricula, chave);
            return new DTOSinteseGlobalIntercalar(rows.Rows.Count == 0 ? 0 : Convert.ToInt32(rows.Rows[0][0]), chave, Qualitativos.Ler(idMatricula, idTurma, chave, true),
                rows.Rows.Count == 0 ? "" : rows.Rows[0]["Observacoes"] as string ?? "");
        }
    }
}

namespace InovarServices.SemestresProfissional
{
    public static partial class SintesesService
    {
        /// <summary>A subject line's synthesis of a moment.</summary>
        public partial class InformacaoSintese
        {
            public string Dificuldade { get; set; }
            public string Estrategia { get; set; }
            public string Observacoes { get; set; }
        }

        /// <summary>The class council's synthesis of a student in a moment.</summary>
        public partial class SinteseGlobal
        {
            public List<AvaliacaoQualitativa> AvalQual { get; set; } = new List<AvaliacaoQualitativa>();
            public string Observacao { get; set; } = "";

            public partial class AvaliacaoQualitativa
            {
                public AvaliacaoQualitativa(int idParametro, int ordem, string descricao, bool naoRevela, bool revelaPorVezes, bool revela, bool naoObservado,
                    int idCurso, int idAno, int idMatricula, int idTurma)
                {
                    IdParametro = idParametro; Ordem = ordem; Descricao = descricao; TipoNAoRevela = naoRevela; TipoRevelaPorVezes = revelaPorVezes; TipoRevela = revela;
                    TipoNaoObservado = naoObservado; IdCurso = idCurso; IdAno = idAno; IdMatricula = idMatricula; IdTurma = idTurma;
                }

                public int IdParametro { get; set; }
                public int Ordem { get; set; }
                public string Descricao { get; set; }
                public bool TipoNAoRevela { get; set; }
                public bool TipoRevelaPorVezes { get; set; }
                public bool TipoRevela { get; set; }
                public bool TipoNaoObservado { get; set; }
                public int IdCurso { get; set; }
                public int IdAno { get; set; }
                public int IdMatricula { get; set; }
                public int IdTurma { get; set; }
            }
        }

        /// <summary>The line's synthesis of the moment (key "SEME#id"); null when none is written.</summary>
        public static InformacaoSintese DaInformacaoSinteses(int idLinhaMatricula, OrganizacaoPeriodo periodo, int anoLectivo)
        {
            var rows = Sql.Q(BdItem.profissional,
                "SELECT s.Dificuldades, s.Estrategias, s.Sintese FROM SinteseDisciplina s JOIN LinhaMatricula l ON l.Fk_Matricula = s.Fk_Matricula AND l.Fk_Disciplina = s.Fk_Disciplina " +
                "WHERE l.Pk_LinhaMatricula = @p0 AND s.Periodo = @p1 AND s.Intercalar = @p2", idLinhaMatricula, "SEME#" + periodo.Id, periodo.Intercalar);
            if (rows.Rows.Count == 0) return null;
            var r = rows.Rows[0];
            return new InformacaoSintese { Dificuldade = r["Dificuldades"] as string, Estrategia = r["Estrategias"] as string, Observacoes = r["Sintese"] as string };
        }

        /// <summary>The class council's synthesis of the student's enrolment in the class for the moment (key "SEME#id").</summary>
        public static SinteseGlobal DaDadosAvaliacaoEquipaPedagogica(int idAluno, int idTurma, int idPeriodo, int numeroPeriodo)
        {
            var matricula = new InovarProfissionalDAL.DAL.MatriculaService().DaIDMatriculaAluno(idAluno, idTurma, "");
            var chave = "SEME#" + idPeriodo;
            return new SinteseGlobal
            {
                AvalQual = InovarProfissionalDAL.DAL.Qualitativos.Ler(matricula, idTurma, chave, false).Select(q => new SinteseGlobal.AvaliacaoQualitativa(q.IdParametro, q.Ordem,
                    q._Descricao, q._NaoRevela, q._RevelaPorVezes, q._Revela, q._NaoObservado, q.IdCurso, q.IdAno, q.IdMatricula, q.IdTurma)).ToList(),
                Observacao = Sql.Scalar(BdItem.profissional, "SELECT Observacoes FROM SinteseAluno WHERE Fk_Matricula = @p0 AND Periodo = @p1 AND NOT Intercalar", matricula, chave) as string ?? "",
            };
        }
    }
}
