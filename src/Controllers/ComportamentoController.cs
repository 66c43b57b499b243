using Nancy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;
using InovarDal.DataStructRegular;
using InovarMais.Core.Extensions;
using ConsultaAlunos.Modules;
using ProfessorService = InovarServices.EnsinoBasico.ProfessorService;

namespace ConsultaAlunos.Controllers
{
    public class ComportamentoController : SecureNancyModule
    {
        /// <summary>
        /// Esta variável tem o número default de registos de comportamentos do utilizador
        /// que são carregados.
        /// </summary>
        private const int DEFAULT_COUNT_LOAD = 15;

        public ComportamentoController()
        {
            // GET api/comportamento/:id_matricula/:tipo_ensino/:data_maxima/:n_registos
            Get["api/comportamento/{matriculaId:int}/{tipoEnsino:int}/{dataMaxima:datetime}/{nRegistos:int}"] = _ =>
            {

                // Recolher URL Parameters
                int matriculaId = (int)_.matriculaId;
                TiposEnsino tipoEnsino = (TiposEnsino)(int)_.tipoEnsino;
                DateTime dataMaxima = (DateTime)_.dataMaxima;
                int nRegistos = (int)_.nRegistos;

                // Menu Authorization Check
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Comportamento, tipoEnsino);

                // Check if Matrícula is allowed
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return Response.AsJson(GetComportamentos(matriculaId, tipoEnsino, dataMaxima, nRegistos));
            };

            // GET api/comportamento/:id_matricula/:tipo_ensino
            Get["api/comportamento/{matriculaId:int}/{tipoEnsino:int}"] = _ =>
            {
                // Recolher URL Parameters
                int matriculaId = (int)_.matriculaId;
                TiposEnsino tipoEnsino = (TiposEnsino)(int)_.tipoEnsino;

                // Menu Authorization Check
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Comportamento, tipoEnsino);

                // Check if Matrícula is allowed
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return Response.AsJson(GetComportamentos(matriculaId, tipoEnsino));
            };
        }

        /// <summary>
        /// Função que recebe um id_matricula e retorna um objecto do tipo ComportamentoPackage com os dados a apresentar,
        /// numa abordagem de paginação em que se apresentam os comportamentos dos dias mais recentes até à data máxima,
        /// dia a dia, até se atingir o número de registos pedido.
        /// 
        ///     Caso existam comportamentos mais antigos, é devolvido o pedido seguinte, com a data máxima
        ///     igual ao dia anterior ao comportamento mais antigo apresentado.
        /// </summary>
        ComportamentoPackage GetComportamentos(int matriculaId, TiposEnsino tipoEnsino, DateTime dataMaxima, int nRegistos)
        {
            ProfessorService professorService = new ProfessorService();

            MatriculaService matriculaService = new MatriculaService();
            // The grading configuration comes from a different source for regular and recurrent
            // teaching, chosen by tipoEnsino.
            IDadosExtraTurmaService extraTurmaService = DadosExtraTurmaFactory.GetService(tipoEnsino == TiposEnsino.Ensino_Regular
                ? InovarMais.Core.Shared.AppItem.Inovar
                : InovarMais.Core.Shared.AppItem.InovarRecorrente);
            MatriculaService.StudentDetail studentDetail = matriculaService.GetStudentDetails(matriculaId, tipoEnsino);

            // Records after dataMaxima are removed before paging; all later steps work on this
            // list only.
            List<DTOComportamentoAluno> comportamentos = professorService.DaListaComportamentosAlunoConsulta(studentDetail.AlunoId, matriculaId, tipoEnsino)
                                                                                          .Where(x => x.Data <= dataMaxima).ToList();

            // Select Comportamentos
            List<Comportamento> filtered = new List<Comportamento>();
            // Whole days are taken newest first and a day is never split, so a page can exceed
            // nRegistos: with nRegistos 15, 14 records already taken and 3 on the next day, the
            // page holds 17.
            foreach (DateTime date in comportamentos.Select(x => x.Data).Distinct().OrderByDescending(x => x))
            {
                // The check runs before adding a day, so at least one day is always returned when
                // any record exists, even if nRegistos is zero or negative.
                if (filtered.Count >= nRegistos)
                    break;

                filtered.AddRange(comportamentos.Where(x => x.Data == date).Select(x => new Comportamento
                {
                    Data = x.Data,
                    Descricao = x.Comportamento,
                    Disciplina = x.Nome_Disciplina,
                    Grau = x.Grau.ToString(),
                    Professor = x.ProfessorNomeReduzido,
                    Tempo = String.Join(" - ", x.HoraInicio, x.HoraTermo)
                }));
            }

            // Calcular Next Request (vazio -> não existem mais comportamentos)
            string url = "";
            // A next page is offered only when records older than the oldest returned day exist;
            // an empty page or reaching the oldest day leaves url empty.
            if (filtered.Count > 0 && comportamentos.Exists(x => x.Data < filtered.Min(y => y.Data)))
            {
                // Existem mais comportamentos, calcula next request
                DateTime novaConsulta = filtered.Min(x => x.Data).AddDays(-1);   // Subtrai o dia contido na actual resultset em menos 1 pois não se quer repetir comportamentos

                // The URL keeps the same nRegistos and matches the first route's pattern, so the
                // client can call it as given; for an oldest day of 10 March the next dataMaxima
                // is 9 March.
                url = "api/comportamento/{0}/{1}/{2}/{3}".FormatWith(matriculaId, (int)tipoEnsino, novaConsulta.To_yyyymmdd_ZeroPadded(), nRegistos);
            }

            // Calcular Legenda
            string legenda = "Para classificar o grau de comportamento, é usada uma escala de 1 a 6.";
            // Only these two teaching types can replace the default 1 to 6 legend with the class's
            // own active grades; other types always get the default text.
            if (tipoEnsino == TiposEnsino.Ensino_Regular
                || tipoEnsino == TiposEnsino.Ensino_Recorrente_Por_Unidades_Capitalizaveis)
            {
                if (extraTurmaService.Exists(studentDetail.TurmaId, IDadosExtraTurmaService.Key.Comportamento))
                {
                    var graus = extraTurmaService.Get<ConfigTurmaComportamento>(studentDetail.TurmaId).Graus.Where(x => x.Ativo);
                    // Each active grade becomes "grau - descricao  - Positivo/Negativo", joined by
                    // commas; if no grade is active the legend is an empty string.
                    legenda = String.Join(", ", graus.Select(x => "{0} - {1}  - {2}".FormatWith(x.Grau, x.Descricao, x.Positiva ? "Positivo" : "Negativo")));
                }
            }

            return new ComportamentoPackage
            {
                Comportamentos = filtered.OrderByDescending(x => x.Data).ThenByDescending(x => x.Tempo).ToList(),
                NextRequest = url,
                Legenda = legenda
            };
        }

        /// <summary>
        /// ComportamentoPackage é usado como forma de resposta à invocação do end-point. Dentro desta classe temos List<Comportamento>
        /// em que exceptuando a propriedade Comportamentos na classe Comportamento tenta-se apenas colocar os nomes dos dados da forma
        /// que são apresentados, de modo a existir um melhoramento na leitura da resposta.
        /// </summary>
        class ComportamentoPackage
        {
            public List<Comportamento> Comportamentos { get; set; }
            public string NextRequest { get; set; }
            public string Legenda { get; set; }
        }

        class Comportamento
        {
            public DateTime Data { get; set; }
            /// <summary>
            /// Serialized alongside Data as a ready-to-show day/month/year text.
            /// </summary>
            public string DataPrettyPrint { get { return Data.To_ddmmyyyy_ZeroPadded(); } }
            public string Tempo { get; set; }
            public string Professor { get; set; }
            public string Disciplina { get; set; }
            public string Grau { get; set; }
            public string Descricao { get; set; }
        }

        ComportamentoPackage GetComportamentos(int matriculaId, TiposEnsino tipoEnsino)
        {
            // The first page uses the current time as the upper bound and the default page size of
            // 15.
            return GetComportamentos(matriculaId, tipoEnsino, DateTime.Now, DEFAULT_COUNT_LOAD);
        }
    }
}
