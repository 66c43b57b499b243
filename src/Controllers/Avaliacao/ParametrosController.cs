/*
 * Serves a student's evaluation parameters as JSON through four GET routes: basic-education
 * parameters, professional-course parameters, professional global parameters and basic global
 * parameters. Each route guards itself with a menu-visibility check (interim or end-of-period
 * evaluations, chosen by the intercalar flag) and an access check on the enrolment for the current
 * user, then builds its data. Basic routes delegate to the Parametros model or to
 * ParametroAvaliacaoService. Professional routes merge per-period qualitative evaluations into one
 * row per parameter description, and switch to semester-based builders when the class
 * configuration has UsaSemestres set. Global professional parameters are gathered per period into
 * a dictionary keyed by period id.
 */
using ConsultaAlunos.Models.Avaliacao;
using InovarMais.Core.Shared;
using InovarServices.EnsinoBasico.ParametroAvaliacao;
using InovarServices.Enumeracoes;
using Nancy;
using System.Collections.Generic;
using System.Linq;
using DTOParametroAvaliacaoNota = InovarServices.DALDTOs.DTOParametroAvaliacaoNota;

namespace ConsultaAlunos.Controllers.Avaliacao
{
    /// <summary>
    /// Nancy module whose routes are all registered in the constructor; the private helpers below
    /// build the response objects, and the nested classes define the JSON shape of the professional
    /// results.
    /// </summary>
    public class ParametrosController : SecureNancyModule
    {
        /// <summary>
        /// Registers the routes. Each lambda runs per request and reads its typed captures from the
        /// dynamic parameter bag p.
        /// </summary>
        public ParametrosController()
        {
            // The :int and :bool constraints mean a URL only matches when every segment parses, so
            // the casts below operate on values Nancy has already parsed.
            Get["api/avaliacao/parametros/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}/{intercalar:bool}/{disciplinaId:int}/{grupoOpcaoId:int}"] = p =>
            {
                var matriculaId = (int)p.matriculaId;

                // The integer is cast straight to TiposEnsino with no range check, so any number
                // reaches the authorization calls below as an enum value.
                var tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;

                var periodo = (int)p.periodo;

                var intercalar = (bool)p.intercalar;

                var disciplinaId = (int)p.disciplinaId;

                var grupoOpcaoId = (int)p.grupoOpcaoId;

                // The intercalar flag selects which menu item must be visible for the requested
                // teaching type: interim evaluations or end-of-period evaluations.
                if (intercalar)
                {
                    MenuAuthorizer.ThrowIfNotVisible(
                        MenuAuthorizer.Item.AvaliacoesIntercalares, tipoEnsino);
                }
                else
                {
                    MenuAuthorizer.ThrowIfNotVisible(
                        MenuAuthorizer.Item.AvaliacoesFimPeriodo, tipoEnsino);
                }

                // Checks that the enrolment is reachable by the current user for this teaching
                // type before any evaluation data is loaded.
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, tipoEnsino);

                // The same intercalar flag that chose the menu item also chooses between interim
                // and end-of-period parameters inside GetParametros.
                return Response.AsJson(GetParametros(matriculaId, tipoEnsino, intercalar, periodo, disciplinaId, grupoOpcaoId));
            };

            //Parâmetros Profissional
            Get["api/avaliacao/parametros/profissional/{matriculaId:int}/{intercalar:bool}"] = p =>
            {
                // Professional route: the teaching type is fixed to EnsinoProfissional instead of
                // coming from the URL, and the period is not a route segment because the builders
                // return every period at once.
                var matriculaId = (int)p.matriculaId;

                var intercalar = (bool)p.intercalar;

                // Here the enrolment access check runs before the menu check, unlike the first
                // route; both still run before any data is read.
                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, TiposEnsino.EnsinoProfissional);

                if (intercalar)
                {
                    // Interim branch: it returns early, so the end-of-period menu check below
                    // applies only to non-interim requests.
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.AvaliacoesIntercalares, TiposEnsino.EnsinoProfissional);
                    return Response.AsJson(GetParametrosProfissionalIntercalar(matriculaId));
                }

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.AvaliacoesFimPeriodo, TiposEnsino.EnsinoProfissional);
                // GetParametrosProfissional may itself delegate to the semester builder when the
                // class uses semesters.
                return Response.AsJson(GetParametrosProfissional(matriculaId));
            };


            //Parâmetros Globais Profissional
            Get["api/avaliacao/parametros/globais/profissional/{matriculaId:int}/{turmaId:int}/{intercalar:bool}"] = p =>
            {
                // Global professional parameters need the class id as well, because the builder
                // reads year and course from the class.
                var matriculaId = (int)p.matriculaId;

                var turmaId = (int)p.turmaId;

                var intercalar = (bool)p.intercalar;

                if (intercalar)
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.AvaliacoesIntercalares, TiposEnsino.EnsinoProfissional);
                else
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.AvaliacoesFimPeriodo, TiposEnsino.EnsinoProfissional);

                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, TiposEnsino.EnsinoProfissional);

                // turmaId is passed on as given in the route, alongside the enrolment that the
                // access check above verified.
                return Response.AsJson(GetParametrosGlobaisProfissional(matriculaId, turmaId, intercalar));
            };

            // Basic-education global route. It returns the list object itself instead of
            // Response.AsJson, so Nancy's content negotiation serializes it.
            Get["api/avaliacao/parametros/globais/{matriculaId:int}/{periodo:int}/{intercalar:bool}"] = p =>
            {
                var matriculaId = (int)p.matriculaId;

                var periodo = (int)p.periodo;

                var intercalar = (bool)p.intercalar;


                AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, TiposEnsino.EnsinoBasico);

                // These calls use the ThrowIfNotVisible overload without a teaching type, unlike
                // the other routes.
                if (intercalar)
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.AvaliacoesIntercalares);
                else
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.AvaliacoesFimPeriodo);



                var matriculaService = new InovarServices.Consulta.MatriculaService();
                // Looks up the student's current class for basic education and loads that class's
                // configuration, which decides both score visibility and the semester mode.
                var atribuicao = new ConsultaAlunos.Models.Conf.Turma(matriculaService.GetStudentDetails(matriculaId, TiposEnsino.EnsinoBasico).TurmaId, TiposEnsino.EnsinoBasico);
                // Starts empty, so a period whose scores may not be shown yields an empty JSON
                // array and not an error.
                var parametros = new List<DTOParametroAvaliacaoNota>();

                // Interim requests check CanShowIntercalarScores and end-of-period requests check
                // CanShowScores, both for the requested period.
                if (intercalar ? atribuicao.CanShowIntercalarScores(periodo) : atribuicao.CanShowScores(periodo))
                {
                    // intercalar is changed only after the visibility check above has run, so that
                    // check still uses the kind the client asked for.
                    if (atribuicao.Conf.UsaSemestres)
                        intercalar = false; //Isso é usado para indicar a prioridade de parâmetros. Se estiver a usar semestres, estes não se relacionam.

                    // The two zeros and TipoParametro.Nenhum are fixed arguments; only intercalar,
                    // the enrolment and the period vary per request.
                    parametros = new InovarServices.EnsinoBasico.ParametroAvaliacaoService().DaListaParametrosPossiveisMatricula(intercalar, matriculaId, 0, 0, TipoParametro.Nenhum, periodo);
                }

                return parametros;
            };
        }

        /// <summary>
        /// Thin dispatcher: a fresh Parametros model per call, with interim or end-of-period
        /// retrieval chosen by the flag; the arguments are passed through unchanged.
        /// </summary>
        private List<Parametros.Package> GetParametros(int matriculaId, TiposEnsino tipoEnsino, bool intercalar, int periodo, int disciplinaId, int grupoOpcaoId)
        {
            var parametros = new Parametros();

            if (intercalar)
                return parametros.GetParametrosIntercalares(matriculaId, tipoEnsino, periodo, disciplinaId, grupoOpcaoId);
            else
                return parametros.GetParametros(matriculaId, tipoEnsino, periodo, disciplinaId, grupoOpcaoId);
        }

        #region Profissional



        /// <summary>
        /// End-of-period professional parameters for a class with exactly three periods. It hands
        /// off to the semester builder when UsaSemestres is set. Otherwise it fetches each period's
        /// synthesis key, its observations and its qualitative evaluations, then merges them into
        /// one row per parameter description, with columns 1P to 3P.
        /// </summary>
        private ParametroObservacoes GetParametrosProfissional(int matriculaId)
        {
            var matriculaService = new InovarServices.Consulta.MatriculaService();
            var professorService = new InovarProfissionalDAL.DAL.ProfessorService();

            var studentDetail = matriculaService.GetStudentDetails(matriculaId, TiposEnsino.EnsinoProfissional);

            var turma = new ConsultaAlunos.Models.Conf.Turma(studentDetail.TurmaId, TiposEnsino.EnsinoProfissional);

            if (turma.Conf.UsaSemestres)
                return GetParametrosProfissionalSemestres(matriculaId);

            // A period whose syntheses may not be shown gets key 0. Example: when only period 1 is
            // visible, sinteseP2 and sinteseP3 are 0, and those zeros still flow into the
            // constructors and queries below.
            var sinteseP1 = turma.CanShowSinteses(1) ? professorService.DaPKEquipaPedagogicaSinteses(studentDetail.AlunoId, studentDetail.TurmaId, 1) : 0;
            var sinteseP2 = turma.CanShowSinteses(2) ? professorService.DaPKEquipaPedagogicaSinteses(studentDetail.AlunoId, studentDetail.TurmaId, 2) : 0;
            var sinteseP3 = turma.CanShowSinteses(3) ? professorService.DaPKEquipaPedagogicaSinteses(studentDetail.AlunoId, studentDetail.TurmaId, 3) : 0;


            var equipaPedagogicaSinteseP1 = new InovarProfissionalDAL.DAL.EquipaPedagogicaSintese(sinteseP1);
            var equipaPedagogicaSinteseP2 = new InovarProfissionalDAL.DAL.EquipaPedagogicaSintese(sinteseP2);
            var equipaPedagogicaSinteseP3 = new InovarProfissionalDAL.DAL.EquipaPedagogicaSintese(sinteseP3);

            // The second argument is the constant 1 for all three periods; the period is
            // distinguished only by the synthesis key.
            var avaliacaoQualitativaP1 = professorService.DaDadosAvaliacaoEquipaPedagogica(sinteseP1, 1);
            var avaliacaoQualitativaP2 = professorService.DaDadosAvaliacaoEquipaPedagogica(sinteseP2, 1);
            var avaliacaoQualitativaP3 = professorService.DaDadosAvaliacaoEquipaPedagogica(sinteseP3, 1);

            var parametros = new List<ParametroObservacoes.Parametro>();

            // Descriptions from all three periods are concatenated and de-duplicated, so a
            // parameter evaluated in any single period still gets a row.
            var descricaoParametros = avaliacaoQualitativaP1.Select(x => x.Descricao)
                                                            .Concat(avaliacaoQualitativaP2.Select(x => x.Descricao))
                                                            .Concat(avaliacaoQualitativaP3.Select(x => x.Descricao))
                                                            .Distinct();

            foreach (var descricao in descricaoParametros)
            {
                // FirstOrDefault takes the first match per period, so a description repeated
                // within one period uses only its first entry, and an absent one gives null.
                var avaliacaoP1 = avaliacaoQualitativaP1.FirstOrDefault(x => x.Descricao == descricao);
                var avaliacaoP2 = avaliacaoQualitativaP2.FirstOrDefault(x => x.Descricao == descricao);
                var avaliacaoP3 = avaliacaoQualitativaP3.FirstOrDefault(x => x.Descricao == descricao);

                // A period without this description gets all four flags false through the ??
                // fallbacks. Example: a parameter rated only in 2P shows false everywhere in 1P
                // and 3P.
                parametros.Add(new ParametroObservacoes.Parametro()
                {
                    Descricao = descricao,
                    Avaliacao1P = new ParametroObservacoes.ParametroAvaliacao
                    {
                        NaoRevela = avaliacaoP1?.NaoRevela ?? false,
                        RevelaPorVezes = avaliacaoP1?.RevelaPorVezes ?? false,
                        Revela = avaliacaoP1?.Revela ?? false,
                        NaoObservado = avaliacaoP1?.NaoObservado ?? false,
                    },
                    Avaliacao2P = new ParametroObservacoes.ParametroAvaliacao
                    {
                        NaoRevela = avaliacaoP2?.NaoRevela ?? false,
                        RevelaPorVezes = avaliacaoP2?.RevelaPorVezes ?? false,
                        Revela = avaliacaoP2?.Revela ?? false,
                        NaoObservado = avaliacaoP2?.NaoObservado ?? false,
                    },
                    Avaliacao3P = new ParametroObservacoes.ParametroAvaliacao
                    {
                        NaoRevela = avaliacaoP3?.NaoRevela ?? false,
                        RevelaPorVezes = avaliacaoP3?.RevelaPorVezes ?? false,
                        Revela = avaliacaoP3?.Revela ?? false,
                        NaoObservado = avaliacaoP3?.NaoObservado ?? false,
                    }
                });
            }
            
            // Observations come from each period's synthesis object; Observacao4P keeps its ""
            // default because this path has only three periods.
            return new ParametroObservacoes() { Observacao1P = equipaPedagogicaSinteseP1.Observacoes, Observacao2P = equipaPedagogicaSinteseP2.Observacoes, Observacao3P = equipaPedagogicaSinteseP3.Observacoes, Parametros = parametros };
        }

        /// <summary>
        /// Interim counterpart of GetParametrosProfissional. It delegates to the interim semester
        /// builder when UsaSemestres is set. Otherwise each of periods 1 to 3 starts as an empty
        /// interim synthesis, which is replaced only when that period's interim syntheses may be
        /// shown; the rows are then merged by description as in the end-of-period version.
        /// </summary>
        private ParametroObservacoes GetParametrosProfissionalIntercalar(int matriculaId)
        {

            var matriculaService = new InovarServices.Consulta.MatriculaService();
            var professorService = new InovarProfissionalDAL.DAL.SintesesIntercalaresService();

            var studentDetail = matriculaService.GetStudentDetails(matriculaId, TiposEnsino.EnsinoProfissional);

            var turma = new ConsultaAlunos.Models.Conf.Turma(studentDetail.TurmaId, TiposEnsino.EnsinoProfissional);

            if (turma.Conf.UsaSemestres)
                return GetParametrosProfissionalSemestresIntercalar(matriculaId);
            
            // Empty placeholder DTO built with a zero id, empty strings and an empty evaluation
            // list; it stays in place when the period is not visible.
            var equipaPedagogicaSinteseP1 = new InovarProfissionalDAL.DALDTOs.DTOSinteseGlobalIntercalar(0, "", new System.Collections.Generic.List<InovarProfissionalDAL.DALDTOs.DTOAvaliacaoQualitativaIntercalar>(), "");
            

            var equipaPedagogicaSinteseP2 = new InovarProfissionalDAL.DALDTOs.DTOSinteseGlobalIntercalar(0, "", new System.Collections.Generic.List<InovarProfissionalDAL.DALDTOs.DTOAvaliacaoQualitativaIntercalar>(), "");
           

            var equipaPedagogicaSinteseP3 = new InovarProfissionalDAL.DALDTOs.DTOSinteseGlobalIntercalar(0, "", new System.Collections.Generic.List<InovarProfissionalDAL.DALDTOs.DTOAvaliacaoQualitativaIntercalar>(), "");
            
            if(turma.CanShowSintesesIntercalares(1))
            {
                // The key passed is "PERI#" followed by the period number, and the last argument
                // is the constant 1 for every period.
                equipaPedagogicaSinteseP1 = professorService.GetDadosSinteseGlobalIntercalar("PERI#1", matriculaId, studentDetail.AlunoId, studentDetail.TurmaId, 1);
            }

            if (turma.CanShowSintesesIntercalares(2))
            {
                equipaPedagogicaSinteseP2 = professorService.GetDadosSinteseGlobalIntercalar("PERI#2", matriculaId, studentDetail.AlunoId, studentDetail.TurmaId, 1);
            }

            if (turma.CanShowSintesesIntercalares(3))
            {
                equipaPedagogicaSinteseP3 = professorService.GetDadosSinteseGlobalIntercalar("PERI#3", matriculaId, studentDetail.AlunoId, studentDetail.TurmaId, 1);
            }

            

            // The evaluation lists are read from whichever DTO each variable holds, the
            // placeholder or the fetched one.
            var avaliacaoQualitativaP1 = equipaPedagogicaSinteseP1._RegistoAvaliacao;
            var avaliacaoQualitativaP2 = equipaPedagogicaSinteseP2._RegistoAvaliacao;
            var avaliacaoQualitativaP3 = equipaPedagogicaSinteseP3._RegistoAvaliacao;

            var parametros = new List<ParametroObservacoes.Parametro>();

            var descricaoParametros = avaliacaoQualitativaP1.Select(x => x._Descricao)
                                                            .Concat(avaliacaoQualitativaP2.Select(x => x._Descricao))
                                                            .Concat(avaliacaoQualitativaP3.Select(x => x._Descricao))
                                                            .Distinct();

            foreach (var descricao in descricaoParametros)
            {
                var avaliacaoP1 = avaliacaoQualitativaP1.FirstOrDefault(x => x._Descricao == descricao);
                var avaliacaoP2 = avaliacaoQualitativaP2.FirstOrDefault(x => x._Descricao == descricao);
                var avaliacaoP3 = avaliacaoQualitativaP3.FirstOrDefault(x => x._Descricao == descricao);

                // A period lacking this description is given a DTO built from zeros, an empty
                // string and false arguments, so the flag reads below always have an object.
                if (avaliacaoP1 == null)
                {
                    avaliacaoP1 = new InovarProfissionalDAL.DALDTOs.DTOAvaliacaoQualitativaIntercalar(0, 0, "", false, false, false, false, 0, 0, 0, 0);
                }

                if (avaliacaoP2 == null)
                {
                    avaliacaoP2 = new InovarProfissionalDAL.DALDTOs.DTOAvaliacaoQualitativaIntercalar(0, 0, "", false, false, false, false, 0, 0, 0, 0);
                }

                if (avaliacaoP3 == null)
                {
                    avaliacaoP3 = new InovarProfissionalDAL.DALDTOs.DTOAvaliacaoQualitativaIntercalar(0, 0, "", false, false, false, false, 0, 0, 0, 0);
                }

                parametros.Add(new ParametroObservacoes.Parametro()
                {
                    Descricao = descricao,
                    Avaliacao1P = new ParametroObservacoes.ParametroAvaliacao
                    {
                        NaoRevela = avaliacaoP1?._NaoRevela ?? false,
                        RevelaPorVezes = avaliacaoP1?._RevelaPorVezes ?? false,
                        Revela = avaliacaoP1?._Revela ?? false,
                        NaoObservado = avaliacaoP1?._NaoObservado ?? false,
                    },
                    Avaliacao2P = new ParametroObservacoes.ParametroAvaliacao
                    {
                        NaoRevela = avaliacaoP2?._NaoRevela ?? false,
                        RevelaPorVezes = avaliacaoP2?._RevelaPorVezes ?? false,
                        Revela = avaliacaoP2?._Revela ?? false,
                        NaoObservado = avaliacaoP2?._NaoObservado ?? false,
                    },
                    Avaliacao3P = new ParametroObservacoes.ParametroAvaliacao
                    {
                        NaoRevela = avaliacaoP3?._NaoRevela ?? false,
                        RevelaPorVezes = avaliacaoP3?._RevelaPorVezes ?? false,
                        Revela = avaliacaoP3?._Revela ?? false,
                        NaoObservado = avaliacaoP3?._NaoObservado ?? false,
                    }
                });
            }

            return new ParametroObservacoes() { Observacao1P = equipaPedagogicaSinteseP1._Observacoes, Observacao2P = equipaPedagogicaSinteseP2._Observacoes, Observacao3P = equipaPedagogicaSinteseP3._Observacoes, Parametros = parametros };
        }


        /// <summary>
        /// Builds end-of-period professional parameters for classes configured by semesters. Usable
        /// periods are the non-interim entries whose start year is after 1900, sorted by start
        /// date. Each one gets an evaluation list and an observation keyed by its id, which are
        /// empty when syntheses are not published or not visible. Descriptions are then merged
        /// across periods, and the first four periods fill columns 1P to 4P.
        /// </summary>
        private ParametroObservacoes GetParametrosProfissionalSemestres(int matriculaId)
        {
            var matriculaService = new InovarServices.Consulta.MatriculaService();

            var studentDetail = matriculaService.GetStudentDetails(matriculaId, TiposEnsino.EnsinoProfissional);

            var turma = new ConsultaAlunos.Models.Conf.Turma(studentDetail.TurmaId, TiposEnsino.EnsinoProfissional);

            var sinteses = new Dictionary<int, List<InovarServices.SemestresProfissional.SintesesService.SinteseGlobal.AvaliacaoQualitativa>>();
            var observacoes = new Dictionary<int, string>();

            int numeroPeriodo = 1;
            // Keeps only non-interim periods whose start year is after 1900 and orders them by
            // start date. Example: a period whose Inicio is the default DateTime, with year 1, is
            // left out.
            foreach(var periodo in turma.Conf.ConfigSemestres.Where(x => !x.Key.Intercalar && x.Key.Inicio.Year > 1900).OrderBy(x => x.Key.Inicio))
            {
                // An unconfigured period (null Value) or one with publishing off still gets empty
                // entries, so the dictionary lookups in the second loop find every id.
                if(periodo.Value == null || !periodo.Value.PublicarSinteses)
                {
                    sinteses[periodo.Key.Id] = new List<InovarServices.SemestresProfissional.SintesesService.SinteseGlobal.AvaliacaoQualitativa>();
                    observacoes[periodo.Key.Id] = "";
                    continue;
                }
                // Starts from an empty synthesis so that AvalQual and Observacao hold an empty
                // list and "" when CanShowSinteses denies the period.
                var sintese = new InovarServices.SemestresProfissional.SintesesService.SinteseGlobal();
                sintese.AvalQual = new List<InovarServices.SemestresProfissional.SintesesService.SinteseGlobal.AvaliacaoQualitativa>();
                sintese.Observacao = "";
                if (turma.CanShowSinteses(periodo.Key.Id))
                {
                    sintese = InovarServices.SemestresProfissional.SintesesService.DaDadosAvaliacaoEquipaPedagogica(studentDetail.AlunoId, studentDetail.TurmaId, periodo.Key.Id, numeroPeriodo);
                }

                sinteses[periodo.Key.Id] = sintese.AvalQual;
                observacoes[periodo.Key.Id] = sintese.Observacao;
                
            }

            var parametros = new List<ParametroObservacoes.Parametro>();

            // Flattens the descriptions of every period, including the empty lists of hidden ones,
            // before Distinct makes one row per description.
            var descricaoParametros = sinteses.Values.SelectMany(x => x.Select(f => f.Descricao));

            foreach (var descricao in descricaoParametros.Distinct())
            {
                var parametro = new ParametroObservacoes.Parametro();

                parametro.Descricao = descricao;

                int indexAvaliacao = 0;
                // Repeats the exact filter and order of the first loop, so the n-th period here is
                // the n-th period whose entry was stored above.
                foreach(var periodo in turma.Conf.ConfigSemestres.Where(x => !x.Key.Intercalar && x.Key.Inicio.Year > 1900).OrderBy(x => x.Key.Inicio))
                {

                    // The indexer is safe here only because the first loop wrote an entry for
                    // every id this filter yields.
                    var avaliacaoPeriodo = sinteses[periodo.Key.Id].FirstOrDefault(x => x.Descricao == descricao);
                    if(avaliacaoPeriodo == null)
                    {
                        avaliacaoPeriodo = new InovarServices.SemestresProfissional.SintesesService.SinteseGlobal.AvaliacaoQualitativa(0, 0, "", false, false, false, false, 0, 0, 0, 0);
                    }
                    var parametroAvaliacao = new ParametroObservacoes.ParametroAvaliacao();
                    if(avaliacaoPeriodo != null)
                    {
                        parametroAvaliacao.NaoRevela = avaliacaoPeriodo.TipoNAoRevela;
                        parametroAvaliacao.RevelaPorVezes = avaliacaoPeriodo.TipoRevelaPorVezes;
                        parametroAvaliacao.Revela = avaliacaoPeriodo.TipoRevela;
                        parametroAvaliacao.NaoObservado = avaliacaoPeriodo.TipoNaoObservado;
                    }
                    // The position in date order picks the column: the first period goes to 1P and
                    // the fourth to 4P. A fifth or later period is counted but written to no
                    // column. With three semesters, Avaliacao4P keeps its default all-false
                    // object.
                    if (indexAvaliacao == 0)
                        parametro.Avaliacao1P = parametroAvaliacao;
                    if (indexAvaliacao == 1)
                        parametro.Avaliacao2P = parametroAvaliacao;
                    if (indexAvaliacao == 2)
                        parametro.Avaliacao3P = parametroAvaliacao;
                    if (indexAvaliacao == 3)
                        parametro.Avaliacao4P = parametroAvaliacao;
                    indexAvaliacao++;
                }
                
                parametros.Add(parametro);
            }

            var parametroObservacao = new ParametroObservacoes();
            parametroObservacao.Parametros = parametros;

            int indexObservacao = 0;
            // Observations are assigned in the order the dictionary enumerates its entries; they
            // were inserted in start-date order in the first loop, and only the first four are
            // kept.
            foreach(var observacao in observacoes)
            {
                if (indexObservacao == 0)
                    parametroObservacao.Observacao1P = observacao.Value;
                if (indexObservacao == 1)
                    parametroObservacao.Observacao2P = observacao.Value;
                if (indexObservacao == 2)
                    parametroObservacao.Observacao3P = observacao.Value;
                if (indexObservacao == 3)
                    parametroObservacao.Observacao4P = observacao.Value;
                indexObservacao++;
            }

            return parametroObservacao;
        }


        /// <summary>
        /// Interim counterpart of the semester builder. Periods are the interim entries that have
        /// an end date, sorted by end date. Each one is fetched with the key "SEME#" plus the
        /// period id when it is published and visible, and is left empty otherwise. Rows and
        /// observations are then laid out into columns 1P to 4P in the same way.
        /// </summary>
        private ParametroObservacoes GetParametrosProfissionalSemestresIntercalar(int matriculaId)
        {
            var matriculaService = new InovarServices.Consulta.MatriculaService();
            var professorService = new InovarProfissionalDAL.DAL.SintesesIntercalaresService();

            var studentDetail = matriculaService.GetStudentDetails(matriculaId, TiposEnsino.EnsinoProfissional);

            var turma = new ConsultaAlunos.Models.Conf.Turma(studentDetail.TurmaId, TiposEnsino.EnsinoProfissional);

            var sinteses = new Dictionary<int, List<InovarProfissionalDAL.DALDTOs.DTOAvaliacaoQualitativaIntercalar>>();
            var observacoes = new Dictionary<int, string>();

            // A deferred LINQ query. It is enumerated again in the per-description loop below, and
            // each pass applies the same filter and end-date order to the same configuration, so
            // the columns line up with the stored ids.
            var periodosIntercalares = turma.Conf.ConfigSemestres.Where(x => x.Key.Intercalar && x.Key.TemDataFim()).OrderBy(x => x.Key.Fim);

            foreach (var periodo in periodosIntercalares)
            {
                // Unpublished or unconfigured periods still get empty entries so that the later
                // indexer lookups never miss.
                if (periodo.Value == null || !periodo.Value.PublicarSinteses)
                {
                    sinteses[periodo.Key.Id] = new List<InovarProfissionalDAL.DALDTOs.DTOAvaliacaoQualitativaIntercalar>();
                    observacoes[periodo.Key.Id] = "";
                    continue;
                }

                // Empty default DTO, kept when CanShowSintesesIntercalares denies this period id.
                var sintese = new InovarProfissionalDAL.DALDTOs.DTOSinteseGlobalIntercalar(0, "", new System.Collections.Generic.List<InovarProfissionalDAL.DALDTOs.DTOAvaliacaoQualitativaIntercalar>(), "");
                if (turma.CanShowSintesesIntercalares(periodo.Key.Id))
                {
                    // Unlike the non-semester interim path, the key here uses the configured
                    // period id. Example: id 7 gives "SEME#7".
                    sintese = professorService.GetDadosSinteseGlobalIntercalar("SEME#" + periodo.Key.Id, matriculaId, studentDetail.AlunoId, studentDetail.TurmaId, 1);
                }
                sinteses[periodo.Key.Id] = sintese._RegistoAvaliacao;
                observacoes[periodo.Key.Id] = sintese._Observacoes;
            }

            var parametros = new List<ParametroObservacoes.Parametro>();

            var descricaoParametros = sinteses.Values.SelectMany(x => x.Select(f => f._Descricao));

            foreach (var descricao in descricaoParametros.Distinct())
            {
                var parametro = new ParametroObservacoes.Parametro();

                parametro.Descricao = descricao;

                int indexAvaliacao = 0;
                foreach (var periodo in periodosIntercalares)
                {

                    // Each period id from periodosIntercalares has an entry from the loop above,
                    // so this lookup cannot miss.
                    var avaliacaoPeriodo = sinteses[periodo.Key.Id].FirstOrDefault(x => x._Descricao == descricao);
                    if (avaliacaoPeriodo == null)
                    {
                        avaliacaoPeriodo = new InovarProfissionalDAL.DALDTOs.DTOAvaliacaoQualitativaIntercalar(0, 0, "", false, false, false, false, 0, 0, 0, 0);
                    }
                    var parametroAvaliacao = new ParametroObservacoes.ParametroAvaliacao();
                    if (avaliacaoPeriodo != null)
                    {
                        parametroAvaliacao.NaoRevela = avaliacaoPeriodo._NaoRevela;
                        parametroAvaliacao.RevelaPorVezes = avaliacaoPeriodo._RevelaPorVezes;
                        parametroAvaliacao.Revela = avaliacaoPeriodo._Revela;
                        parametroAvaliacao.NaoObservado = avaliacaoPeriodo._NaoObservado;
                    }
                    // Same column mapping as the non-interim semester builder: positions 0 to 3
                    // fill 1P to 4P, and later positions are not written.
                    if (indexAvaliacao == 0)
                        parametro.Avaliacao1P = parametroAvaliacao;
                    if (indexAvaliacao == 1)
                        parametro.Avaliacao2P = parametroAvaliacao;
                    if (indexAvaliacao == 2)
                        parametro.Avaliacao3P = parametroAvaliacao;
                    if (indexAvaliacao == 3)
                        parametro.Avaliacao4P = parametroAvaliacao;
                    indexAvaliacao++;
                }

                parametros.Add(parametro);
            }

            var parametroObservacao = new ParametroObservacoes();
            parametroObservacao.Parametros = parametros;

            int indexObservacao = 0;
            // Observations fill 1P to 4P in the dictionary's enumeration order, which follows the
            // end-date insertion order above.
            foreach (var observacao in observacoes)
            {
                if (indexObservacao == 0)
                    parametroObservacao.Observacao1P = observacao.Value;
                if (indexObservacao == 1)
                    parametroObservacao.Observacao2P = observacao.Value;
                if (indexObservacao == 2)
                    parametroObservacao.Observacao3P = observacao.Value;
                if (indexObservacao == 3)
                    parametroObservacao.Observacao4P = observacao.Value;
                indexObservacao++;
            }

            return parametroObservacao;
        }

        /// <summary>
        /// JSON shape returned by the professional routes. Every property has a non-null default,
        /// so a column no period filled serializes as "" or as an all-false evaluation and not as
        /// null.
        /// </summary>
        private class ParametroObservacoes
        {
            public string Observacao1P { get; set; } = "";
            public string Observacao2P { get; set; } = "";
            public string Observacao3P { get; set; } = "";
            public string Observacao4P { get; set; } = "";
            public List<ParametroObservacoes.Parametro> Parametros { get; set; } = new List<ParametroObservacoes.Parametro>();

            /// <summary>
            /// One row per parameter description, with one evaluation object per period column. The
            /// semester builders can fill up to four columns and the non-semester builders fill
            /// three.
            /// </summary>
            public class Parametro
            {
                public string Descricao { get; set; } = "";
                public ParametroObservacoes.ParametroAvaliacao Avaliacao1P { get; set; } = new ParametroObservacoes.ParametroAvaliacao();
                public ParametroObservacoes.ParametroAvaliacao Avaliacao2P { get; set; } = new ParametroObservacoes.ParametroAvaliacao();
                public ParametroObservacoes.ParametroAvaliacao Avaliacao3P { get; set; } = new ParametroObservacoes.ParametroAvaliacao();
                public ParametroObservacoes.ParametroAvaliacao Avaliacao4P { get; set; } = new ParametroObservacoes.ParametroAvaliacao();
            }

            /// <summary>
            /// The four rating flags for one parameter in one period. All false means no rating was
            /// found for that period.
            /// </summary>
            public class ParametroAvaliacao
            {
                public bool NaoRevela { get; set; }
                public bool RevelaPorVezes { get; set; }
                public bool Revela { get; set; }
                public bool NaoObservado { get; set; }
            }
        }

        /// <summary>
        /// Builds a relative path from the enrolment and the period, for example
        /// "api/avaliacao/parametroglobal/15/2" for enrolment 15 and period 2, and returns whatever
        /// Response Request.GetHybrid produces for this module and AppItem.Api.
        /// </summary>
        private Response GetParametrosGlobais(int matriculaId, int periodo)
        {
            return ConsultaAlunos.Models.Request.GetHybrid(this, AppItem.Api, string.Format("api/avaliacao/parametroglobal/{0}/{1}", matriculaId, periodo));
        }

        #endregion

        #region Profissional globais

        /// <summary>
        /// Result of the global professional route: the rated parameters for each period, keyed by
        /// period id (semester ids, or 1 to 3 without semesters).
        /// </summary>
        public class ParametrosGlobais
        {
            public Dictionary<int, List<ParametroNota>> ParametrosNotas { get; set; } = new Dictionary<int, List<ParametroNota>>();
        }

        /// <summary>
        /// One global parameter with its grade text and descriptive grade, copied from the service
        /// result.
        /// </summary>
        public class ParametroNota
        {
            public string Parametro { get; set; }
            public string Nota { get; set; }
            public string NotaDescritiva { get; set; }
        }

        /// <summary>
        /// Collects global professional parameter grades for a class. It reads the class's year and
        /// course, decides the period ids (semester periods filtered as in the semester builders,
        /// or 1, 2 and 3), then asks DominiosEParametrosProfissional for each period's parameters
        /// and keeps only those that have a grade.
        /// </summary>
        private ParametrosGlobais GetParametrosGlobaisProfissional(int matriculaId, int turmaId, bool intercalar)
        {
            var parametrosGlobais = new ParametrosController.ParametrosGlobais();

            // The year and course ids read here are passed to every per-period query below; the 0
            // and true are fixed arguments.
            var ano = InovarServices.GLOBAL_.Profissional.ProfisionalService.GetDadosAnosNomeEscolarTurma(turmaId, 0, true);

            int anoId = ano.IdAno;
            int cursoId = ano.IdCurso;

            var turma = new ConsultaAlunos.Models.Conf.Turma(turmaId, TiposEnsino.EnsinoProfissional);
            var periodos = new List<int>();
            if (turma.Conf.UsaSemestres)
            {
                // Interim requests take interim periods with an end date sorted by end date; other
                // requests take non-interim periods starting after year 1900 sorted by start date.
                // These are the same selections that the semester builders use.
                foreach(var periodo in intercalar ? turma.Conf.ConfigSemestres.Where(x => x.Key.Intercalar && x.Key.TemDataFim()).OrderBy(x => x.Key.Fim):
                                                  turma.Conf.ConfigSemestres.Where(x => !x.Key.Intercalar && x.Key.Inicio.Year > 1900).OrderBy(x => x.Key.Inicio))
                {
                    periodos.Add(periodo.Key.Id);
                }
                
            }
            else
            {
                // Without semesters the periods are the fixed numbers 1, 2 and 3, and these are
                // used directly as dictionary keys.
                periodos.AddRange(new List<int>() { 1, 2, 3 }.ToList());
            }

            int numeroPeriodo = 0;
            foreach(var periodo in periodos)
            {
                // A new service instance is created for each period; the query receives the
                // enrolment, class, year, course, interim flag and period.
                var parametrosService = new InovarServices.DominiosEParametrosProfissional();
                var parametros = parametrosService.GetAvaliacoesParametrosGlobais(matriculaId, turmaId, anoId, cursoId, intercalar, periodo);
                // A null result leaves the period out of the dictionary entirely. Example: periods
                // 1 to 3 with period 3 returning null produce keys 1 and 2 only.
                if (parametros != null)
                {
                    var parametrosNotas = new List<ParametroNota>();
                    foreach (var parametro in parametros)
                    {
                        // Parameters whose Nota is null, empty or whitespace are dropped, so a
                        // period where nothing was graded still gets a key with an empty list.
                        if (!string.IsNullOrWhiteSpace(parametro.Nota))
                        {
                            var parametroNota = new ParametroNota();
                            parametroNota.Nota = parametro.Nota;
                            parametroNota.NotaDescritiva = parametro.NotaDescritiva;
                            parametroNota.Parametro = parametro.Parametro;

                            parametrosNotas.Add(parametroNota);
                        }
                    }

                    // Assignment through the indexer means a repeated period id overwrites the
                    // earlier list instead of throwing.
                    parametrosGlobais.ParametrosNotas[periodo] = parametrosNotas;
                    numeroPeriodo++;
                }
            }

            return parametrosGlobais;
        }




        #endregion
    }
}
