/*
 * Serves a student's initial data-collection questionnaire over three HTTP routes: one reads the
 * editable questions grouped by category, one reports whether the questionnaire can no longer be
 * answered, and one submits answers. Every route first parses the enrolment id and teaching type,
 * then runs the menu-visibility and student-access checks before calling a private worker. Reading
 * and submitting both resolve the class questionnaire and load the stored extra-data lines grouped
 * by category. Submission then matches each posted question against those stored editable lines
 * and saves the matches in a single call. The nested classes shape the JSON exchanged with the
 * client.
 */
namespace ConsultaAlunos.Controllers
{
    using System.Collections.Generic;
    using System.Linq;

    using Caracterizacao.Config;
    using Caracterizacao.ObjectPersister;

    using ConsultaAlunos.Models;

    using InovarDal;
    using InovarDal.DataStructRegular;

    using InovarMais.Core.Extensions;
    using InovarMais.Core.Shared;

    using InovarMais.Reporting.Interfaces;

    using InovarServices;
    using InovarServices.Consulta;
    using InovarServices.DbGeneration;
    using InovarServices.Enumeracoes;
    using InovarServices.GLOBAL_;

    using Nancy;
    using Nancy.ModelBinding;

    using ServiceStack.Text;

    public class CaracterizacaoController : SecureNancyModule
    {
        public CaracterizacaoController()
        {
            // The ":int" constraints mean a request whose segments are not integers does not match
            // this route at all.
            this.Get["api/caracterizacao/{matriculaId:int}/{tipoEnsino:int}"] =
                p =>
                {
                    int matriculaId = (int)p.matriculaId;
                    // The integer is cast straight to the enum, so a value outside the named
                    // members still passes; for such a value the questionnaire lookup yields an
                    // empty string.
                    TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;
                    // Both checks run before any questionnaire data is read; their return values
                    // are not used.
                    MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.RecolhaInicialDados, tipoEnsino);
                    AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)this.Context.CurrentUser, tipoEnsino);
                    PackageContainer res = this.GetCaracterizacao(matriculaId, tipoEnsino);

                    return Response.AsJson(res, HttpStatusCode.OK);
                };

            // Answers with a bare boolean that is true once the student may no longer answer the
            // questionnaire.
            this.Get["api/caracterizacao/respondido/{matriculaId:int}/{tipoEnsino:int}"] =
                p =>
                    {
                        int matriculaId = (int)p.matriculaId;
                        TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;
                        MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.RecolhaInicialDados, tipoEnsino);
                        AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)this.Context.CurrentUser, tipoEnsino);
                        var res = this.GetIfCaracterizacaoRespondida(matriculaId, tipoEnsino);

                        return Response.AsJson(res, HttpStatusCode.OK);
                    };

            this.Post["api/caracterizacao/{matriculaId:int}/{tipoEnsino:int}"] =
                p =>
                    {
                        int matriculaId = (int)p.matriculaId;
                        TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;
                        // The body is a list of packages in the same shape the read route sends;
                        // only Grupo, Questionarios and, inside them, Pergunta, Ordem, Propriedade
                        // and Respondidas are used when saving.
                        var model = this.Bind<List<Package>>();

                        MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.RecolhaInicialDados, tipoEnsino);
                        AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)this.Context.CurrentUser, tipoEnsino);
                        CustomResponse res = this.PostCaracterizacao(model, matriculaId, tipoEnsino);

                        return Response.AsJson(res, HttpStatusCode.OK);
                    };
        }

        /// <summary>
        /// Builds one package per category that has at least one active, editable line, each
        /// holding its questions with current answers, plus the framing text for the class
        /// questionnaire.
        /// </summary>
        private PackageContainer GetCaracterizacao(int matriculaId, TiposEnsino tipoEnsino)
        {
            var mService = new MatriculaService();
            MatriculaService.StudentDetail studentDetail = mService.GetStudentDetails(matriculaId, tipoEnsino);

            string questForActualTurma = this.GetQuestionarioTurma(studentDetail, tipoEnsino);

            // Keys are category names, which become each package's Grupo and must round-trip
            // unchanged for the submit route to find the group again.
            Dictionary<string, List<LinhaDadosExtra>> extrasCaracterizacao =
                DadosExtraService.GetExtrasAgrupados(studentDetail.Processo.ToString(),
                                                     studentDetail.AnoLectivo,
                                                     questForActualTurma);

            List<Package> pacotes = new List<Package>();

            // Display titles per category; father and mother both default to the same filiation
            // title and only get their own title when a name is found below.
            var grupoAlias = new Dictionary<string, string>()
                                 {
                                     { "Dados dos Alunos", "Dados do Aluno" },
                                     { "Dados do Pai", "Dados de filiação" },
                                     { "Dados da Mãe", "Dados de filiação" }
                                 };

            // Verificar se têm dados de pai ou mae - para ir buscar o nome
            if (extrasCaracterizacao.Any(x => x.Value.Any(y => y.Categoria == "Dados do Pai" || y.Categoria == "Dados da Mãe")))
            {
                // The parents are only looked up when some line belongs to a father or mother
                // category, avoiding two reads for questionnaires without them.
                var alunoService = new AlunoService();
                var pai = alunoService.DaDadosPaiAluno(studentDetail.AlunoId);

                // A missing record or a blank name keeps the shared default title.
                if (pai != null && !string.IsNullOrWhiteSpace(pai.Nome))
                {
                    grupoAlias["Dados do Pai"] = string.Format("Dados de {0}", pai.Nome);
                }

                var mae = alunoService.DaDadosMaeAluno(studentDetail.AlunoId);
                if (mae != null && !string.IsNullOrWhiteSpace(mae.Nome))
                {
                    grupoAlias["Dados da Mãe"] = string.Format("Dados de {0}", mae.Nome);
                }
            }

            foreach (var grupo in extrasCaracterizacao)
            {
                var quests = new List<Questionario>();

                // Inactive or non-editable lines are never sent, so the client cannot see or
                // answer them.
                foreach (var dados in grupo.Value.Where(x => x.Ativo && x.ToEdit))
                {
                    var que = new Questionario
                                  {
                                      Pergunta = dados.Legenda,
                                      Respostas = dados.OpcoesRespostas,
                                      Ordem = dados.Ordem,
                                      TipoResposta = dados.TipoResposta,
                                      Propriedade = dados.Propriadade
                                  };

                    // OpcoesMultiplas is computed from TipoResposta, which is set in the
                    // initializer just above. Multiple-choice answers are stored as a JSON array
                    // string and deserialized, while any other type is wrapped as a one-item list,
                    // even when the stored answer is null.
                    if (que.OpcoesMultiplas)
                    {
                        que.Respondidas = dados.Resposta.FromJson<List<string>>();
                    }
                    else
                    {
                        que.Respondidas = new List<string>() { dados.Resposta };
                    }

                    quests.Add(que);
                }

                // Categories left with no editable questions produce no package. The package order
                // is read from the first line of the whole group, which may be an inactive one.
                if (quests.Count > 0)
                {
                    // A category without an alias is shown under its own name.
                    var package = new Package() { Grupo = grupo.Key, Ordem = grupo.Value.First().OrdemCategoria, Questionarios = quests };
                    package.GrupoAlias = grupoAlias.ContainsKey(grupo.Key) ? grupoAlias[grupo.Key] : grupo.Key;

                    pacotes.Add(package);
                }
            }

            string txtEnquadramento = DadosExtraService.GetTextoEnquadramento(studentDetail.AnoLectivo, questForActualTurma);
            if (!string.IsNullOrEmpty(txtEnquadramento))
            {
                // Only CRLF pairs are turned into HTML breaks; a lone LF stays as it is.
                txtEnquadramento = txtEnquadramento.Replace("\r\n", "<br/>");
            }

            var responseContainer = new PackageContainer() { TextoEnquadramento = txtEnquadramento, Packages = pacotes };

            return responseContainer;
        }

        /// <summary>
        /// Regular and Profissional classes read their questionnaire from the class configuration,
        /// each through its own factory service; Formacao and any other value return an empty
        /// string.
        /// </summary>
        private string GetQuestionarioTurma(MatriculaService.StudentDetail studentDetail, TiposEnsino tipoEnsino)
        {
            string questForActualTurma = "";

            switch (tipoEnsino)
            {
                case TiposEnsino.Regular:
                case TiposEnsino.Profissional:
                    var dadosEnsinoRegular =
                        DadosExtraTurmaFactory.GetService(tipoEnsino == TiposEnsino.Profissional ? AppItem.Profissional : AppItem.Regular);

                    ConfigTurmaCaracterizacao configTurma = dadosEnsinoRegular.Get<ConfigTurmaCaracterizacao>(studentDetail.TurmaId);

                    questForActualTurma = configTurma.GetQuestionario();
                    break;
                case TiposEnsino.Formacao:
                    break;
            }

            return questForActualTurma;
        }

        /// <summary>
        /// Negates the service answer, so true means the student can no longer answer.
        /// </summary>
        private bool GetIfCaracterizacaoRespondida(int matriculaId, TiposEnsino tipoEnsino)
        {
            var mService = new MatriculaService();
            MatriculaService.StudentDetail studentDetail = mService.GetStudentDetails(matriculaId, tipoEnsino);

            return !DadosExtraService.AlunoPodeResponderQuestionario(studentDetail.Processo.ToString(), studentDetail.AnoLectivo);
        }

        private CustomResponse PostCaracterizacao(List<Package> caracterizacao, int matriculaId, TiposEnsino tipoEnsino)
        {
            // A questionnaire already marked as answered is refused with a warning before anything
            // else is read or written.
            if (this.GetIfCaracterizacaoRespondida(matriculaId, tipoEnsino))
            {
                return new CustomResponse { Aviso = "Não é possivel submeter um questionário já submetido.", Status = InternalStatus.Warning };
            }

            var mService = new MatriculaService();
            MatriculaService.StudentDetail studentDetail = mService.GetStudentDetails(matriculaId, tipoEnsino);

            string questForActualTurma = this.GetQuestionarioTurma(studentDetail, tipoEnsino);
            // The stored lines are loaded again so only questions that exist and are still active
            // and editable for this student can be changed.
            Dictionary<string, List<LinhaDadosExtra>> extrasCaracterizacao =
                DadosExtraService.GetExtrasAgrupados(studentDetail.Processo.ToString(),
                                                     studentDetail.AnoLectivo,
                                                     questForActualTurma);

            List<LinhaDadosExtra> changes = new List<LinhaDadosExtra>();
            foreach (var pack in caracterizacao)
            {
                List<LinhaDadosExtra> linhasGrupo;
                // Null packages, packages without a group or questions, unknown groups and empty
                // groups are skipped silently.
                if (pack == null || pack.Grupo == null || pack.Questionarios == null
                    || !extrasCaracterizacao.TryGetValue(pack.Grupo, out linhasGrupo) || linhasGrupo.Count == 0)
                {
                    continue;
                }

                // The same active-and-editable filter as the read route, so only what was offered
                // can be saved.
                var editaveis = linhasGrupo.Where(x => x.Ativo && x.ToEdit).ToList();

                foreach (var questionario in pack.Questionarios)
                {
                    if (questionario == null)
                    {
                        continue;
                    }

                    // A question matches on property, caption and order together; if several lines
                    // match, the first wins, and a question with no match is dropped.
                    var dados = editaveis.FirstOrDefault(
                        x => x.Propriadade == questionario.Propriedade
                             && x.Legenda == questionario.Pergunta
                             && x.Ordem == questionario.Ordem);
                    if (dados == null)
                    {
                        continue;
                    }

                    string resposta = string.Empty;
                    // The answer type comes from the stored line, not from the client. Multiple
                    // choice is serialized back to a JSON array; otherwise the first answer is
                    // taken, or an empty string when none was sent.
                    if (dados.TipoResposta == Caracterizacao.Helpers.TiposResposta.OpcoesMultiplas)
                    {
                        resposta = questionario.Respondidas.ToJson();
                    }
                    else
                    {
                        if (questionario.Respondidas != null && questionario.Respondidas.Count > 0)
                        {
                            resposta = questionario.Respondidas.First();
                        }
                    }

                    // Every field except Resposta is copied from the stored line, so the client
                    // cannot change captions, options or order. The category order comes from the
                    // group's first line, as on reading.
                    changes.Add(new LinhaDadosExtra
                                    {
                                        Ativo = true,
                                        Categoria = pack.Grupo,
                                        Legenda = dados.Legenda,
                                        OpcoesRespostas = dados.OpcoesRespostas,
                                        Resposta = resposta,
                                        ToEdit = true,
                                        Ordem = dados.Ordem,
                                        OrdemCategoria = linhasGrupo.First().OrdemCategoria,
                                        TipoResposta = dados.TipoResposta,
                                        Propriadade = dados.Propriadade
                                    });
                }
            }

            // When nothing matched, nothing is saved and a warning is returned.
            if (changes.Count == 0)
            {
                return new CustomResponse() { Aviso = "Não foi possível gravar as alterações.", Status = InternalStatus.Warning };
            }

            // All matched answers go to the service in one call together with the student's
            // process number and school year.
            DadosExtraService.SaveExtrasAndSetSubmetido(
                studentDetail.Processo.ToString(),
                studentDetail.AnoLectivo,
                changes);

            return new CustomResponse() { Aviso = "Alterações gravadas com sucesso.", Status = InternalStatus.Success };
        }

        /// <summary>
        /// Response of the read route: the framing text, which may be null or empty, and the
        /// packages.
        /// </summary>
        private class PackageContainer
        {
            public string TextoEnquadramento { get; set; }

            public List<Package> Packages { get; set; }
            
        }

        private class Package
        {
            public string Grupo { get; set; }
            public List<Questionario> Questionarios { get; set; }

            /// <summary>
            /// A new GUID is generated on every read, so the value differs each time it is
            /// serialized and identifies nothing across requests.
            /// </summary>
            public string InternalKey { get { return System.Guid.NewGuid().ToString(); } }

            public int Ordem { get; set; }

            public string GrupoAlias { get; set; }
        }

        private class Questionario
        {
            public string Pergunta { get; set; }
            public List<string> Respostas { get; set; }
            public List<string> Respondidas { get; set; }
            /// <summary>
            /// Read-only and derived from TipoResposta; it is sent to the client but never read
            /// back from the submitted body.
            /// </summary>
            public bool OpcoesMultiplas { get { return TipoResposta == Caracterizacao.Helpers.TiposResposta.OpcoesMultiplas; } }

            /// <summary>
            /// Like the package key, this is a fresh GUID each time it is read.
            /// </summary>
            public string InternalKey { get { return System.Guid.NewGuid().ToString(); } }

            public int Ordem { get; set; }

            public Caracterizacao.Helpers.TiposResposta TipoResposta { get; set; }

            public string Propriedade { get; set; }
        }
    }
}
