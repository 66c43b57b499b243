/*
 * Builds the PDF renewal form for a vocational-course enrollment and returns its bytes. It loads
 * the enrollment, student, postal code, class, guardian, photo, school configuration and
 * electronic-enrollment dates, then fills one EB100 report formula. When a change request is
 * passed, each guardian and student field is compared with the stored value and only differing
 * values go into the form's "new" fields. Application preferences and epoch settings decide
 * whether the consent, framing and exit-authorization sections are filled.
 */
using InovarMais.Core.Extensions;
using InovarMais.Reporting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ConsultaAlunos.Models.Reports
{
    partial class EnrollmentRenewalReport
    {
        public byte[] BuildVocationalForm(InovarDal.DALIDENT.RenovacaoMatriculaVocPro r, int idMatricula, string codigo, InovarServices.DALDTOs.PedidoAlteracaoIdentificacaoRenovacao act)
        {

            // The enrollment is loaded first because its student, class and key feed every lookup
            // below.
            var mat = new InovarDal.DALENSINOBASICO.Matricula(idMatricula);

            var serviceTurmas = new InovarServices.EnsinoBasico.TurmaService();
            var serviceMatricula = new InovarServices.EnsinoBasico.MatriculaService();
            var util = new InovarServices.GLOBAL_.UtilService();
            var serviceImpressoes = new InovarServices.EnsinoBasico.ImpressoesServiceNovoLayout();

            var aluno = new InovarDal.DALIDENT.IdentAluno(mat.Fk_Aluno);
            var codigoPostal = new InovarDal.DALMISI.T_Codigos_Postai(aluno.Id_Codigo_Postal);
            var turma = new InovarDal.DALENSINOBASICO.Turma(mat.Fk_Turma);

            // The stored guardian data is the baseline that the change request is compared against
            // further down.
            var encEducacao = new InovarServices.EnsinoBasico.MatriculaService().DaDadosEncarregadoEducacaoPelaMatricula(mat.Pk_Matricula);

            var datasAluno = new InovarServices.EnsinoBasico.AlunoService().Get_DadosMoradaNaturalidade(mat.Fk_Aluno);

            var parentescos = GetParentescos();

            // The photo is fetched raw and normalised in the try block before it reaches the
            // formula.
            var foto = new InovarServices.EnsinoBasico.AlunoService().DaFoto(mat.Fk_Aluno);

            try
            {
                // Empty or missing photo bytes become null, so the report gets no image rather
                // than a zero-length array.
                if (foto != null && foto.Length > 0)
                {
                    using (MemoryStream ms = new MemoryStream(foto))
                    {
                        // Only images wider than 200 pixels are resized; narrower ones keep their
                        // original bytes.
                        if (System.Drawing.Image.FromStream(ms).Width > 200)
                        {
                            // The resized image is re-encoded as JPEG, with 200 and 0 passed as
                            // the size arguments.
                            foto = ms.ResizeAs(System.Drawing.Imaging.ImageFormat.Jpeg, 200, 0);
                        }
                    }
                }
                else
                {
                    foto = null;
                }

            }
            catch (Exception)
            {
                // Any failure while reading or resizing the photo, such as bytes that are not an
                // image, drops the photo so the form still renders.
                foto = null;
            };

            var dadosEB017eEB100 = serviceImpressoes.DaDadosParaEB017eEB100(idMatricula);

            // School configuration supplies the header comment and footer texts used in the
            // formula.
            var conf = new InovarDal.DALENSINOBASICO.Configuracao(InovarDal.DALENSINOBASICO.Configuracao.Columns.Fk_Escola, 1);

            var srcEpocasMatEle = new InovarServices.Consulta.ConfMatriculasElectronicasService();

            // The dates are taken for the currently active school year, one entry per curricular
            // year.
            var anoLectivoActivo = srcEpocasMatEle.GetAnoLectivoActivo();
            var datas = srcEpocasMatEle.GetDatasParaMatElec(anoLectivoActivo);

            // Dates containing "1900" are treated as unset and blanked, so the check below sees
            // them as empty.
            foreach (var item in datas)
            {
                if (item.Fim.Contains("1900"))
                    item.Fim = "";
                if (item.FimAvaliacoes.Contains("1900"))
                    item.FimAvaliacoes = "";
                if (item.Inicio.Contains("1900"))
                    item.Inicio = "";
            }

            var mostraSalto = true;
            // The entry is matched by the enrollment level minus 4 with "º" appended, so a level
            // of 14 looks up "10º". Find returns null when no entry matches, which keeps the
            // next-year data shown.
            var fi = datas.Find(x => x.AnoCurricular == (mat.Fk_Nivel - 4) + "º");
            if (fi != null && fi.FimAvaliacoes != "")
            {
                var FimAv = new DateTime(1900, 1, 1);
                DateTime.TryParse(fi.FimAvaliacoes, out FimAv);
                // Next-year data is hidden once the assessment end date has passed and the
                // student's outcome text is none of the four passing words. An outcome of
                // "Transita" keeps it visible even after that date.
                if (DateTime.Now >= FimAv && FimAv != new DateTime(1900, 1, 1) && !new[] { "Aprovado", "Transita", "Apto", "Desenvolveu" }.Contains(mat.TransitaExtenso))
                {
                    mostraSalto = false;
                }
            }


            // Only the course comes from the renewal record; the language and subject fields are
            // sent to the form as blank strings.
            var curso10Ano = r.Curso;
            var lingua = "";
            var dsc1 = "";
            var dsc2 = "";
            var dsc3 = "";

            // Catholic moral and religious education is ticked only when the description, with
            // accents stripped and upper-cased, equals "CATOLICA" and the status is 200. For
            // example, "Católica" becomes "CATOLICA" and matches.
            var mostraEMRC = r.EMRDescricao != null && "CATOLICA" == InovarMais.Core.Extensions.StringExt.StripAccents(r.EMRDescricao).ToUpper() && r.EMRStatus == 200;
            // Status 300 is what marks the box for having no moral and religious education.
            var mostraNaoQuerConfissao = r.EMRStatus == 300;

            var report = new Relatorios.Alunos.EB100();

            // Maps each identification-type enum value to its description, so the new guardian
            // document type can be printed as text. Add throws if two enum members share a value.
            var tipoDocumentoIdentificacao = new Dictionary<int, string>();
            foreach (InovarServices.TipoIdentificacaoEnum item in Enum.GetValues(typeof(InovarServices.TipoIdentificacaoEnum)))
            {
                tipoDocumentoIdentificacao.Add((int)item, item.GetDescription());
            }
            var API = new InovarServices.Consulta.Administracao.API();
            // These preferences gate both the formula flags below and the consent and framing
            // blocks filled from the change request.
            var apiprefs = API.Load();
            var formula = new Relatorios.Alunos.EB100.Formula()
            {
                EducacaoMoralReligiosa = new Relatorios.Alunos.SubEducacaoMoralReligiosa.Formula
                {
                    EMRC = mostraEMRC,
                    NomeOutraConfissao = !mostraEMRC && r.EMRStatus == 200 ? r.EMRDescricao : "",
                    OutraConfissao = !mostraEMRC && r.EMRStatus == 200,
                    NaoTemEduMoralERelegiosa = mostraNaoQuerConfissao

                },
                TituloExtra = codigo,

                // Nova matricula
                EmailEncNovo = "",
                Escola1 = "",
                Escola2 = "",
                Escola3 = "",
                Escola4 = "",
                Escola5 = "",
                TemIrmaoNasEscolas = false,
                NomeIrmao = "",
                AnoEscolaridadeIrmao = "",
                IdadeIrmao = "",
                EscolaIrmao = "",

                Foto = foto,
                Comentario = string.IsNullOrEmpty(conf.TextoTopoBoletim) ? "O aluno será automaticamente inscrito no ano de escolaridade determinado pela avaliação final do 3º período" : conf.TextoTopoBoletim,
                NumProcesso = aluno.NumeroProcesso.ToString(),
                Naturalidade = datasAluno.Naturalidade.Freguesia,
                ResidenciaAluno = aluno.Residencia,
                LocalidadeAluno = codigoPostal.Localidade,
                TelefoneAluno = aluno.TELEFONE1,
                TelemovelAluno = aluno.Telemovel,
                Email = aluno.Email,
                NomeAluno = aluno.Nome,
                BoletimNoTitulo = false,
                AnoLetivo = turma.AnoLectivo + "" + "/" + (turma.AnoLectivo + 1).ToString(),
                AnoLetivoSeguinte = (turma.AnoLectivo + 1).ToString() + "/" + (turma.AnoLectivo + 2).ToString(),
                TituloObservacoes = "Observações",
                Observacoes = r.Observacoes,
                TurmaAnterior = turma.Designacao,
                Id = nameof(InovarServices.EnsinoBasico.ImpressoesService.REP.EB100),
                NumBI = aluno.OutroDocIdent,
                DataNascimento = aluno.Nascimento.To_ddmmyyyy_ZeroPadded(),

                NomePai = aluno.Pai,
                NomeMae = aluno.Mae,
                NEE = mat.AlunoComNEE,
                DataValidadeBI = aluno.ValidadeDocIdentHasValue ? aluno.ValidadeDocIdent.To_ddmmyyyy_ZeroPadded() : "",
                NIF = aluno.NFiscal == 0 ? "" : aluno.NFiscal.ToString(),
                NISS = aluno.SubsidioNumero,

                LEI = dadosEB017eEB100["LEI"],
                LEII = dadosEB017eEB100["LEII"],

                MostrarDadosAnoSeguinte = mostraSalto,

                AnoAnterior = serviceTurmas.DaNomeAnoTurma(mat.Fk_Turma),
                Transitou = serviceMatricula.VerificaAlunoTransitouPelaMatricula(mat.Pk_Matricula),
                TituloTextoRodape = conf.TituloRodape,
                TextoRodape = conf.TextoRodapeBoletimMatriculas,
                CodigoPostal4 = codigoPostal.Codigo,
                CodigoPostal3 = codigoPostal.CP3,
                ApenasDadosAlunoEE = false,
                Curso10Ano1 = curso10Ano,
                LinguaEstrangeira = lingua,
                Disciplina1 = dsc1,
                Disciplina2 = dsc2,
                Disciplina3 = dsc3,
                MostraConsentimentos = apiprefs.MostrarConsentimentos,
                MostraEnquadramento = apiprefs.MostrarEnquadramento
            };





            // Without a change request, the form shows only the stored data and the
            // exit-authorization section stays unset.
            if (act != null)
            {

                if (encEducacao.Tipo != act.DadosAluno.InfoEE.IDTipo)
                {

                    // The new relationship is looked up by the requested type id and is filled
                    // only when the type changed.
                    formula.ParentescoEncNovo = parentescos[act.DadosAluno.InfoEE.IDTipo];
                }
                if (encEducacao.Nome != act.DadosAluno.InfoEE.Nome)
                {
                    formula.NomeEncNovo = act.DadosAluno.InfoEE.Nome;
                }
                if (encEducacao.Telefone != act.DadosAluno.InfoEE.Telefone)
                {
                    formula.TelefoneEncNovo = act.DadosAluno.InfoEE.Telefone;
                }
                if (encEducacao.Telemovel != act.DadosAluno.InfoEE.Telemovel)
                {
                    formula.TelemovelEncNovo = act.DadosAluno.InfoEE.Telemovel;
                }
                if (encEducacao.DataNascimento != act.DadosAluno.InfoEE.DataNasc)
                {
                    formula.DataNascimentoEENovo = act.DadosAluno.InfoEE.DataNasc.To_ddmmyyyy_ZeroPadded();
                }
                if (encEducacao.IdTipoDoc != act.DadosAluno.InfoEE.IdTipoDocIdent)
                {
                    // The indexer throws KeyNotFoundException if the requested document type id is
                    // not a member of the enum.
                    formula.TipoDocumentoIdentificacaoEENovo = tipoDocumentoIdentificacao[act.DadosAluno.InfoEE.IdTipoDocIdent];
                }
                if (encEducacao.DocIdent != act.DadosAluno.InfoEE.NumDocIdent)
                {
                    formula.NumeroDocumentoIdentificacaoEENovo = act.DadosAluno.InfoEE.NumDocIdent;
                }
                if (encEducacao.Niss != act.DadosAluno.InfoEE.Niss)
                {
                    formula.NISSEENovo = act.DadosAluno.InfoEE.Niss;
                }


                if (encEducacao.Sns != act.DadosAluno.InfoEE.Sns)
                {
                    formula.SNSEENovo = act.DadosAluno.InfoEE.Sns;
                }

                if (apiprefs.MostrarEnquadramento)
                {
                    if (encEducacao.CodigoEnquadramento != act.DadosAluno.InfoEE.Enquadramento)
                    {
                        formula.EnquadramentoEENovo = act.DadosAluno.InfoEE.Enquadramento;
                    }
                    // The framing legend is always attached when framing is enabled, even if the
                    // framing itself did not change.
                    formula.LegendaEnquadramento = InovarServices.EnumsIgefe.Enquadramento.Lista().Select(x => new Relatorios.Profissional.SubLegenda.Legenda(x.Id, x.Descricao)).ToList();
                }

                if (apiprefs.MostrarConsentimentos)
                {
                    // Only ticked consents are listed, each labelled as "id - description".
                    // Unticked ones are left out instead of being printed as unchecked.
                    formula.ConsentimentosEENovo = act.DadosAluno.InfoEE.Consentimentos.Where(x => x.Checked).Select(x => new Relatorios.Profissional.SubConsentimentos.Consentimento($"{x.Id} - {x.Descricao}", x.Checked)).ToList();
                }

                if (aluno.TELEFONE1 != act.DadosAluno.InfoOutros.Telefone)
                {


                    formula.TelefoneAlunoNovoAtualizacaoDados = act.DadosAluno.InfoOutros.Telefone;
                }
                if (aluno.Telemovel != act.DadosAluno.InfoOutros.Telemovel)
                {

                    formula.TelemovelAlunoNovoAtualizacaoDados = act.DadosAluno.InfoOutros.Telemovel;
                }

                var codigoPostalEE = new InovarDal.DALMISI.T_Codigos_Postai(encEducacao.Fk_CodigoPostal);
                // The stored postal code is rebuilt as "four digits-three digits", for example
                // 4000 and 123 become "4000-123", so that it compares with the request's single
                // postal-code string.
                var codigoPostalTempEE = codigoPostalEE.Codigo + "-" + codigoPostalEE.CP3;

                // A change in any one of street, postal code or locality reprints the whole new
                // address as one space-separated line.
                if (
                    encEducacao.Residencia != act.DadosAluno.InfoEE.Morada ||
                    codigoPostalTempEE != act.DadosAluno.InfoEE.CP ||
                    codigoPostalEE.Localidade != act.DadosAluno.InfoEE.Localidade
                    )
                {

                    formula.MoradaNovaEncNovo = act.DadosAluno.InfoEE.Morada + " " + act.DadosAluno.InfoEE.CP + " " + act.DadosAluno.InfoEE.Localidade;
                }
                var codigoPostalTemp = codigoPostal.Codigo + "-" + codigoPostal.CP3;

                // The student's address uses the same rule as the guardian's, comparing against
                // the student's own postal code loaded earlier.
                if (
                    aluno.Residencia != act.DadosAluno.InfoMorada.Residencia ||
                    codigoPostalTemp != act.DadosAluno.InfoMorada.CodigoPostal ||
                    codigoPostal.Localidade != act.DadosAluno.InfoMorada.Localidade
                    )
                {
                    formula.MoradaAlunoNovo = act.DadosAluno.InfoMorada.Residencia + " " + act.DadosAluno.InfoMorada.CodigoPostal + " " + act.DadosAluno.InfoMorada.Localidade;
                }
                var epocas = new ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.EpocasController().GetEpocas();
                // An empty section with an empty day list is set first, so the report receives a
                // non-null exit-authorization object even when the setting is off.
                formula.AutorizacaoSaida = new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula();
                formula.AutorizacaoSaida.lDias = new List<Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias>();
                if (epocas.MostraAutorizacaoSaidaRenovacao)
                {
                    // When exit authorization is enabled for renewals, the placeholder is
                    // replaced, no option is suppressed, and each option takes the requested
                    // value.
                    formula.AutorizacaoSaida = new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula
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
                    // A single row carries the lunch-exit choice for Monday to Saturday, read from
                    // a map keyed by weekday. Sunday is not included, and the indexer throws if
                    // one of the six days is missing.
                    formula.AutorizacaoSaida.lDias.Add(new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias
                    {
                        Segunda = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Monday],
                        Terca = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Tuesday],
                        Quarta = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Wednesday],
                        Quinta = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Thursday],
                        Sexta = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Friday],
                        Sabado = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Saturday]
                    });
                }


            }

            report.SetFormula(formula, false);



            // The filled report is rendered and returned as PDF bytes to the caller.
            return report.ToPDF();
        }
    }
}
