/*
 * Builds the PDF bytes of the EB017 enrolment renewal form for one student's renewal record. It
 * first loads the student, their postal code, the enrolment, the class and the guardian data
 * stored for that enrolment. When extra data is in use and both an active questionnaire with
 * questions and a pre-enrolment record exist, it hands off to BuildFormWithQuestionnaire instead.
 * Otherwise it scales the photo, derives the religion, language, year and optional-course flags,
 * and fills one Formula object. If a change request is given, it overlays only the guardian and
 * student fields whose requested values differ from the stored ones. It then chooses the next
 * school year to print from the electronic enrolment dates and the year's result, and renders the
 * report.
 */
using InovarMais.Core.Extensions;
using InovarMais.Reporting;
using Relatorios.Alunos;
using SubAutorizacaoSaidaDaEscola = Relatorios.Alunos.SubAutorizacaoSaidaDaEscola;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ConsultaAlunos.Models.Reports
{
    partial class EnrollmentRenewalReport
    {
        /// <summary>
        /// r is the renewal record and codigo becomes the report's extra title. When act is null,
        /// no change-request values are printed. reprovado is only read together with Fk_Nivel 8 to
        /// decide whether the AEC section is suppressed. The result is either the questionnaire
        /// form's bytes or this report's PDF.
        /// </summary>
        public byte[] BuildFormA(InovarDal.DALENSINOBASICO.RenovacaoMatricula r, int idAluno, string codigo, InovarServices.DALDTOs.PedidoAlteracaoIdentificacaoRenovacao act, bool reprovado)
        {
            // Only used to fetch the dictionary that supplies the LEI and LEII texts printed on
            // the form.
            var eb017DAL = new InovarServices.EnsinoBasico.ImpressoesServiceNovoLayout();

            var aluno = new InovarDal.DALIDENT.IdentAluno(idAluno);
            // Despite its name, this holds the student's postal code record. Its Localidade,
            // Codigo and CP3 are printed and later compared with the change request's address.
            var context = new InovarDal.DALMISI.T_Codigos_Postai(aluno.Id_Codigo_Postal);
            var matric = new InovarDal.DALENSINOBASICO.Matricula(r.Fk_Matricula);
            var turma = new InovarDal.DALENSINOBASICO.Turma(matric.Fk_Turma);

            // The guardian data currently stored for this enrolment. It is the baseline each
            // change-request field is compared against, so that only altered guardian values reach
            // the report.
            var infoEEAtualizada = new InovarServices.EnsinoBasico.MatriculaService().DaDadosEncarregadoEducacaoPelaMatricula(matric.Pk_Matricula);

            // The education level comes from the year-name record of the enrolment's level. It is
            // cast to NivelEnsino for the questionnaire lookup below.
            int nivelEnsino = new InovarDal.DALIDENT.NomeAnoEscolar(matric.Fk_Nivel).Fk_NivelEnsino;

            // Caso se a renovação venha de uma configuração do MF então temos que verificar se a estrutura dos Dados Extra existe.
            if (InovarServices.MatriculaQuestionarios.MatriculasDadosExtra_Service.UsaDadosExtra())
            {
                // The active questionnaire is chosen by education level and by the school year of
                // the student's current class.
                var quests = InovarServices.MatriculaQuestionarios.Matricula_QuestionarioService.LoadAtivo((InovarServices.EnsinoBasico.NivelEnsino)nivelEnsino, turma.AnoLectivo);

                // A null questionnaire, or one with no questions, falls through to the standard
                // form below.
                if (quests != null && quests.GetPerguntas().Count() > 0)
                {
                    var prematriculaReport = InovarServices.PreMatriculaService.GetPreMatriculaByIdAluno(matric.Fk_Aluno, turma.AnoLectivo);
                    // Without a pre-enrolment record for this student and year, the standard form
                    // is built even though a questionnaire exists.
                    if (prematriculaReport != null)
                    {
                        return BuildFormWithQuestionnaire(r, prematriculaReport, matric, turma, quests, act);
                    }
                }
            }

            //Fim da verificação
            InovarServices.DALDTOs.DTOMoradaNaturalidadeAluno resi = new InovarServices.EnsinoBasico.AlunoService().Get_DadosMoradaNaturalidade(idAluno);
            // Raw photo bytes. The block below turns them into a width-limited JPEG, the original
            // bytes, or null.
            var foto = new InovarServices.EnsinoBasico.AlunoService().DaFoto(idAluno);


            // Any failure while decoding or resizing leaves foto null, so the form prints without
            // a photo instead of failing.
            try
            {
                if (foto != null && foto.Length > 0)
                {
                    using (var ms = new MemoryStream(foto))
                    {
                        // The image is decoded here only to read its width.
                        var img = System.Drawing.Image.FromStream(ms);

                        // Only photos wider than 200 pixels are resized, to JPEG with width 200.
                        // For example, a 640-pixel-wide photo is re-encoded, while a 180-pixel one
                        // keeps its original bytes.
                        if (img.Width > 200)
                        {
                            foto = InovarMais.Core.Extensions.Images.ResizeAs(ms, System.Drawing.Imaging.ImageFormat.Jpeg, 200, 0);
                        }
                    }
                }
                else
                {
                    // An empty array is normalised to null, so the report gets null for both a
                    // missing and an empty photo.
                    foto = null;
                }
            }
            catch (Exception)
            {
                foto = null;
            }

            // Configuration row looked up by Fk_Escola 1. It supplies the header comment and the
            // footer title and text.
            var confAnexos = new InovarDal.DALENSINOBASICO.Configuracao(InovarDal.DALENSINOBASICO.Configuracao.Columns.Fk_Escola, 1);

            // Abbreviated name of the year the student attended, printed as AnoAnterior.
            String anoFrequentado = InovarServices.NomeAnoEscolarService.GetNomeAnoAbreviadoTurma(matric.Fk_Nivel);

            // Only levels below 9 get "º Ano" appended. Levels 9 and above print the abbreviated
            // name unchanged.
            if( matric.Fk_Nivel < 9 )
            {
                anoFrequentado += "º Ano";
            }

            // Read below with ContainsKey checks, so a missing "LEI" or "LEII" key prints as an
            // empty string.
            var dados = eb017DAL.DaDadosParaEB017eEB100(matric.Pk_Matricula);

            // Map from NivelEnsino to a flag for the student's class. A key counts only if it is
            // present and true.
            var anos = new InovarServices.EnsinoBasico.TurmaServiceNovoLayout().VerificaAnoTurmaPelaTurma(matric.Fk_Turma);

            // Relation-type descriptions by id. They are read only when the change request alters
            // the guardian's relation type.
            var parentescos = GetParentescos();

            var api = new InovarServices.Consulta.Administracao.API();
            // These settings control whether the year, consents and enquadramento appear, both in
            // the Formula and in the change-request overlay.
            var settings = api.Load();

            // rpt is filled from the Formula built below. There AnoLectivo 2023 prints "2023/2024"
            // with the following year "2024/2025", an NIF of 0 prints blank, and the header falls
            // back to a fixed sentence when the configured text is empty.
            Relatorios.Alunos.EB017 rpt = new Relatorios.Alunos.EB017();

            // emrc is true only when EMRStatus is 200 and the description, with accents stripped
            // and upper-cased, equals "CATOLICA". For example, "Católica" matches. Any other
            // description with status 200 is printed as another confession with its name.
            bool emrc = r.EMRDesc != null && "CATOLICA" == r.EMRDesc.StripAccents().ToUpper() && r.EMRStatus == 200;

            var lei = new InovarDal.DALENSINOBASICO.Disciplina(r.Leii);
            var ofertaEscola = new InovarDal.DALENSINOBASICO.Disciplina(r.IDAreaCurricular);

            // The language flags come from the discipline key loaded from r.Leii: 13 sets Ingles,
            // 14 Frances, 16 Espanhol and 15 Alemao. Any other key leaves all four false.
            bool ingles = lei.Pk_Disciplina == 13;
            bool frances = lei.Pk_Disciplina == 14;
            bool espanhol = lei.Pk_Disciplina == 16;
            bool alemao = lei.Pk_Disciplina == 15;

            // EMRStatus 300 sets the "no moral and religious education" flag, but a request to
            // change school clears it.
            var semEMRC = r.EMRStatus == 300;

            if (r.MudarEscola)
                semEMRC = false;

            //ini - Atualização do relatorio de renovação de matricula
            var dtoTipoIdentificacao = new Dictionary<int, string>();

            // Maps each identification type's integer value to its description. It is used only to
            // print the guardian's document type when the change request alters it.
            foreach (InovarServices.TipoIdentificacaoEnum tipoIde in Enum.GetValues(typeof(InovarServices.TipoIdentificacaoEnum)))
            {
                dtoTipoIdentificacao.Add((int)tipoIde, tipoIde.GetDescription());
            }

            // Set when either O_1_FLUENCIA or O_2_QUALQUER_TIPO is flagged true for the class. It
            // feeds OpoCidAno on the form.
            bool qualqueroutroOpcionalCID = false;
            if (anos.ContainsKey(InovarServices.EnsinoBasico.NivelEnsino.O_1_FLUENCIA) && anos[InovarServices.EnsinoBasico.NivelEnsino.O_1_FLUENCIA])
            {
                qualqueroutroOpcionalCID = true;
            }

            if (anos.ContainsKey(InovarServices.EnsinoBasico.NivelEnsino.O_2_QUALQUER_TIPO) && anos[InovarServices.EnsinoBasico.NivelEnsino.O_2_QUALQUER_TIPO])
            {
                qualqueroutroOpcionalCID = true;
            }

            // Feeds the form's Vocacional flag. A missing C_VOCACIONAL key counts as false.
            bool vocacionaloquetiver = false;
            if (anos.ContainsKey(InovarServices.EnsinoBasico.NivelEnsino.C_VOCACIONAL) && anos[InovarServices.EnsinoBasico.NivelEnsino.C_VOCACIONAL])
            {
                vocacionaloquetiver = true;
            }

            // Formula de Relatorio
            Relatorios.Alunos.EB017.Formula form = new Relatorios.Alunos.EB017.Formula()
            {
                EducacaoMoralReligiosa = new Relatorios.Alunos.SubEducacaoMoralReligiosa.Formula()
                {
                    EMRC = emrc,
                    NomeOutraConfissao = (!emrc && r.EMRStatus == 200) ? r.EMRDesc : "",
                    OutraConfissao = !emrc && r.EMRStatus == 200,
                    NaoTemEduMoralERelegiosa = semEMRC
                },
                Ingles = ingles,
                Frances = frances,
                Espanhol = espanhol,
                Alemao = alemao,
                TituloExtra = codigo,
                OfertaEscola = ofertaEscola.NomeExtenso,
                Foto = foto,
                Comentario = string.IsNullOrEmpty(confAnexos.TextoTopoBoletim) ? "O aluno será automaticamente inscrito no ano de escolaridade determinado pela avaliação final do 3º período" : confAnexos.TextoTopoBoletim,
                NumProcesso = aluno.NumeroProcesso.ToString(),
                Naturalidade = resi.Naturalidade.Freguesia,
                ResidenciaAluno = aluno.Residencia,
                LocalidadeAluno = context.Localidade,
                TelefoneAluno = aluno.TELEFONE1,
                TelemovelAluno = aluno.Telemovel,
                Email = aluno.Email,
                NomeAluno = aluno.Nome,
                BoletimNoTitulo = false,
                AnoLectivo = turma.AnoLectivo + "/" + (turma.AnoLectivo + 1),
                AnoLectivoSeguinte = (turma.AnoLectivo + 1) + "/" + (turma.AnoLectivo + 2),
                TituloObservacoes = "Observações",
                Observacoes = r.Observacoes,
                TituloTextoRodape = confAnexos.TituloRodape,
                TextoRodape = confAnexos.TextoRodapeBoletimMatriculas,
                TurmaAnterior = turma.Designacao,
                Id = "EB017",
                SuprimeAutorizacaoSaidaEscola = false,
                SuprimeAEC = !((matric.Fk_Nivel == 8) && reprovado),
                NumBI = aluno.OutroDocIdent,
                DataNascimento = aluno.Nascimento.To_ddmmyyyy_ZeroPadded(),
                NomePai = aluno.Pai,
                NomeMae = aluno.Mae,
                NEE = matric.AlunoComNEE,
                DataValidade = aluno.ValidadeDocIdentHasValue ? aluno.ValidadeDocIdent.To_ddmmyyyy_ZeroPadded() : "",
                NIF = aluno.NFiscal.ToString() == "0" ? "" : aluno.NFiscal.ToString(),
                NISS = aluno.SubsidioNumero,
                AnoAnterior = anoFrequentado,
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
                LEI = dados.ContainsKey("LEI") ? dados["LEI"] : "",
                LEII = dados.ContainsKey("LEII") ? dados["LEII"] : "",
                OitavoAno = matric.Fk_Nivel == 12,
                OpoCidAno = qualqueroutroOpcionalCID,
                QuartoAno = matric.Fk_Nivel == 8,
                SextoAno = matric.Fk_Nivel == 10,
                CodigoPostal4 = context.Codigo,
                CodigoPostal3 = context.CP3,
                Vocacional = vocacionaloquetiver,
                ApenasDadosAlunoEE = false,
                MostraAnoTurma = settings.MostraAnoBoletimMatricula,
                AutorizacaoSaida = new SubAutorizacaoSaidaDaEscola.Formula()
                {
                    Suprime_Acompanhado = false,
                    Suprime_Furos = false,
                    Suprime_HoraAlmoco = false,
                    Suprime_Intervalos = false,
                    Suprime_Livre = false,
                    Suprime_UltimoTempo = false
                },
                MostraConsentimentos = settings.MostrarConsentimentos,
                MostraEnquadramento = settings.MostrarEnquadramento
            };

            // Change-request overlay. Each block sets a form field only when the requested value
            // differs from the stored one, so unchanged fields stay blank on the printed form.
            if (act != null)
            {
                // The season configuration decides whether the exit authorisation section carries
                // the requested values.
                var epochConfig = new ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.EpocasController().GetEpocas();
                // The authorisation is first reset to an empty Formula with no days. It stays that
                // way when MostraAutorizacaoSaidaRenovacao is false.
                form.AutorizacaoSaida = new SubAutorizacaoSaidaDaEscola.Formula();
                form.AutorizacaoSaida.lDias = new List<SubAutorizacaoSaidaDaEscola.Formula.Dias>();

                if (epochConfig.MostraAutorizacaoSaidaRenovacao)
                {
                    form.AutorizacaoSaida = new SubAutorizacaoSaidaDaEscola.Formula()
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
                        lDias = new List<SubAutorizacaoSaidaDaEscola.Formula.Dias>() {
                        new SubAutorizacaoSaidaDaEscola.Formula.Dias(){
                            // One Dias row holds the lunch exits per weekday, read by DayOfWeek
                            // from Monday to Saturday. Sunday is never read.
                            Segunda=act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Monday],
                            Terca=act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Tuesday],
                            Quarta=act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Wednesday],
                            Quinta=act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Thursday],
                            Sexta=act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Friday],
                            Sabado=act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Saturday]
                            }
                    }
                    };
                }

                // The relation is printed only when the requested type differs from the stored one
                // and its id has a known description.
                if (infoEEAtualizada.Tipo != act.DadosAluno.InfoEE.IDTipo && parentescos.ContainsKey(act.DadosAluno.InfoEE.IDTipo))
                {
                    form.Parentesco = parentescos[act.DadosAluno.InfoEE.IDTipo];
                }

                // The stored guardian postal code is formatted as "Codigo-CP3", for example
                // "4700-123", so it can be compared with the request's CP string.
                var codPostal = new InovarDal.DALMISI.T_Codigos_Postai(infoEEAtualizada.Fk_CodigoPostal);
                var cp = $"{codPostal.Codigo}-{codPostal.CP3}";

                // If any of address, postal code or locality differs, the whole requested address
                // is printed as one space-separated line.
                if (
                    infoEEAtualizada.Residencia != act.DadosAluno.InfoEE.Morada
                    || cp != act.DadosAluno.InfoEE.CP
                    || codPostal.Localidade != act.DadosAluno.InfoEE.Localidade
                )
                {
                    form.MoradaEE = $"{act.DadosAluno.InfoEE.Morada} {act.DadosAluno.InfoEE.CP} {act.DadosAluno.InfoEE.Localidade}";
                }

                // The same compare-then-set rule applies to name, phones, birth date, document
                // number, NISS and SNS. Equal values leave the field unset.
                if (infoEEAtualizada.Nome != act.DadosAluno.InfoEE.Nome)
                {
                    form.NomeEE = act.DadosAluno.InfoEE.Nome;
                }

                if (infoEEAtualizada.Telefone != act.DadosAluno.InfoEE.Telefone)
                {
                    form.TelefoneEE = act.DadosAluno.InfoEE.Telefone;
                }

                if (infoEEAtualizada.Telemovel != act.DadosAluno.InfoEE.Telemovel)
                {
                    form.TelemovelEE = act.DadosAluno.InfoEE.Telemovel;
                }

                if (infoEEAtualizada.DataNascimento != act.DadosAluno.InfoEE.DataNasc)
                {
                    // Only the requested birth date is formatted, using the overload that is
                    // passed an empty string.
                    form.DataNascimentoEE = act.DadosAluno.InfoEE.DataNasc.To_ddmmyyyy_ZeroPadded("");
                }

                // The document type is printed only if it changed and its id exists in the
                // identification-type dictionary.
                if (infoEEAtualizada.IdTipoDoc != act.DadosAluno.InfoEE.IdTipoDocIdent && dtoTipoIdentificacao.ContainsKey(act.DadosAluno.InfoEE.IdTipoDocIdent))
                {
                    form.TipoDocumentoIdentificacaoEE = dtoTipoIdentificacao[act.DadosAluno.InfoEE.IdTipoDocIdent];
                }

                if (infoEEAtualizada.DocIdent != act.DadosAluno.InfoEE.NumDocIdent)
                {
                    form.NumeroDocumentoIdentificacaoEE = act.DadosAluno.InfoEE.NumDocIdent;
                }

                if (infoEEAtualizada.Niss != act.DadosAluno.InfoEE.Niss)
                {
                    form.NISSEE = act.DadosAluno.InfoEE.Niss;
                }

                if (infoEEAtualizada.Sns != act.DadosAluno.InfoEE.Sns)
                {
                    form.SNSEE = act.DadosAluno.InfoEE.Sns;
                }

                // Enquadramento appears only when enabled. The value is printed if changed, while
                // the legend of all enquadramento options is always attached.
                if (settings.MostrarEnquadramento)
                {
                    if (infoEEAtualizada.CodigoEnquadramento != act.DadosAluno.InfoEE.Enquadramento)
                    {
                        form.EnquadramentoEE = act.DadosAluno.InfoEE.Enquadramento;
                    }
                    form.LegendaEnquadramento =
                        InovarServices.EnumsIgefe.Enquadramento.Lista().Select(x => new Relatorios.Profissional.SubLegenda.Legenda(x.Id, x.Descricao)).ToList();
                }

                if (settings.MostrarConsentimentos)
                {
                    // Only checked consents are listed, each labelled "Id - Descricao".
                    form.ConsentimentosEE = act.DadosAluno.InfoEE.Consentimentos.Where(x => x.Checked).Select(x => new Relatorios.Profissional.SubConsentimentos.Consentimento(x.Id + " - " + x.Descricao, x.Checked)).ToList();
                }

                // The student's address uses the same "Codigo-CP3" comparison, built from the
                // student's postal code record.
                var newCod = $"{context.Codigo}-{context.CP3}";
                if (
                    aluno.Residencia != act.DadosAluno.InfoMorada.Residencia
                    || newCod != act.DadosAluno.InfoMorada.CodigoPostal
                    || context.Localidade != act.DadosAluno.InfoMorada.Localidade
                )
                {
                    form.MoradaAluno = $"{act.DadosAluno.InfoMorada.Residencia} {act.DadosAluno.InfoMorada.CodigoPostal} {act.DadosAluno.InfoMorada.Localidade}";
                }

                // Student phone and mobile are printed only when the request changes them.
                if (aluno.TELEFONE1 != act.DadosAluno.InfoOutros.Telefone)
                {
                    form.TelefoneAtualizacaoDadosAluno = act.DadosAluno.InfoOutros.Telefone;
                }

                if (aluno.Telemovel != act.DadosAluno.InfoOutros.Telemovel)
                {
                    form.TelemovelAtualizacaoDadosAluno = act.DadosAluno.InfoOutros.Telemovel;
                }
            }
            // Avaliar se aluno está a fazer o 4º ano repetido

            form.SuprimeAEC = !((matric.Fk_Nivel == 8) && reprovado);
            // Electronic enrolment dates for the active school year. They decide which next year
            // the form shows.
            var confMatElec = new InovarServices.Consulta.ConfMatriculasElectronicasService();
            var anoLectivoAtivo = confMatElec.GetAnoLectivoActivo();
            var dataMatriculas = confMatElec.GetDatasParaMatElec(anoLectivoAtivo);

            foreach (var item in dataMatriculas)
            {
                // Date strings containing "1900" are blanked. This makes an empty FimAvaliacoes
                // the marker for "no end of evaluations" in the checks below.
                if (item.Fim.Contains("1900")) item.Fim = "";
                if (item.FimAvaliacoes.Contains("1900")) item.FimAvaliacoes = "";
                if (item.Inicio.Contains("1900")) item.Inicio = "";
            }

            // Matched by curricular year text built from the level minus 4. For example, Fk_Nivel
            // 8 looks for "4º" and Fk_Nivel 12 looks for "8º".
            var anoCurricularDeste = dataMatriculas.Find(x=>x.AnoCurricular==(matric.Fk_Nivel-4)+ "º");
            // With no end-of-evaluation date, the next year is simply the name for level plus one,
            // whatever the result.
            if (settings.MostraAnoBoletimMatricula && anoCurricularDeste!=null && anoCurricularDeste.FimAvaliacoes =="")
            {
                string anoEscolar = InovarServices.NomeAnoEscolarService.GetNomeAnoAbreviadoTurma(matric.Fk_Nivel + 1);
                form.AnoSeguinte = anoEscolar;
            }
            if (settings.MostraAnoBoletimMatricula && anoCurricularDeste != null && anoCurricularDeste.FimAvaliacoes != "")
            {
                // Parsed with the current culture. Before that date passes, AnoSeguinte is left
                // unset.
                var fimAvaliacoes = DateTime.Parse(anoCurricularDeste.FimAvaliacoes);
                if (DateTime.Now > fimAvaliacoes)
                {
                    var transita = matric.TransitaExtenso;
                    var anoMatric = matric.Fk_Nivel;
                    // Only these exact result texts advance the level. Any other text keeps the
                    // same level, so the next year shown is the year being repeated.
                    var transitouOuAptoPrimario = (new string[] { "Aprovado", "Transita", "Apto", "Desenvolveu" }).Contains(transita);
                    if (transitouOuAptoPrimario)
                    {
                        anoMatric++;
                    }
                    string anoEscolar = InovarServices.NomeAnoEscolarService.GetNomeAnoAbreviadoTurma(anoMatric);
                    form.AnoSeguinte = anoEscolar;
                    // When the derived level is 9, for example level 8 with "Aprovado", the AEC
                    // section is suppressed whatever was set above.
                    if (anoMatric == 9)
                    {
                        form.SuprimeAEC = true;
                    }
                }
            }
            //fim atualizacao relatorio

            rpt.SetFormula(form, false);

            // The filled report is rendered and returned as PDF bytes.
            return rpt.ToPDF();
        }
    }
}
