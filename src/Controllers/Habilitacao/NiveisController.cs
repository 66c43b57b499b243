/*
 * Serves one GET endpoint that returns, for a student id, a list of flag objects describing each
 * step of that student's school path. The route runs the menu visibility check and the student
 * access check first. GetPercurso then loads the path from the Consulta students service and maps
 * each entry to a Habilitacao.
 */
using Nancy;
using System.Collections.Generic;
using System.Linq;

// Provê informação acerca do nivel de escolaridade atribuído ao aluno, permitindo assim determinar quais as informações a mostrar em cada modulo.
namespace ConsultaAlunos.Controllers.Habilitacao
{
    public class NiveisController : SecureNancyModule
    {
        public NiveisController() : base()
        {
            // The {alunoId:int} route constraint keeps non-integer ids from reaching this handler,
            // so the cast below is applied to a number.
            Get["api/habilitacao/niveis/{alunoId:int}"] = p =>
            {
                int alunoId = (int)p.alunoId;
                // Only the menu item is checked here, with no teaching type, unlike the
                // level-specific habilitação routes.
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes);
                // The return value is ignored, so this call can only stop the request by throwing,
                // and it runs before any data is read.
                AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);
                return Response.AsJson(GetPercurso(alunoId), Nancy.HttpStatusCode.OK);
            };
        }

        private List<Habilitacao> GetPercurso(int alunoId)
        {
            InovarServices.Consulta.AlunosService _as = new InovarServices.Consulta.AlunosService();
            List<InovarServices.Consulta.AlunosService.Percurso> percurso = _as.DaListaPercurso(alunoId);

            List<Habilitacao> lstRetorno = new List<Habilitacao>();
            // Entries are emitted in descending Ordem, so the highest-ordered step of the path
            // comes first in the JSON array. An empty path yields an empty array.
            foreach (var items in percurso.OrderByDescending(x => x.Ordem))
            {
                // Each level flag compares NivelEnsino with a single value, so at most one of them
                // is true per entry. IsProfissional and IsRecorrente test TipoEnsino instead and
                // can be true alongside a level flag.
                lstRetorno.Add(new Habilitacao()
                {
                    IsPriCiclo = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._1Ciclo,
                    IsSegCiclo = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._2Ciclo,
                    IsTerCiclo = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._3Ciclo,
                    IsSecundario = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._Secundario,
                    IsCEF_2Ciclo = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._2CicloCEF,
                    IsCEF_3Ciclo = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._3CicloCEF,
                    IsCEF_4 = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._CEF4,
                    IsCEF_CFC = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._CEFCFC,
                    IsCEF_5 = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._CEF5,
                    IsCEF_6 = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._CEF6,
                    IsProfissional = items.TipoEnsino == InovarServices.Enumeracoes.TiposEnsino.Profissional,
                    IsRecorrente = items.TipoEnsino == InovarServices.Enumeracoes.TiposEnsino.Recorrente,
                    IsVocacional = items.NivelEnsino == InovarServices.EnsinoBasico.NivelEnsino._Vocaciona
                });
            }

            return lstRetorno;
        }

        /// <summary>
        /// Response shape. Every property is written to the JSON output, so renaming one changes
        /// what the client receives.
        /// </summary>
        private class Habilitacao
        {
            public bool IsPriCiclo { get; set; }
            public bool IsSegCiclo { get; set; }
            public bool IsTerCiclo { get; set; }
            public bool IsSecundario { get; set; }
            public bool IsCEF_2Ciclo { get; set; }
            public bool IsCEF_3Ciclo { get; set; }
            public bool IsCEF_4 { get; set; }
            public bool IsCEF_CFC { get; set; }
            public bool IsCEF_5 { get; set; }
            public bool IsCEF_6 { get; set; }
            public bool IsProfissional { get; set; }
            public bool IsRecorrente { get; set; }
            public bool IsVocacional { get; set; }
        }
    }
}
