/*
 * Reads the administration settings through API.Load and maps two of them into a new Reuniao on
 * each call: ReunioesVisivel becomes DivulgarEncEdcInscritos and UsaValidacaoEmail becomes
 * MostrarReunioesParaAlunosNotificados.
 */
using InovarServices.Consulta.Administracao;

namespace ConsultaAlunos.Models.Admin.Conf
{
    public class Reunioes
    {
        public Reuniao GetConf()
        {
            var api = new API();
            var load = api.Load();
            return new Reuniao()
            {
                DivulgarEncEdcInscritos = load.ReunioesVisivel,
                MostrarReunioesParaAlunosNotificados = load.UsaValidacaoEmail
            };
        }

        public class Reuniao
        {
            public bool DivulgarEncEdcInscritos { get; set; }
            public bool MostrarReunioesParaAlunosNotificados { get; set; }
        }
    }
}
