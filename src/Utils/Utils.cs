/*
 * Static helpers for HMAC tokens, for turning exceptions into plain-text HTTP responses, and for
 * Portuguese month, weekday and long-date text.
 */
using Nancy;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace ConsultaAlunos.Utils
{
    public static class Utils
    {
        #region get_http_returncode

        /// <summary>
        /// HMAC-SHA256 of the ASCII bytes of message keyed by secret, returned as Base64; a null
        /// secret becomes an empty key, and the 32-byte hash always gives a 44-character string.
        /// </summary>
        public static string CreateToken(string message, string secret)
        {
            secret = secret ?? "";
            var encoding = new ASCIIEncoding();
            byte[] keyByte = encoding.GetBytes(secret);
            byte[] messageBytes = encoding.GetBytes(message);
            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                return Convert.ToBase64String(hashmessage);
            }
        }

        public static Response EnviarMensagemErro(Exception ex)
        {
            // The type must match exactly: a subclass of ConsultaAppException falls through to the
            // 400 branch below.
            if (ex.GetType() == typeof(ConsultaAppException))
            {
                return new Response
                {
                    StatusCode = ((ConsultaAppException)ex).HttpStatus,
                    ContentType = "text/plain",
                    Contents = stream =>
                    {
                        // The writer is not disposed, so it does not close the response stream;
                        // AutoFlush pushes the message out on Write.
                        var writer = new System.IO.StreamWriter(stream) { AutoFlush = true };
                        writer.Write(ex.Message);
                    }
                };
            }

            return new Response
            {
                StatusCode = HttpStatusCode.BadRequest,
                ContentType = "text/plain",
                Contents = stream =>
                {
                    var writer = new System.IO.StreamWriter(stream) { AutoFlush = true };
                    writer.Write(ex.Message);
                }
            };
        }

        public static string DaNomeMes(int mes, bool abreviatura = false)
        {
            var service = new InovarServices.GLOBAL_.UtilService();
            return service.DaNomeMes(mes, abreviatura);
        }

        public static string DaDiaSemana(int diaSemana, bool numerico = false)
        {
            // Valid values are 0 to 6, with 0 as domingo, matching DayOfWeek; anything else yields
            // an empty string.
            if (diaSemana < 0 || diaSemana > 6)
            {
                return "";
            }

            // With numerico, weekdays take the ordinal short form, such as 2ª-feira for 1, while 0
            // and 6 keep their full names.
            if (numerico)
            {
                var diasNumericos = new string[] { "domingo", "2ª-feira", "3ª-feira", "4ª-feira", "5ª-feira", "6ª-feira", "sábado" };
                return diasNumericos[diaSemana];
            }

            var dias = new string[] { "domingo", "segunda-feira", "terça-feira", "quarta-feira", "quinta-feira", "sexta-feira", "sábado" };
            return dias[diaSemana];
        }

        public static string ConstroiDataExtenso(DateTime data, bool colocaDiaSemana)
        {
            string diaSemana = "";

            if (colocaDiaSemana)
            {
                diaSemana = ConsultaAlunos.Utils.Utils.DaDiaSemana((int)data.DayOfWeek) + ", ";
            }

            var service = new InovarServices.GLOBAL_.UtilService();
            var mes = service.DaNomeMes(data.Month);

            // Example: a date on day 5 with colocaDiaSemana false gives 5 de, the month name from
            // DaNomeMes, de and the year, with no zero padding.
            return diaSemana + data.Day + " de " + mes + " de " + data.Year;
        }

        #endregion
    }
}
