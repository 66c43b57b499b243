/*
 * Lets a guardian find the teachers of a class, read a conversation with one of them and send
 * messages. Each end of a conversation is an e-mail string paired with a TipoEmissorDestinatario,
 * and messages are stored in the MensagemChat table of the Ident database. GetMensagens reads the
 * conversation in both directions and then marks as read what the other side sent. SaveResult
 * carries the outcome of Save, and EncarregadoEducacao maps three columns of a guardian row
 * through an ActiveRecord schema.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;
using SubSonic;

namespace InovarServices
{
    /// <summary>The outcome of a save: done, or refused with the reason.</summary>
    public partial class SaveResult
    {
        /// <summary>
        /// False when a save is refused, with Mensagem giving the reason; Save leaves Mensagem
        /// unset on success.
        /// </summary>
        public bool Sucesso { get; set; }
        public string Mensagem { get; set; }
    }
}

namespace InovarDal.DALIDENT
{
    /// <summary>A guardian's identification and contacts.</summary>
    public partial class EncarregadoEducacao : ActiveRecord<EncarregadoEducacao>
    {
        public EncarregadoEducacao() { }
        /// <summary>
        /// Loads the row whose primary key is keyId.
        /// </summary>
        public EncarregadoEducacao(object keyId) { LoadByKey(keyId); }

        /// <summary>
        /// Built once when the type initialises and returned by every GetSchema call.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("EncarregadoEducacao", DB.Provider);
            table.AddColumn(Columns.Pk_EncarregadoEducacao, DbType.Int32, true, true);
            table.AddColumn(Columns.Nome, DbType.String);
            table.AddColumn(Columns.Email, DbType.String);
            return table;
        }

        /// <summary>
        /// The names used both by the schema and by the property accessors.
        /// </summary>
        public struct Columns
        {
            public const string Pk_EncarregadoEducacao = "Pk_EncarregadoEducacao", Nome = "Nome", Email = "Email";
        }

        /// <summary>
        /// Reads and writes go through the record's column values.
        /// </summary>
        public string Nome { get => GetColumnValue<string>(Columns.Nome); set => SetColumnValue(Columns.Nome, value); }
        public string Email { get => GetColumnValue<string>(Columns.Email); set => SetColumnValue(Columns.Email, value); }
    }
}

namespace InovarServices.Consulta.MensagensChat
{
    /// <summary>
    /// Stored as ints in the TipoEmissor and TipoDestinatario columns.
    /// </summary>
    public enum TipoEmissorDestinatario { EE = 1, Professor = 2, DiretorTurma = 3 }

    /// <summary>Someone a guardian can write to: a teacher of the class, addressed by the e-mail of the teacher's account.</summary>
    public partial class ContactoChat
    {
        public string Nome { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// The teacher's account e-mail, which becomes the destinatario in GetMensagens and Save.
        /// </summary>
        public string Destinatario { get; set; }
        public TipoEmissorDestinatario TipoDestinatario { get; set; }
    }

    public partial class MensagemChat
    {
        public int Id { get; set; }
        public string Mensagem { get; set; }
        public DateTime Data { get; set; }
        /// <summary>True for the messages the one asking sent, false for those the contact sent.</summary>
        public bool Enviada { get; set; }
        public bool Lida { get; set; }
    }

    /// <summary>Conversations between guardians and teachers, kept in the Ident database.</summary>
    public static partial class MensagensChatService
    {
        /// <summary>The class's director first, then its other teachers by name; those without an account e-mail can't be written to and are left out.</summary>
        public static List<ContactoChat> GetListaContactosEE(int matriculaId, int turmaId, TiposEnsino tipoEnsino)
        {
            var director = GLOBAL_.TurmaService.GetIdDirectorTurma(tipoEnsino, turmaId);
            // The teachers are the distinct ones in the class's timetable, read from the teaching
            // type's database.
            var professores = Sql.Q(BasesDados.De(tipoEnsino), "SELECT DISTINCT Fk_Professor FROM Horario WHERE Fk_Turma = @p0", turmaId).Rows.Cast<DataRow>().Select(r => r.Field<int>(0)).ToList();
            // The director is put at the head of the list, so Distinct keeps a single entry even
            // when the director also teaches the class.
            if (director != 0) professores.Insert(0, director);
            var contactos = new List<ContactoChat>();
            foreach (var id in professores.Distinct())
            {
                var utilizador = GLOBAL_.UtilizadoresService.GetIdUtilizador(id);
                // The e-mail is looked up from the map returned for this one user id, and is null
                // when the map has no entry.
                var email = GLOBAL_.Mensagens.MensagensService.DaEMailPeloIdUtilizador(new[] { utilizador }).TryGetValue(utilizador, out var e) ? e : null;
                // Skipped when no account matches or the account has a blank e-mail.
                if (utilizador == 0 || string.IsNullOrWhiteSpace(email)) continue;
                var dt = id == director;
                contactos.Add(new ContactoChat
                {
                    Nome = new InovarDal.DALIDENT.Professor(id).Nome,
                    Descricao = dt ? "Diretor(a) de Turma" : "Professor(a)",
                    Destinatario = email,
                    TipoDestinatario = dt ? TipoEmissorDestinatario.DiretorTurma : TipoEmissorDestinatario.Professor,
                });
            }
            // False sorts before true, so the director comes first and the other teachers follow
            // by name.
            return contactos.OrderBy(c => c.TipoDestinatario != TipoEmissorDestinatario.DiretorTurma).ThenBy(c => c.Nome).ToList();
        }

        /// <summary>The conversation, oldest first; what the contact sent is marked read.</summary>
        public static List<MensagemChat> GetMensagens(string emissor, TipoEmissorDestinatario tipoEmissor, string destinatario, TipoEmissorDestinatario tipoDestinatario)
        {
            // A blank sender returns an empty list and marks nothing as read.
            if (string.IsNullOrWhiteSpace(emissor)) return new List<MensagemChat>();
            // Reads both directions of the pair. Enviada is worked out in SQL as "the sender is
            // the caller", and rows are ordered by date, then id.
            var mensagens = Sql.Q(BdItem.Ident, "SELECT Pk_MensagemChat AS Id, Mensagem, Data, Emissor = @p0 AND TipoEmissor = @p1 AS Enviada, Lida FROM MensagemChat " +
                "WHERE (Emissor = @p0 AND TipoEmissor = @p1 AND Destinatario = @p2 AND TipoDestinatario = @p3) OR (Emissor = @p2 AND TipoEmissor = @p3 AND Destinatario = @p0 AND TipoDestinatario = @p1) " +
                "ORDER BY Data, Pk_MensagemChat", emissor, (int)tipoEmissor, destinatario ?? "", (int)tipoDestinatario).ToTypedList<MensagemChat>();
            // The parameters are swapped, so only messages the contact sent to the caller are
            // marked. The list above was read before this update, so its Lida values show the
            // state before the call.
            Sql.Execute(BdItem.Ident, "UPDATE MensagemChat SET Lida = true WHERE Emissor = @p0 AND TipoEmissor = @p1 AND Destinatario = @p2 AND TipoDestinatario = @p3 AND NOT Lida",
                destinatario ?? "", (int)tipoDestinatario, emissor, (int)tipoEmissor);
            return mensagens;
        }

        /// <summary>Stores a message; an empty one, or one with no sender or addressee, is refused.</summary>
        public static SaveResult Save(string mensagem, string emissor, TipoEmissorDestinatario tipoEmissor, string destinatario, TipoEmissorDestinatario tipoDestinatario, string utilizador, string ip)
        {
            // Whitespace-only text is refused, while other text is stored as given, without
            // trimming.
            if (string.IsNullOrWhiteSpace(mensagem)) return new SaveResult { Mensagem = "A mensagem está vazia." };
            if (string.IsNullOrWhiteSpace(emissor) || string.IsNullOrWhiteSpace(destinatario)) return new SaveResult { Mensagem = "Falta o e-mail de quem envia ou de quem recebe." };
            // The date is the database's now(), and the acting user and IP are stored with the
            // message.
            Sql.Execute(BdItem.Ident, "INSERT INTO MensagemChat (Emissor, TipoEmissor, Destinatario, TipoDestinatario, Mensagem, Data, Utilizador, IP) VALUES (@p0, @p1, @p2, @p3, @p4, now(), @p5, @p6)",
                emissor, (int)tipoEmissor, destinatario, (int)tipoDestinatario, mensagem, utilizador, ip);
            return new SaveResult { Sucesso = true };
        }
    }
}
