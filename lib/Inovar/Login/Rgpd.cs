using System;
using System.Collections.Generic;
using Npgsql;

namespace MembershipRolesProfiles.RGPD
{
    /// <summary>A person named in a data-protection (RGPD) access log entry: the one whose data was seen, or the operator who saw it.</summary>
    public partial class RGPD_LOG_Entidade
    {
        public string Nome { get; set; }
        public string NIF { get; set; }
        public string BI { get; set; }
        public string Passaporte { get; set; }
        public string Cedula { get; set; }
        public string OutroDocIdent { get; set; }
        public int Tipo { get; set; }
        /// <summary>The person's key where the log is read: the process number of a student, the user name of an operator.</summary>
        public string Identificador { get; set; }
        public string Observacao { get; set; }
        public int TipoIdentificador { get; set; }

        public RGPD_LOG_Entidade(string nome, string nif, string bi, string passaporte, string cedula, string outroDocIdent,
            int tipo, string identificador, string observacao, int tipoIdentificador)
        {
            Nome = nome; NIF = nif; BI = bi; Passaporte = passaporte; Cedula = cedula; OutroDocIdent = outroDocIdent;
            Tipo = tipo; Identificador = identificador; Observacao = observacao; TipoIdentificador = tipoIdentificador;
        }
    }

    /// <summary>One access to personal data: when, from which module and view, whose data and by whom.</summary>
    public partial class RGPD_Log
    {
        public string Referencia { get; set; }
        public DateTime Data { get; set; }
        public string Modulo { get; set; }
        public string Vista { get; set; }
        public List<RGPD_LOG_Entidade> Entidades { get; set; }
        public RGPD_LOG_Entidade Operador { get; set; }
        /// <summary>The screens accessed.</summary>
        public List<string> Ecras { get; set; }

        public RGPD_Log(string referencia, DateTime data, string modulo, string vista, List<RGPD_LOG_Entidade> entidades, RGPD_LOG_Entidade operador, List<string> ecras)
        {
            Referencia = referencia; Data = data; Modulo = modulo; Vista = vista;
            Entidades = entidades ?? new List<RGPD_LOG_Entidade>(); Operador = operador; Ecras = ecras ?? new List<string>();
        }

        /// <summary>An access made now, on the view alone.</summary>
        public RGPD_Log(string referencia, string modulo, string vista, List<RGPD_LOG_Entidade> entidades, RGPD_LOG_Entidade operador)
            : this(referencia, DateTime.Now, modulo, vista, entidades, operador, new List<string> { vista }) { }
    }

    /// <summary>Writes RGPD access logs to the tables RGPD_Log and RGPD_LogEntidade of the database it is given.</summary>
    public partial class RGPD_Logger
    {
        private readonly string connectionString;

        public RGPD_Logger(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>Stores the entry, its operator and each person seen; returns the entry's key.</summary>
        public int SaveLog(RGPD_Log log)
        {
            using (var cnn = new NpgsqlConnection(connectionString))
            {
                cnn.Open();
                using (var tx = cnn.BeginTransaction())
                {
                    int id;
                    using (var cmd = new NpgsqlCommand("INSERT INTO RGPD_Log (Referencia, Data, Modulo, Vista, Ecras) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING Pk_RGPD_Log", cnn, tx))
                    {
                        cmd.Parameters.AddWithValue("p0", log.Referencia ?? "");
                        cmd.Parameters.AddWithValue("p1", log.Data);
                        cmd.Parameters.AddWithValue("p2", log.Modulo ?? "");
                        cmd.Parameters.AddWithValue("p3", log.Vista ?? "");
                        cmd.Parameters.AddWithValue("p4", string.Join(";", log.Ecras));
                        id = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    if (log.Operador != null) SaveEntidade(cnn, tx, id, log.Operador, true);
                    foreach (var entidade in log.Entidades) SaveEntidade(cnn, tx, id, entidade, false);
                    tx.Commit();
                    return id;
                }
            }
        }

        private static void SaveEntidade(NpgsqlConnection cnn, NpgsqlTransaction tx, int idLog, RGPD_LOG_Entidade e, bool operador)
        {
            using (var cmd = new NpgsqlCommand(
                "INSERT INTO RGPD_LogEntidade (Fk_RGPD_Log, Operador, Nome, NIF, BI, Passaporte, Cedula, OutroDocIdent, Tipo, Identificador, Observacao, TipoIdentificador) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)", cnn, tx))
            {
                var values = new object[] { idLog, operador, e.Nome, e.NIF, e.BI, e.Passaporte, e.Cedula, e.OutroDocIdent, e.Tipo, e.Identificador, e.Observacao, e.TipoIdentificador };
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
