// Stand-in for the sibling "Alunos" school app that the program reaches through Models/Request.GetClient(AppItem.Alunos)
// (setting Ligacoes.Alunos): its password rules, and requests for online access or a new password, which it keeps in memory
// and answers as { OK, StatusCode, Message }.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace OutsideServers
{
    public class AlunosApp
    {
        /// <summary>The password rules this app enforces on a new password.</summary>
        public class Rules
        {
            public int MinLength { get; set; } = 8;
            public bool RequireDigit { get; set; } = true;
            public bool RequireLetter { get; set; } = true;
        }

        /// <summary>A request received: its kind (requestAcesso, resetpassword) and the e-mail it was for.</summary>
        public class Pedido
        {
            public string Tipo { get; set; }
            public string UserEmail { get; set; }
        }

        private readonly Rules rules = new Rules();
        private readonly List<Pedido> pedidos = new List<Pedido>();

        /// <summary>The answer to a request on api/schoolapp/...; null for any other path.</summary>
        public object Handle(string method, string path, string body)
        {
            if (method == "GET" && path == "api/schoolapp/rules") return rules;
            if (method != "POST") return null;
            if (path == "api/schoolapp/requestacesso") return Record("requestAcesso", body, null);
            if (path == "api/schoolapp/resetpassword") return Record("resetpassword", body, Check);
            return null;
        }

        private object Record(string tipo, string body, System.Func<string, string> checkNewPass)
        {
            var data = Json.Objeto(body);
            var email = (string)data["UserEmail"];
            if (string.IsNullOrWhiteSpace(email)) return Json.Answer(false, 400, "Falta o e-mail do pedido.");
            var erro = checkNewPass?.Invoke((string)data["NewPass"]);
            if (erro != null) return Json.Answer(false, 400, erro);
            int numero;
            lock (pedidos)
            {
                pedidos.Add(new Pedido { Tipo = tipo, UserEmail = email });
                numero = pedidos.Count;
            }
            return Json.Answer(true, 200, $"Pedido {numero} ({tipo}) registado para {email}.");
        }

        /// <summary>Why a new password breaks the rules; null when it keeps them.</summary>
        private string Check(string pass)
        {
            pass = pass ?? "";
            if (pass.Length < rules.MinLength) return $"A senha deve ter pelo menos {rules.MinLength} caracteres.";
            if (rules.RequireDigit && !pass.Any(char.IsDigit)) return "A senha deve ter pelo menos um algarismo.";
            if (rules.RequireLetter && !pass.Any(char.IsLetter)) return "A senha deve ter pelo menos uma letra.";
            return null;
        }
    }
}
