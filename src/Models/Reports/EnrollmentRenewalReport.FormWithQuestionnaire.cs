/*
 * Builds the enrollment renewal form, with the filled-in questionnaire, as a byte array from a
 * stored renewal request, the pre-enrollment answers, the current enrollment, its class, the
 * questionnaire definition and an optional change request. The method gathers student, guardian,
 * address, photo and school settings, and fills a report formula with them. If a change request is
 * given, it overrides the stored values wherever they differ. It then works out which next school
 * year to show from the electronic-enrollment dates, resolves each answer's text from the
 * questionnaire options, and passes everything to EB017M.Print.
 */
using ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas;
using InovarDal;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.DALMISI;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Extensions;
using InovarServices;
using InovarServices.AtualizarInformacaoRenovacaoService;
using InovarServices.Consulta;
using InovarServices.Consulta.Administracao;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Impressao;
using InovarServices.EnumsIgefe;
using InovarServices.MatriculaQuestionarios;
using RenovacaoMatricula = InovarDal.DALENSINOBASICO.RenovacaoMatricula;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ConsultaAlunos.Models.Reports
{
    partial class EnrollmentRenewalReport
    {
        /// <summary>
        /// When act is null, the form shows only stored data and the default exit-authorization
        /// block. The guardian fields from act are written only when they differ from the stored
        /// guardian record, so unchanged values stay unset in the formula.
        /// </summary>
        public byte[] BuildFormWithQuestionnaire(RenovacaoMatricula r, PreMatricula respostas, Matricula matricula, Turma turma, MatriculaDadosExtraQuestionario questionario, PedidoAlteracaoIdentificacaoRenovacao act)
        {
            // The pre-enrollment answers are stored as a JSON string and deserialized here; if the
            // result is null, the answer-text resolution near the end is skipped.
            var dados = respostas.Respostas.FromJson<MatriculaDadosExtra>();
            var eb017m = new EB017M();

            var encEd = new InovarServices.EnsinoBasico.MatriculaService().DaDadosEncarregadoEducacaoPelaMatricula(r.Fk_Matricula);
            var config = new Configuracao(Configuracao.Columns.Fk_Escola, 1);
            var ali = new IdentAluno(matricula.Fk_Aluno);

            // The loaded preferences decide whether the next school year, the consents and the
            // framing legend appear on the form.
            var api = new API();
            var prefs = api.Load();

            // The report input asks for a single student in the given class, with filled-in
            // answers and questionnaires starting on the next page; every exit-authorization
            // section is switched on.
            var _input = new EB017M.Input
            {
                AlunosId = new List<int> { matricula.Fk_Aluno },
                BoletimNoTitulo = false,
                Comentario = "",
                ContentType = InovarMais.Core.Shared.DownloadContentType.PdfSaveDialog,
                Id = "EB017M",
                MostraAnoSeguinte = prefs.MostraAnoBoletimMatricula,
                TextoRodape = config.TextoRodapeBoletimMatriculas,
                TituloTextoRodape = config.TituloRodape,
                TurmaId = turma.Pk_Turma,
                MudancaEscola = r.MudarEscola,
                MostraAutorizacaoSaida = true,
                MostraAutorizacaoSaida_Acompanhado = true,
                MostraAutorizacaoSaida_Furos = true,
                MostraAutorizacaoSaida_HoraAlmoco = true,
                MostraAutorizacaoSaida_Intervalos = true,
                MostraAutorizacaoSaida_Livre = true,
                MostraAutorizacaoSaida_UltimoTempo = true,
                ApenasDadosDoAlunoEEncEdc = false,
                AnoLetivo = turma.AnoLectivo,

                ImpressaoSemDados = false,
                ComRespostasPreenchidas = true,
                QuestionariosPaginaSeguinte = true
            };

            var morada = new AlunoService().Get_DadosMoradaNaturalidade(matricula.Fk_Aluno);
            var codigoPostal = new T_Codigos_Postai(ali.Id_Codigo_Postal);

            // The photo is shrunk to a width of 200 when it is wider, so the printed image stays
            // small.
            byte[] foto = new AlunoService().DaFoto(matricula.Fk_Aluno);

            // Any failure while decoding or resizing leaves foto null, and the form is then
            // printed without a photo instead of aborting.
            try
            {
                if (foto != null && foto.Count() > 0)
                {
                    using (var ms = new MemoryStream(foto))
                    {
                        var bmp = System.Drawing.Image.FromStream(ms);
                        if (bmp.Width > 200)
                        {
                            // ResizeAs reads from the same stream that Image.FromStream used, so
                            // it has to run inside the using block before the stream is disposed.
                            foto = Images.ResizeAs(ms, System.Drawing.Imaging.ImageFormat.Jpeg, 200);
                        }
                    }
                }
                else
                {
                    // An empty array is turned into null so the report treats it the same as a
                    // missing photo.
                    foto = null;
                }
            }
            catch (Exception) { foto = null; }

            var anoAnterior = NomeAnoEscolarService.GetNomeAnoAbreviadoTurma(matricula.Fk_Nivel);
            // The "º Ano" suffix is appended only for levels below 9; for example, a level whose
            // abbreviated name is "4" becomes "4º Ano".
            if (matricula.Fk_Nivel < 9)
            {
                anoAnterior += "º Ano";
            }

            var dadosEB017eEB100 = new ImpressoesServiceNovoLayout().DaDadosParaEB017eEB100(matricula.Pk_Matricula);
            var anoForNivel = new TurmaServiceNovoLayout().VerificaAnoTurmaPelaTurma(matricula.Fk_Turma);

            var parentescos = GetParentescos();

            // Accents are stripped and the text is upper-cased so that variants such as "Católica"
            // still match. EMRC is flagged only when the status is also 200.
            var isEMRC = (r.EMRDesc != null && "CATOLICA" == r.EMRDesc.StripAccents().ToUpper() && r.EMRStatus == 200);

            var disciplinaLeII = new Disciplina(r.Leii);
            var ofertaEscola = new Disciplina(r.IDAreaCurricular);

            // Exactly one language flag is set, by comparing the second foreign language's
            // discipline id with fixed ids; for any other id, all four flags stay false.
            bool isIngles = disciplinaLeII.Pk_Disciplina == 13;
            bool isFrances = disciplinaLeII.Pk_Disciplina == 14;
            bool isEspanhol = disciplinaLeII.Pk_Disciplina == 16;
            bool isAlemao = disciplinaLeII.Pk_Disciplina == 15;

            // This maps each identification-type enum value to its description. It is used later
            // to print the guardian's document type from the numeric id in the change request.
            var dici = new Dictionary<int, string>();
            foreach (TipoIdentificacaoEnum tt in Enum.GetValues(typeof(TipoIdentificacaoEnum)))
            {
                dici.Add((int)tt, tt.GetDescription());
            }

            // The values here come from the stored records. The act branch below may later replace
            // the exit authorization, the student's phones and residence, and the guardian fields.
            var formula = new Relatorios.Alunos.EB017M.Formula
            {
                EducacaoMoralReligiosa = new Relatorios.Alunos.SubEducacaoMoralReligiosa.Formula
                {
                    EMRC = isEMRC,
                    NomeOutraConfissao = !isEMRC && r.EMRStatus == 200 ? r.EMRDesc : "",
                    OutraConfissao = !isEMRC && r.EMRStatus == 200,
                    NaoTemEduMoralERelegiosa = r.EMRStatus == 300
                },
                Ingles = (isIngles),
                Frances = (isFrances),
                Espanhol = (isEspanhol),
                Alemao = (isAlemao),
                OfertaEscola = ofertaEscola.NomeExtenso,
                Foto = foto,
                Comentario = String.IsNullOrEmpty(config.TextoTopoBoletim) ? "O aluno será automaticamente inscrito no ano de escolaridade determinado pela avaliação final do 3º período" : config.TextoTopoBoletim,
                NumProcesso = ali.NumeroProcesso.ToString(),
                Naturalidade = morada.Naturalidade.Freguesia,
                ResidenciaAluno = ali.Residencia,
                LocalidadeAluno = codigoPostal.Localidade,
                TelefoneAluno = ali.TELEFONE1,
                TelemovelAluno = ali.Telemovel,
                Email = ali.Email,
                NomeAluno = ali.Nome,
                BoletimNoTitulo = false,
                AnoLectivo = string.Join("/", new[] { turma.AnoLectivo, turma.AnoLectivo + 1 }),
                AnoLectivoSeguinte = string.Join("/", new[] { turma.AnoLectivo + 1, turma.AnoLectivo + 2 }),
                TituloObservacoes = "Observações",
                Observacoes = r.Observacoes,
                TurmaAnterior = turma.Designacao,
                Id = "EB017",
                SuprimeAutorizacaoSaidaEscola = false,
                NumBI = ali.OutroDocIdent,
                DataNascimento = ali.Nascimento.To_ddmmyyyy_ZeroPadded(),
                NomePai = ali.Pai,
                NomeMae = ali.Mae,
                NEE = matricula.AlunoComNEE,
                DataValidade = ali.ValidadeDocIdentHasValue ? ali.ValidadeDocIdent.To_ddmmyyyy_ZeroPadded() : "",
                NIF = ali.NFiscal == 0 ? "" : ali.NFiscal.ToString(),
                NISS = ali.SubsidioNumero,


                AnoAnterior = anoAnterior,
                MudarDeEscola = r.MudarEscola,
                NomeEscola1 = r.MudarEscola1,
                NomeEscola2 = r.MudarEscola2,
                NomeEscola3 = r.MudarEscola3,
                NomeEscola4 = r.MudarEscola4,
                NomeEscola5 = r.MudarEscola5,
                AnoEscolariedadeIrmao = r.AnoEscolaridadeIrmao,
                NomeIrmao = r.NomeIrmao,
                EscolaIrmao = r.NomeEscolaIrmaoFrequenta,
                IdadeIrmao = r.IdadeIrmao,
                LEI = dadosEB017eEB100["LEI"],
                LEII = dadosEB017eEB100["LEII"],
                OitavoAno = matricula.Fk_Nivel == 12,
                OpoCidAno = anoForNivel[NivelEnsino.OpçãoCiclo9anos] || anoForNivel[NivelEnsino.Opção10anos],
                QuartoAno = matricula.Fk_Nivel == 8,
                SextoAno = matricula.Fk_Nivel == 10,

                CodigoPostal4 = codigoPostal.Codigo,
                CodigoPostal3 = codigoPostal.CP3,
                Vocacional = anoForNivel[NivelEnsino.CursoIndividual__EAVCompetencias],

                ApenasDadosAlunoEE = false,
                MostraAnoTurma = prefs.MostraAnoBoletimMatricula,
                AutorizacaoSaida = new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula()
                {
                    Suprime_Acompanhado = false,
                    Suprime_Furos = false,
                    Suprime_HoraAlmoco = false,
                    Suprime_Intervalos = false,
                    Suprime_Livre = false,
                    Suprime_UltimoTempo = false
                }

            };

            formula.MostraConsentimentos = prefs.MostrarConsentimentos;
            formula.MostraEnquadramento = prefs.MostrarEnquadramento;
            // A change request replaces the default exit authorization with an empty one, with an
            // empty day list. The empty block is filled from the request only when the current
            // enrollment period enables exit authorization for renewals.
            if (act != null)
            {
                var epoca = new EpocasController().GetEpocas();
                formula.AutorizacaoSaida = new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula();
                formula.AutorizacaoSaida.lDias = new List<Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias>();

                if (epoca.MostraAutorizacaoSaidaRenovacao)
                {
                    formula.AutorizacaoSaida = new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula()
                    {
                        Suprime_Acompanhado = false,
                        Suprime_Furos = false,
                        Suprime_HoraAlmoco = false,
                        Suprime_Intervalos = false,
                        Suprime_Livre = false,
                        Suprime_UltimoTempo = false,
                        Acompanhado = act.DadosAluno.InfoOutros.AutorizaSairAcompanhado,
                        Furos = act.DadosAluno.InfoOutros.AutorizaSairFuros,
                        Intervalos = act.DadosAluno.InfoOutros.AutorizaSairIntervalos,
                        Livre = act.DadosAluno.InfoOutros.AutorizaSairLivre,
                        UltimoTempo = act.DadosAluno.InfoOutros.AutorizaSairTempo,
                        HoraAlmoco = act.DadosAluno.InfoOutros.AutorizaSairAlmoco,
                        lDias = new List<Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias>()
                    };
                    // A single Dias row carries the lunch-exit flags for Monday to Saturday, read
                    // by weekday from the request.
                    formula.AutorizacaoSaida.lDias.Add(new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias()
                    {
                        Segunda = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Monday],
                        Terca = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Tuesday],
                        Quarta = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Wednesday],
                        Quinta = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Thursday],
                        Sexta = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Friday],
                        Sabado = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Saturday],
                    });
                }

                if (encEd.Tipo != act.DadosAluno.InfoEE.IDTipo)
                {
                    // The relationship label is looked up by the requested type id in the
                    // dictionary from GetParentescos.
                    formula.Parentesco = parentescos[act.DadosAluno.InfoEE.IDTipo];
                }
                if (encEd.Nome != act.DadosAluno.InfoEE.Nome)
                {
                    formula.NomeEE = act.DadosAluno.InfoEE.Nome;
                }
                if (encEd.Telefone != act.DadosAluno.InfoEE.Telefone)
                {
                    formula.TelefoneEE = act.DadosAluno.InfoEE.Telefone;
                }
                if (encEd.Telemovel != act.DadosAluno.InfoEE.Telemovel)
                {
                    formula.TelemovelEE = act.DadosAluno.InfoEE.Telemovel;
                }
                if (encEd.DataNascimento != act.DadosAluno.InfoEE.DataNasc)
                {
                    // The date is formatted as dd/mm/yyyy with zero padding; the empty-string
                    // argument is passed to the formatter.
                    formula.DataNascimentoEE = act.DadosAluno.InfoEE.DataNasc.To_ddmmyyyy_ZeroPadded("");
                }
                if (encEd.IdTipoDoc != act.DadosAluno.InfoEE.IdTipoDocIdent)
                {
                    formula.TipoDocumentoIdentificacaoEE = dici[act.DadosAluno.InfoEE.IdTipoDocIdent];
                }
                if (encEd.DocIdent != act.DadosAluno.InfoEE.NumDocIdent)
                {
                    formula.NumeroDocumentoIdentificacaoEE = act.DadosAluno.InfoEE.NumDocIdent;
                }
                if (encEd.Niss != act.DadosAluno.InfoEE.Niss)
                {
                    formula.NISSEE = act.DadosAluno.InfoEE.Niss;
                }
                if (encEd.Sns != act.DadosAluno.InfoEE.Sns)
                {
                    formula.SNSEE = act.DadosAluno.InfoEE.Sns;
                }
                if (prefs.MostrarEnquadramento)
                {
                    if (encEd.CodigoEnquadramento != act.DadosAluno.InfoEE.Enquadramento)
                    {
                        formula.EnquadramentoEE = act.DadosAluno.InfoEE.Enquadramento;
                    }
                    // Whenever framing is shown, the legend lists every framing option, not only
                    // the selected one.
                    formula.LegendaEnquadramento = Enquadramento.Lista().Select(x => new Relatorios.Profissional.SubLegenda.Legenda(x.Id, x.Descricao)).ToList();
                }
                if (prefs.MostrarConsentimentos)
                {
                    // Only the consents that are checked are printed, each labelled "id -
                    // description".
                    formula.ConsentimentosEE = act.DadosAluno.InfoEE.Consentimentos.Where(x => x.Checked).Select(x => new Relatorios.Profissional.SubConsentimentos.Consentimento(x.Id+" - "+x.Descricao, x.Checked)).ToList();
                }

                if (ali.TELEFONE1 != act.DadosAluno.InfoOutros.Telefone)
                {
                    formula.TelefoneAluno = act.DadosAluno.InfoOutros.Telefone;
                }
                if (ali.Telemovel != act.DadosAluno.InfoOutros.Telemovel)
                {
                    formula.TelemovelAluno = act.DadosAluno.InfoOutros.Telemovel;
                }

                var codigoPostalEE = new T_Codigos_Postai(encEd.Fk_CodigoPostal);
                // The stored postal code is rebuilt as "Codigo-CP3" so that it can be compared
                // with the request's single CP string.
                var cpee = codigoPostalEE.Codigo+"-"+codigoPostalEE.CP3;
                // If any one of address, postal code or locality differs, the guardian address is
                // printed as the three requested parts joined by spaces.
                if (encEd.Residencia != act.DadosAluno.InfoEE.Morada || cpee != act.DadosAluno.InfoEE.CP || codigoPostalEE.Localidade != act.DadosAluno.InfoEE.Localidade)
                {
                    formula.MoradaEE = act.DadosAluno.InfoEE.Morada+" "+ act.DadosAluno.InfoEE.CP+" "+ act.DadosAluno.InfoEE.Localidade;
                }

                var cpal = codigoPostal.Codigo + "-" + codigoPostal.CP3;
                // The student's residence follows the same rule: the stored text set earlier is
                // replaced by the combined requested address.
                if (ali.Residencia != act.DadosAluno.InfoMorada.Residencia || cpal != act.DadosAluno.InfoMorada.CodigoPostal || codigoPostal.Localidade != act.DadosAluno.InfoMorada.Localidade)
                {
                    formula.ResidenciaAluno = act.DadosAluno.InfoMorada.Residencia + " " + act.DadosAluno.InfoMorada.CodigoPostal + " " + act.DadosAluno.InfoMorada.Localidade;
                }
            }
            // AEC is suppressed for every level except 8, the only one flagged QuartoAno. The date
            // rule below can also suppress it.
            formula.SuprimeAEC = !formula.QuartoAno;

            var svc = new ConfMatriculasElectronicasService();
            var lectivo = svc.GetAnoLectivoActivo();
            var datasMatElec = svc.GetDatasParaMatElec(lectivo);
            // Any date whose text contains "1900" is blanked, so the checks below treat it as not
            // set.
            foreach (var d in datasMatElec)
            {
                if (d.Fim.Contains("1900")) { d.Fim = ""; }
                if (d.FimAvaliacoes.Contains("1900")) { d.FimAvaliacoes = ""; }
                if (d.Inicio.Contains("1900")) { d.Inicio = ""; }
            }
            // The curricular year label is the level minus 4 plus "º"; for example, level 8 looks
            // up the row "4º".
            var info = datasMatElec.Find(x => x.AnoCurricular == (matricula.Fk_Nivel - 4) + "º");
            // If the evaluations have no end date, the next year is simply the level plus one,
            // with no check on the outcome.
            if (prefs.MostraAnoBoletimMatricula && info != null && info.FimAvaliacoes == "")
            {
                string ano = NomeAnoEscolarService.GetNomeAnoAbreviadoTurma(matricula.Fk_Nivel + 1);
                formula.AnoSeguinte = ano;
            }
            // Once the evaluation end date has passed, the next year depends on the outcome. The
            // level goes up by one only for the four passing words; for example, level 8 with
            // "Transita" gives 9, which also suppresses AEC. Any other outcome keeps the current
            // level.
            if (prefs.MostraAnoBoletimMatricula && info != null && info.FimAvaliacoes != "" && DateTime.Now > DateTime.Parse(info.FimAvaliacoes))
            {
                var tranes = matricula.TransitaExtenso;
                var mFKNivel = matricula.Fk_Nivel;
                if (new[] { "Aprovado", "Transita", "Apto", "Desenvolveu" }.Contains(tranes))
                {
                    mFKNivel++;
                }
                string ano = NomeAnoEscolarService.GetNomeAnoAbreviadoTurma(mFKNivel);
                formula.AnoSeguinte = ano;
                if (mFKNivel == 9)
                {
                    formula.SuprimeAEC = true;
                }
            }
            if (dados != null)
            {
                // Each answer's ValorText is set to the Valor of the option with the same ID in
                // the matching question. Answers whose question or option is not found keep their
                // existing text.
                foreach (var iii in dados.Respostas)
                {
                    foreach (var resp in iii.Value)
                    {
                        var q = questionario.GetPergunta(iii.Key);
                        if (q != null)
                        {
                            var opr = q.OpcoesDeResposta.Find(x => x.ID == resp.ID);
                            if (opr != null)
                            {
                                resp.ValorText = opr.Valor;
                            }
                        }
                    }
                }
            }
            // The result is the byte array produced by EB017M from the input, the resolved
            // answers, the questionnaire and the filled formula.
            return eb017m.Print(_input, dados, questionario, formula);
        }
    }
}
