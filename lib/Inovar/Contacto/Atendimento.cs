/*
 * Handles guardians' appointments with a class director: it reads the director's weekly hours,
 * records requests, lists and cancels appointments, and issues a QR-code access pass as a PDF or
 * by e-mail. The director and the director's hours come from the teaching type's own database,
 * while the appointments are kept in the Ident database with a TipoEnsino column. Every
 * appointment read (list, detail, cancel, QR code) goes through Ler, and Aberto decides whether an
 * appointment is still open. ImprimirQRCode returns an empty array for anything not scheduled, and
 * EnviarParaEmailQRCode sends nothing in that case.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;
using QRCoder;

namespace InovarServices.GLOBAL_
{
    public partial class TurmaService
    {
        /// <summary>The class director (a teacher id) of a class of the teaching type's database (regular, vocational or adult); 0 when none.</summary>
        public static int GetIdDirectorTurma(TiposEnsino tipoEnsino, int idTurma) =>
            Convert.ToInt32(Sql.Scalar(BasesDados.De(tipoEnsino), "SELECT Fk_DirectorTurma FROM Turma WHERE Pk_Turma = @p0", idTurma) ?? 0);
    }
}

namespace InovarServices.Consulta.Atendimento
{
    /// <summary>
    /// Stored as an int in AtendimentoDT.Estado. Pedir writes 1 and Cancelar writes 3, and Aberto
    /// treats both 1 and 2 as open.
    /// </summary>
    public enum EstadoAtendimentoDT { Pedido = 1, Agendado = 2, Cancelado = 3 }

    /// <summary>One of the weekly hours a teacher keeps for guardians.</summary>
    public partial class HorarioAtendimento
    {
        /// <summary>
        /// Not a column of the query: GetAtendimento copies in the director's name after reading
        /// the rows.
        /// </summary>
        public string Professor { get; set; }
        /// <summary>
        /// Indexes the dias array modulo 7, with 0 for Sunday, so 7 also gives "Domingo".
        /// </summary>
        public int DiaSemana { get; set; }
        public string Dia { get; set; }
        public string HoraInicio { get; set; }
        public string HoraFim { get; set; }
        public string Local { get; set; }
    }

    /// <summary>A guardian's request for an appointment with the class director.</summary>
    public partial class AtendimentoDTPedido
    {
        public int MatriculaID { get; set; }
        public TiposEnsino TipoEnsino { get; set; }
        public int TurmaID { get; set; }
        public int AlunoID { get; set; }
        /// <summary>
        /// Only the date part is stored, and a day before today is refused.
        /// </summary>
        public DateTime Data { get; set; }
        /// <summary>The director's hour chosen; empty when the guardian asks for another time.</summary>
        public string HorarioAtendimento { get; set; }
        public bool DentroHorarioAtendimentoADataPedido { get; set; }
        public string Assunto { get; set; }
    }

    /// <summary>The appointment whose access code is printed or sent.</summary>
    public partial class AtendimentoDTReport
    {
        /// <summary>
        /// The id is looked up again, so the state and data used come from the database rather than
        /// the caller.
        /// </summary>
        public int AtendimentoDTID { get; set; }
    }

    /// <summary>An appointment with the class director: asked for, scheduled (day, hour and place set by the school) or cancelled.</summary>
    public partial class AtendimentoDT
    {
        public int AtendimentoDTID { get; set; }
        public TiposEnsino TipoEnsino { get; set; }
        public int AlunoID { get; set; }
        /// <summary>
        /// Both names come from LEFT JOINs, so each is null when the student or teacher row is
        /// missing.
        /// </summary>
        public string Aluno { get; set; }
        public string Professor { get; set; }
        public DateTime Data { get; set; }
        public string Hora { get; set; }
        public string Local { get; set; }
        public string HorarioAtendimento { get; set; }
        public bool DentroHorarioAtendimentoADataPedido { get; set; }
        public string Assunto { get; set; }
        public string Observacoes { get; set; }
        public EstadoAtendimentoDT Estado { get; set; }
        /// <summary>
        /// Pedir always sets this to true. With apenasMarcacoesDoUsuarioLogado, GetAtendimentoDT
        /// keeps only these rows.
        /// </summary>
        public bool PedidoPeloEE { get; set; }
        public string PedidoPor { get; set; }
        public DateTime? DataPedido { get; set; }
        public string CanceladoPor { get; set; }
        public DateTime? DataCancelamento { get; set; }
        /// <summary>
        /// Computed rather than read from the table: only GetAtendimentoDT sets it, so an
        /// appointment from GetAtendimentoDTDetalhe has it false.
        /// </summary>
        public bool PodeCancelar { get; set; }
    }

    public partial class AtendimentoResult
    {
        /// <summary>
        /// False on a refusal, and Mensagem then gives the reason.
        /// </summary>
        public bool Sucesso { get; set; }
        public string Mensagem { get; set; }
        /// <summary>
        /// Pedir leaves this 0 when it refuses, while Cancelar echoes the id it was given even on
        /// refusal.
        /// </summary>
        public int AtendimentoDTID { get; set; }
    }

    /// <summary>Appointments of guardians with the class director, kept in the Ident database for every teaching type.</summary>
    public static partial class AtendimentoService
    {
        private static readonly string[] dias = { "Domingo", "Segunda-feira", "Terça-feira", "Quarta-feira", "Quinta-feira", "Sexta-feira", "Sábado" };

        /// <summary>The weekly hours of the class's director.</summary>
        public static List<HorarioAtendimento> GetAtendimento(int turmaId, TiposEnsino tipoEnsino)
        {
            // A class with no director (0) gives an empty list, without looking up teacher 0.
            var director = GLOBAL_.TurmaService.GetIdDirectorTurma(tipoEnsino, turmaId);
            if (director == 0) return new List<HorarioAtendimento>();
            // The name is read once and copied onto every hour row.
            var nome = new InovarDal.DALIDENT.Professor(director).Nome;
            // The hours are read from the teaching type's database, not from Ident, ordered by
            // weekday and then start time.
            var horas = Sql.Q(BasesDados.De(tipoEnsino), "SELECT DiaSemana, HoraInicio, HoraFim, Local FROM HorarioAtendimento WHERE Fk_Professor = @p0 ORDER BY DiaSemana, HoraInicio", director)
                .ToTypedList<HorarioAtendimento>();
            // DiaSemana 3 gives "Quarta-feira".
            horas.ForEach(h => { h.Professor = nome; h.Dia = dias[h.DiaSemana % 7]; });
            return horas;
        }

        /// <summary>
        /// The enrolment's appointments in the class, newest first; past days only when asked. apenasMarcacoesDoUsuarioLogado keeps
        /// those the guardians asked for; those they may cancel are still open and theirs, or any open one with podeCancelarOutrosPedidos.
        /// </summary>
        public static List<AtendimentoDT> GetAtendimentoDT(int matriculaId, int turmaId, TiposEnsino tipoEnsino, bool incluirDatasPassadas, bool apenasMarcacoesDoUsuarioLogado, bool podeCancelarOutrosPedidos)
        {
            // @p3 true keeps past days, otherwise only rows dated on or after the database's
            // current_date remain. @p4 false disables the PedidoPeloEE filter. For example, an
            // open request made by the school has PodeCancelar true only when
            // podeCancelarOutrosPedidos is set.
            return Ler("a.TipoEnsino = @p0 AND a.Fk_Matricula = @p1 AND a.Fk_Turma = @p2 AND (@p3 OR a.Data >= current_date) AND (NOT @p4 OR a.PedidoPeloEE)",
                    (int)tipoEnsino, matriculaId, turmaId, incluirDatasPassadas, apenasMarcacoesDoUsuarioLogado)
                .Select(a => { a.PodeCancelar = Aberto(a) && (a.PedidoPeloEE || podeCancelarOutrosPedidos); return a; }).ToList();
        }

        /// <summary>
        /// Null when no row has that id.
        /// </summary>
        public static AtendimentoDT GetAtendimentoDTDetalhe(int atendimentoId) => Ler("a.Pk_AtendimentoDT = @p0", atendimentoId).FirstOrDefault();

        /// <summary>Stores the request for the class's director; a past day or a class without a director is refused.</summary>
        public static AtendimentoResult Pedir(AtendimentoDTPedido dados, string utilizador, string ip)
        {
            // Compares dates only, so a request for today is accepted.
            if (dados.Data.Date < DateTime.Today)
                return new AtendimentoResult { Mensagem = "Não é possível pedir um atendimento para uma data passada." };
            // The director at request time is stored in Fk_Professor, so a later change of
            // director does not move existing appointments.
            var director = GLOBAL_.TurmaService.GetIdDirectorTurma(dados.TipoEnsino, dados.TurmaID);
            if (director == 0)
                return new AtendimentoResult { Mensagem = "A turma não tem diretor de turma." };
            // PedidoPeloEE is the literal true, DataPedido is the database's now(), and the state
            // is Pedido. A null hour or subject is saved as "". RETURNING yields the new key.
            var id = Sql.Scalar(BdItem.Ident,
                "INSERT INTO AtendimentoDT (TipoEnsino, Fk_Matricula, Fk_Aluno, Fk_Turma, Fk_Professor, Data, HorarioAtendimento, DentroHorarioAtendimentoADataPedido, Assunto, " +
                "Estado, PedidoPeloEE, PedidoPor, PedidoIP, DataPedido) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, true, @p10, @p11, now()) RETURNING Pk_AtendimentoDT",
                (int)dados.TipoEnsino, dados.MatriculaID, dados.AlunoID, dados.TurmaID, director, dados.Data.Date, dados.HorarioAtendimento ?? "",
                dados.DentroHorarioAtendimentoADataPedido, dados.Assunto ?? "", (int)EstadoAtendimentoDT.Pedido, utilizador, ip);
            return new AtendimentoResult { Sucesso = true, AtendimentoDTID = Convert.ToInt32(id), Mensagem = "O pedido de atendimento foi registado." };
        }

        /// <summary>Cancels a request not yet scheduled.</summary>
        public static AtendimentoResult CancelarPedida(int idAtendimentoDT, string utilizador, string ip) => Cancelar(idAtendimentoDT, EstadoAtendimentoDT.Pedido, utilizador, ip);

        /// <summary>Cancels a scheduled appointment.</summary>
        public static AtendimentoResult CancelarAgendada(int idAtendimentoDT, string utilizador, string ip) => Cancelar(idAtendimentoDT, EstadoAtendimentoDT.Agendado, utilizador, ip);

        /// <summary>The access code of a scheduled appointment: a PDF with a QR code of its data; none for an appointment not scheduled.</summary>
        public static byte[] ImprimirQRCode(AtendimentoDTReport dados)
        {
            var atendimento = GetAtendimentoDTDetalhe(dados.AtendimentoDTID);
            // A missing or unscheduled appointment gives an empty array, which
            // EnviarParaEmailQRCode reads as "nothing to send".
            if (atendimento == null || atendimento.Estado != EstadoAtendimentoDT.Agendado) return new byte[0];
            // Error correction level Q, with the text forced to UTF-8 so accented names encode
            // correctly.
            using (var qr = new QRCodeGenerator().CreateQrCode(TextoQRCode(atendimento), QRCodeGenerator.ECCLevel.Q, true))
            {
                // Renders the code at 10 pixels per module into a PDF.
                return new PdfByteQRCode(qr).GetGraphic(10);
            }
        }

        /// <summary>The appointment's data as the QR code holds it.</summary>
        public static string TextoQRCode(AtendimentoDT a) =>
            $"Atendimento {a.AtendimentoDTID}\nAluno: {a.Aluno}\nDiretor de turma: {a.Professor}\nData: {a.Data.To_ddmmyyyy_ZeroPadded()} {a.Hora}\nLocal: {a.Local}";

        /// <summary>Mails the access code to each guardian account of the student; the addresses it was sent to.</summary>
        public static List<string> EnviarParaEmailQRCode(AtendimentoDTReport dados)
        {
            var enviados = new List<string>();
            // A null request also yields an empty PDF, so the method returns an empty list and
            // sends nothing.
            var pdf = dados == null ? new byte[0] : ImprimirQRCode(dados);
            if (pdf.Length == 0) return enviados;
            // Reads the appointment again for the student id and message text, since
            // ImprimirQRCode returns only bytes.
            var atendimento = GetAtendimentoDTDetalhe(dados.AtendimentoDTID);
            // Only guardian permissions (IsEE) with a non-empty account e-mail are used, each
            // address once and in alphabetical order.
            var emails = Sql.Q(BdItem.utilizadores, "SELECT DISTINCT u.Email FROM PermissoesAlunos p JOIN Utilizadores u ON u.Pk_Utilizador = p.Fk_Utilizador " +
                "WHERE p.Fk_IdentAluno = @p0 AND p.IsEE AND u.Email <> '' ORDER BY u.Email", atendimento.AlunoID).Rows.Cast<DataRow>().Select(r => (string)r["Email"]);
            var (cliente, de) = ClienteEmail();
            // One client serves all messages and is disposed after the last send.
            using (cliente)
            {
                foreach (var email in emails)
                {
                    // The body repeats the text encoded in the QR code.
                    using (var mail = new MailMessage(de, email, "Atendimento com o diretor de turma", TextoQRCode(atendimento)) { BodyEncoding = Encoding.UTF8 })
                    {
                        // Each message gets its own stream over the same bytes, because disposing
                        // the message also disposes its attachment and stream.
                        mail.Attachments.Add(new Attachment(new MemoryStream(pdf), "CodigoQRAcessoReuniao.pdf", "application/pdf"));
                        // A failing send throws out of the loop, and addresses already sent to are
                        // not returned.
                        cliente.Send(mail);
                    }
                    // An address is added only after Send returns.
                    enviados.Add(email);
                }
            }
            return enviados;
        }

        /// <summary>
        /// An SmtpClient with the configuration's mailSettings applied (Mono's reads only the network ones); a relative pickup folder
        /// is taken under the application's root and made when missing.
        /// </summary>
        private static (SmtpClient, string) ClienteEmail()
        {
            // The configured smtp section is applied by hand onto a new client.
            var config = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            var cliente = new SmtpClient { DeliveryMethod = config.DeliveryMethod };
            if (config.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
            {
                var pasta = config.SpecifiedPickupDirectory.PickupDirectoryLocation;
                // A relative pickup folder such as "mail" is combined with the Nancy application
                // root.
                if (!Path.IsPathRooted(pasta)) pasta = Path.Combine(new Nancy.DefaultRootPathProvider().GetRootPath(), pasta);
                // Creates the folder when missing and does nothing when it exists.
                Directory.CreateDirectory(pasta);
                cliente.PickupDirectoryLocation = pasta;
            }
            else if (!string.IsNullOrEmpty(config.Network?.Host))
            {
                cliente.Host = config.Network.Host;
                cliente.Port = config.Network.Port;
            }
            // The configured From address is returned as the sender for each message.
            return (cliente, config.From);
        }

        /// <summary>
        /// Open means requested or scheduled and dated today or later, so a scheduled appointment
        /// dated yesterday is closed.
        /// </summary>
        private static bool Aberto(AtendimentoDT a) => (a.Estado == EstadoAtendimentoDT.Pedido || a.Estado == EstadoAtendimentoDT.Agendado) && a.Data >= DateTime.Today;

        /// <summary>
        /// estado is the state the caller expects: CancelarPedida on a scheduled appointment is
        /// refused with the request message, and CancelarAgendada on a request is refused with the
        /// appointment message.
        /// </summary>
        private static AtendimentoResult Cancelar(int id, EstadoAtendimentoDT estado, string utilizador, string ip)
        {
            var atendimento = GetAtendimentoDTDetalhe(id);
            if (atendimento == null || atendimento.Estado != estado || !Aberto(atendimento))
                return new AtendimentoResult { AtendimentoDTID = id, Mensagem = estado == EstadoAtendimentoDT.Pedido ? "O pedido já não pode ser cancelado." : "O atendimento já não pode ser cancelado." };
            // Records who cancelled, from which IP, and when, using the database's now().
            Sql.Execute(BdItem.Ident, "UPDATE AtendimentoDT SET Estado = @p1, CanceladoPor = @p2, CanceladoIP = @p3, DataCancelamento = now() WHERE Pk_AtendimentoDT = @p0",
                id, (int)EstadoAtendimentoDT.Cancelado, utilizador, ip);
            return new AtendimentoResult { Sucesso = true, AtendimentoDTID = id, Mensagem = "O atendimento foi cancelado." };
        }

        private static List<AtendimentoDT> Ler(string condicao, params object[] valores)
        {
            // Rows are ordered newest day first, with ties broken by the highest id first.
            return Sql.Q(BdItem.Ident, "SELECT a.*, i.Nome AS Aluno, p.Nome AS Professor FROM AtendimentoDT a LEFT JOIN IdentAluno i ON i.Pk_IdentAluno = a.Fk_Aluno " +
                "LEFT JOIN Professor p ON p.Pk_Professor = a.Fk_Professor WHERE " + condicao + " ORDER BY a.Data DESC, a.Pk_AtendimentoDT DESC", valores)
                .Rows.Cast<DataRow>().Select(r => new AtendimentoDT
                {
                    AtendimentoDTID = r.Field<int>("Pk_AtendimentoDT"),
                    TipoEnsino = (TiposEnsino)r.Field<int>("TipoEnsino"),
                    AlunoID = r.Field<int>("Fk_Aluno"),
                    Aluno = r.Field<string>("Aluno"),
                    Professor = r.Field<string>("Professor"),
                    Data = r.Field<DateTime>("Data"),
                    Hora = r.Field<string>("Hora"),
                    Local = r.Field<string>("Local"),
                    HorarioAtendimento = r.Field<string>("HorarioAtendimento"),
                    DentroHorarioAtendimentoADataPedido = r.Field<bool>("DentroHorarioAtendimentoADataPedido"),
                    Assunto = r.Field<string>("Assunto"),
                    Observacoes = r.Field<string>("Observacoes"),
                    Estado = (EstadoAtendimentoDT)r.Field<int>("Estado"),
                    PedidoPeloEE = r.Field<bool>("PedidoPeloEE"),
                    PedidoPor = r.Field<string>("PedidoPor"),
                    DataPedido = r.Field<DateTime?>("DataPedido"),
                    CanceladoPor = r.Field<string>("CanceladoPor"),
                    DataCancelamento = r.Field<DateTime?>("DataCancelamento"),
                }).ToList();
        }
    }
}
