using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.Consulta;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;

// Namespaces the day-to-day routes import before using any of their types.
namespace InovarMais.Core.Authorize { internal static class NamespaceMarkerDiaEscolar { } }
namespace InovarServices.Eventos { internal static class NamespaceMarkerDiaEscolar { } }
namespace ConsultaAlunos.Modules { internal static class NamespaceMarkerDiaEscolar { } }
namespace ConsultaAlunos.Controllers.Sumarios.Extensions { internal static class NamespaceMarkerDiaEscolar { } }

namespace InovarServices.Enumeracoes
{
    /// <summary>The kinds of absence (TipoFalta table of the MISI database holds their descriptions).</summary>
    public enum TipoFalta
    {
        Presenca = 1, FaltaMaterial = 2, ParticipaçãoDisciplinar = 3, Pontualidade = 4, TPC = 5, TrocaDeDisciplina = 6, Outro = 7,
    }
}

namespace i9.Services.Responses
{
    /// <summary>A service's answer: Ok with the value, or not Ok with the reason.</summary>
    public partial class Resposta<T>
    {
        public bool Ok { get; set; }
        public T Value { get; set; }
        public string Mensagem { get; set; }

        public static Resposta<T> Sucesso(T value) => new Resposta<T> { Ok = true, Value = value };

        public static Resposta<T> Erro(string mensagem) => new Resposta<T> { Ok = false, Mensagem = mensagem };
    }
}

namespace InovarServices.DALDTOs
{
    /// <summary>A test or other assessment marked for a class in a subject.</summary>
    public partial class DTOAvaliacaoAluno
    {
        public int Fk_Professor { get; set; }
        public DateTime DataAvaliacao { get; set; }
        public string HoraInicio { get; set; }
        public string HoraTermo { get; set; }
        public string Nome_Disciplina { get; set; }
        public string TipoAvaliacao { get; set; }
        public string Comentarios { get; set; }
    }
}

namespace InovarServices.Consulta
{
    /// <summary>Where an agenda entry comes from.</summary>
    public enum FonteAgenda { Horario = 1, Avaliacoes = 2, AtividadesExtra = 3, Agenda = 4 }

    /// <summary>An absence in a lesson, as the agenda shows it.</summary>
    public partial class DetalheFaltaParaCelulaHorario
    {
        public int Tipo { get; set; }
        public string Descricao { get; set; }
        /// <summary>A presence absence not yet justified: the guardian may still justify it.</summary>
        public bool Justificavel { get; set; }
    }

    public partial class Evento
    {
        public Evento() { }

        public Evento(DateTime data, string horas, string disciplina, string professor, string descricao, DateTime dataInicio, DateTime dataTermo, FonteAgenda fonte, string informacao = null)
        {
            Data = data;
            Horas = horas;
            Disciplina = disciplina;
            Professor = professor;
            Descricao = descricao;
            DataInicio = dataInicio;
            DataTermo = dataTermo;
            Fonte = fonte;
            Informacao = informacao;
        }

        /// <summary>The timetable slot the lesson comes from; 0 for other entries.</summary>
        public int IdHorario { get; set; }
        /// <summary>"hh:mm-hh:mm".</summary>
        public string Horas { get; set; }
        public string Professor { get; set; }
        public FonteAgenda Fonte { get; set; } = FonteAgenda.Horario;
        public string Informacao { get; set; }
        public List<DetalheFaltaParaCelulaHorario> DetalheFaltas { get; set; }
        /// <summary>The type of the lesson's first absence; 0 when it has none.</summary>
        public int TipoFaltaPrincipal => DetalheFaltas != null && DetalheFaltas.Any() ? DetalheFaltas[0].Tipo : 0;
    }

    public partial class AgendaLoader
    {
        /// <summary>The entries the teachers wrote in the agenda of a regular enrolment's class between the dates.</summary>
        public List<Evento> LoadAgendaRegular(int matriculaId, DateTime dataInicio, DateTime dataFim) => AgendaTurma(BdItem.basico, matriculaId, dataInicio, dataFim);

        /// <summary>The entries of a vocational enrolment's class agenda and the assessments marked for the class, between the dates.</summary>
        public List<Evento> LoadAgendaPro(int matriculaId, DateTime dataInicio, DateTime dataFim) =>
            AgendaTurma(BdItem.profissional, matriculaId, dataInicio, dataFim).Concat(Avaliacoes(BdItem.profissional, matriculaId, dataInicio, dataFim)).ToList();

        private static List<Evento> AgendaTurma(BdItem bd, int matriculaId, DateTime dataInicio, DateTime dataFim)
        {
            var rows = Sql.Q(bd, "SELECT a.Data, a.HoraInicio, a.HoraTermo, a.Descricao, a.Fk_Professor, d.Designacao FROM AgendaTurma a JOIN Matricula m ON m.Fk_Turma = a.Fk_Turma " +
                      "LEFT JOIN Disciplina d ON d.Pk_Disciplina = a.Fk_Disciplina WHERE m.Pk_Matricula = @p0 AND a.Data >= @p1 AND a.Data < @p2 ORDER BY a.Data, a.HoraInicio",
                matriculaId, dataInicio.Date, dataFim.Date.AddDays(1)).Rows.Cast<DataRow>().ToList();
            var professores = NomesReduzidos(rows);
            return rows.Select(r =>
            {
                var dia = (DateTime)r["Data"];
                return new Evento(dia, $"{r["HoraInicio"]}-{r["HoraTermo"]}", r["Designacao"] as string ?? "", Nome(professores, r),
                    r["Descricao"] as string ?? "", dia + Hora(r["HoraInicio"] as string), dia + Hora(r["HoraTermo"] as string), FonteAgenda.Agenda);
            }).ToList();
        }

        /// <summary>The short names (the full one when a teacher has none) of the rows' teachers (Fk_Professor), read once.</summary>
        private static Dictionary<int, string> NomesReduzidos(IEnumerable<DataRow> rows) =>
            EnsinoBasico.UtilService.HashNomesProfessores(rows.Select(r => Convert.ToInt32(r["Fk_Professor"])).Distinct().ToList(), true);

        /// <summary>The name of the row's teacher; "" when the teacher is unknown.</summary>
        private static string Nome(Dictionary<int, string> professores, DataRow r) => professores.TryGetValue(Convert.ToInt32(r["Fk_Professor"]), out var nome) ? nome : "";

        /// <summary>An entry's "hh:mm" time of day; midnight (0) for an entry without one or with text that is no time.</summary>
        private static TimeSpan Hora(string hora) => TimeSpan.TryParse(hora, System.Globalization.CultureInfo.InvariantCulture, out var t) ? t : TimeSpan.Zero;

        /// <summary>The assessments marked for the enrolment's class, as agenda entries.</summary>
        private static IEnumerable<Evento> Avaliacoes(BdItem bd, int matriculaId, DateTime dataInicio, DateTime dataFim) =>
            EnsinoBasico.ProfessorService.Avaliacoes(bd, matriculaId, dataInicio, dataFim).Select(a => new Evento(a.DataAvaliacao.Date, $"{a.HoraInicio}-{a.HoraTermo}", a.Nome_Disciplina,
                "", $"{a.TipoAvaliacao} ({a.Nome_Disciplina})", a.DataAvaliacao.Date + Hora(a.HoraInicio), a.DataAvaliacao.Date + Hora(a.HoraTermo),
                FonteAgenda.Avaliacoes, a.Comentarios));

        /// <summary>
        /// The lessons of the enrolment's timetable between the dates, each with its slot id and, when the absences are shown, the
        /// enrolment's absences on that day in that subject at that time; then the class agenda's entries and the assessments marked.
        /// </summary>
        public List<Evento> LoadAgendaComHorario(int matriculaId, DateTime dataInicio, DateTime dataFim, TiposEnsino tipoEnsino, bool mostraAssiduidade)
        {
            var bd = BasesDados.De(tipoEnsino);
            var slots = Sql.Q(bd,
                "SELECT h.Pk_Horario, h.Fk_Disciplina, h.DiaSemana, h.HoraInicio, h.HoraTermo, h.Fk_Professor, d.Designacao, d.Abreviatura FROM Horario h " +
                "JOIN Disciplina d ON d.Pk_Disciplina = h.Fk_Disciplina JOIN Matricula m ON m.Fk_Turma = h.Fk_Turma WHERE m.Pk_Matricula = @p0", matriculaId).Rows.Cast<DataRow>().ToList();
            var faltas = mostraAssiduidade ? Faltas(bd, matriculaId, dataInicio, dataFim) : new List<DataRow>();
            var tipos = TiposFalta.Descricoes();
            var professores = NomesReduzidos(slots);
            var eventos = new List<Evento>();
            for (var dia = dataInicio.Date; dia <= dataFim.Date; dia = dia.AddDays(1))
            {
                foreach (var s in slots.Where(r => Convert.ToInt32(r["DiaSemana"]) == (int)dia.DayOfWeek))
                {
                    var inicio = dia + (TimeSpan)s["HoraInicio"];
                    var professor = Nome(professores, s);
                    var detalhe = faltas.Where(f => ((DateTime)f["Data"]).Date == dia && Convert.ToInt32(f["Fk_Disciplina"]) == Convert.ToInt32(s["Fk_Disciplina"])
                                                    && (string.IsNullOrEmpty(f["Hora"] as string) || ((string)f["Hora"]).StartsWith(inicio.ToString("HH:mm"))))
                        .Select(f => Detalhe(Convert.ToInt32(f["Fk_TipoFalta"]), (bool)f["Justificada"], tipos)).ToList();
                    eventos.Add(new Evento(dia, $"{inicio:HH:mm}-{dia + (TimeSpan)s["HoraTermo"]:HH:mm}", s["Designacao"] as string ?? "", professor,
                        s["Designacao"] as string ?? "", inicio, dia + (TimeSpan)s["HoraTermo"], FonteAgenda.Horario)
                    {
                        IdHorario = Convert.ToInt32(s["Pk_Horario"]),
                        DescricaoAbreviada = s["Abreviatura"] as string,
                        _MostraNomeDocenteCelulaHorario = professor != "",
                        _NomeReduzidoDocenteParaCelulaHorario = professor,
                        DetalheFaltas = detalhe.Any() ? detalhe : null,
                    });
                }
            }
            eventos.AddRange(AgendaTurma(bd, matriculaId, dataInicio, dataFim));
            eventos.AddRange(Avaliacoes(bd, matriculaId, dataInicio, dataFim));
            return eventos;
        }

        private static List<DataRow> Faltas(BdItem bd, int matriculaId, DateTime dataInicio, DateTime dataFim) =>
            Sql.Q(bd, "SELECT Data, Hora, Fk_Disciplina, Fk_TipoFalta, Justificada FROM Falta WHERE Fk_Matricula = @p0 AND Data >= @p1 AND Data < @p2 ORDER BY Data, Pk_Falta",
                matriculaId, dataInicio.Date, dataFim.Date.AddDays(1)).Rows.Cast<DataRow>().ToList();

        private static DetalheFaltaParaCelulaHorario Detalhe(int tipo, bool justificada, Dictionary<int, string> tipos) => new DetalheFaltaParaCelulaHorario
        {
            Tipo = tipo,
            Descricao = tipos.TryGetValue(tipo, out var d) ? d + (justificada ? " (justificada)" : "") : "",
            Justificavel = tipo == (int)TipoFalta.Presenca && !justificada,
        };
    }

    /// <summary>The absence types' descriptions (the MISI database's TipoFalta rows, as TipoFaltumCollection loads them) by id.</summary>
    internal static class TiposFalta
    {
        public static Dictionary<int, string> Descricoes() =>
            new InovarDal.DALMISI.TipoFaltumCollection().Load().ToDictionary(x => x.Pk_TipoFalta, x => x.Descricao ?? "");
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class ProfessorService
    {
        /// <summary>The assessments marked for the enrolment's class between the dates, in date order.</summary>
        public List<DTOAvaliacaoAluno> DaListaAvaliacoesAluno(int matriculaId, DateTime dataInicio, DateTime dataFim) => Avaliacoes(BdItem.basico, matriculaId, dataInicio, dataFim);

        internal static List<DTOAvaliacaoAluno> Avaliacoes(BdItem bd, int matriculaId, DateTime dataInicio, DateTime dataFim) =>
            Sql.Q(bd, "SELECT a.Fk_Professor, a.DataAvaliacao, a.HoraInicio, a.HoraTermo, d.Designacao, a.TipoAvaliacao, a.Comentarios FROM MarcacaoAvaliacao a " +
                      "JOIN Matricula m ON m.Fk_Turma = a.Fk_Turma LEFT JOIN Disciplina d ON d.Pk_Disciplina = a.Fk_Disciplina " +
                      "WHERE m.Pk_Matricula = @p0 AND a.DataAvaliacao >= @p1 AND a.DataAvaliacao < @p2 ORDER BY a.DataAvaliacao, a.HoraInicio",
                matriculaId, dataInicio.Date, dataFim.Date.AddDays(1)).Rows.Cast<DataRow>().Select(r => new DTOAvaliacaoAluno
                {
                    Fk_Professor = Convert.ToInt32(r["Fk_Professor"]),
                    DataAvaliacao = (DateTime)r["DataAvaliacao"],
                    HoraInicio = r["HoraInicio"] as string ?? "",
                    HoraTermo = r["HoraTermo"] as string ?? "",
                    Nome_Disciplina = r["Designacao"] as string ?? "",
                    TipoAvaliacao = r["TipoAvaliacao"] as string ?? "",
                    Comentarios = r["Comentarios"] as string ?? "",
                }).ToList();
    }

    public partial class UtilService
    {
        /// <summary>Each teacher's name (Ident database) by id; reduzido gives the short name.</summary>
        public static Dictionary<int, string> HashNomesProfessores(List<int> idsProfessor, bool reduzido) =>
            Sql.Q(BdItem.Ident, "SELECT Pk_Professor, Nome, NomeReduzido FROM Professor WHERE Pk_Professor = ANY(@p0)", idsProfessor.ToArray()).Rows.Cast<DataRow>()
                .ToDictionary(r => Convert.ToInt32(r["Pk_Professor"]), r => (reduzido ? r["NomeReduzido"] as string : null) ?? r["Nome"] as string ?? "");
    }
}

namespace InovarServices.Services
{
    /// <summary>A guardian's messages about a lesson of the timetable, kept for the school (Ident database).</summary>
    public static partial class HorarioMensagemEEService
    {
        /// <summary>Stores the message about the lesson; false, storing nothing, for an empty message.</summary>
        public static bool EnviaMensagem(string mensagem, int idHorario, int idMatricula, int idAluno, AppItem app, string userName, string ip)
        {
            if (string.IsNullOrWhiteSpace(mensagem)) return false;
            Sql.Execute(BdItem.Ident,
                "INSERT INTO HorarioMensagemEE (IdHorario, Aplicacao, Fk_Matricula, Fk_Aluno, Mensagem, Utilizador, IP, Data) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                idHorario, (int)app, idMatricula, idAluno, mensagem.Trim(), userName ?? "", ip ?? "", DateTime.Now);
            return true;
        }
    }
}

namespace i9.Services.AtividadesExtra.Services
{
    public static partial class HorarioService
    {
        /// <summary>The student's sessions of extracurricular activities in the school year between the dates.</summary>
        public static i9.Services.Responses.Resposta<List<Evento>> GetHorarioAlunoConsulta(int anoLectivo, int alunoId, DateTime dataInicio, DateTime dataFim)
        {
            try
            {
                return i9.Services.Responses.Resposta<List<Evento>>.Sucesso(Sql.Q(BdItem.basico,
                    "SELECT Atividade, Data, HoraInicio, HoraTermo FROM AtividadeExtraHorario WHERE AnoLectivo = @p0 AND Fk_Aluno = @p1 AND Data >= @p2 AND Data < @p3 ORDER BY Data, HoraInicio",
                    anoLectivo, alunoId, dataInicio.Date, dataFim.Date.AddDays(1)).Rows.Cast<DataRow>().Select(r =>
                    {
                        var dia = (DateTime)r["Data"];
                        var inicio = dia + (TimeSpan)r["HoraInicio"];
                        var termo = dia + (TimeSpan)r["HoraTermo"];
                        return new Evento(dia, $"{inicio:HH:mm}-{termo:HH:mm}", "", "", r["Atividade"] as string ?? "", inicio, termo, FonteAgenda.AtividadesExtra);
                    }).ToList());
            }
            catch (Exception ex)
            {
                return i9.Services.Responses.Resposta<List<Evento>>.Erro(ex.Message);
            }
        }
    }
}

namespace InovarDal.DataStructRegular
{
    public partial class ConfigTurmaSMS
    {
        /// <summary>Guardians may send the teachers messages about coming lessons.</summary>
        public bool EEPodeEnviarMensagensDocentes { get; set; }
    }
}

namespace InovarMais.Core.Extensions
{
    public static partial class DateExt
    {
        /// <summary>The date as yyyy-MM-dd, as the routes' date segments take it.</summary>
        public static string To_yyyymmdd_ZeroPadded(this DateTime date) => date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace InovarMais.Core.Extensions.Collections
{
    public static class DistinctExt
    {
        /// <summary>The distinct values the selector gives, in the order they first appear.</summary>
        public static List<TKey> Distinct<T, TKey>(this IEnumerable<T> items, Func<T, TKey> selector) => items.Select(selector).Distinct().ToList();
    }
}
