/*
 * Builds the renewal-of-enrollment form for one student as PDF bytes from the renewal record, the
 * student's identification, the current enrollment, its class and the guardian's data. When extra
 * questionnaire data is enabled and an active questionnaire with questions exists for the
 * student's level and year, and the student has a pre-enrollment, it hands off to
 * BuildFormWithQuestionnaire and returns that result. Otherwise it shrinks the photo, fills an
 * EB007 Formula with student, guardian, religious education and configuration fields, and then, if
 * a change request is given, fills the "Novo" fields only where the requested value differs from
 * the stored one. The Formula must be set on the report before ToPDF renders it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.DALMISI;
using InovarMais.Core.Extensions;
using InovarMais.Reporting;
using InovarServices.EnsinoBasico;
using InovarServices.EnumsIgefe;
using InovarServices.GLOBAL_;
using InovarServices.MatriculaQuestionarios;
using AlunoService = InovarServices.EnsinoBasico.AlunoService;

namespace ConsultaAlunos.Models.Reports
{
    partial class EnrollmentRenewalReport
    {
        /// <summary>
        /// The codigo argument is printed as the extra title. A null act leaves every "Novo" field
        /// and the exit authorization block unset, so the form shows only stored data.
        /// </summary>
        public byte[] BuildFormB(RenovacaoMatricula r, int idAluno, string codigo, InovarServices.DALDTOs.PedidoAlteracaoIdentificacaoRenovacao act)
        {
            // The display names fill the birthplace fields, and the district, municipality and
            // parish codes are compared with the change request further down.
            InovarServices.DALDTOs.DTOMoradaNaturalidadeAluno_Naturalidade Naturalidade = new AlunoService().Get_DadosMoradaNaturalidade(idAluno).Naturalidade;

            // Raw stored photo bytes; they are shrunk or discarded in the try block below.
            var resizedFotoBD = new AlunoService().DaFoto(idAluno);

            IdentAluno Ident = new IdentAluno(idAluno);

            T_Codigos_Postai CodigoPostalAluno = new T_Codigos_Postai(Ident.Id_Codigo_Postal);

            T_Codigos_Postai CodigoPostalEE = new T_Codigos_Postai(r.IDCodigoPostal);

            // Turma.AnoLectivo drives the questionnaire lookup, the age reference date and both
            // school-year labels.
            var matricula = new Matricula(r.Fk_Matricula);
            Turma Turma = new Turma(matricula.Fk_Turma);

            // Name of the level the student is in now, printed as the previous year on the form.
            NomeAnoEscolar AnoAnterior = new NomeAnoEscolar(matricula.Fk_Nivel);

            // Stored guardian data for this enrollment; it is both printed and used as the
            // baseline that the change request is compared against.
            var EE = new MatriculaService().DaDadosEncarregadoEducacaoPelaMatricula(matricula.Pk_Matricula);

            // The guardian locality printed on the form comes from this postal code record, not
            // from the renewal record's own postal code.
            T_Codigos_Postai CodigoPostalEEEnquadramento = new T_Codigos_Postai(EE.Fk_CodigoPostal);

            #region QUESTIONARIO
            var OQuestionarioTemDadosExtra = InovarServices.MatriculaQuestionarios.MatriculasDadosExtra_Service.UsaDadosExtra();

            var nivelEnsino = new NomeAnoEscolar(matricula.Fk_Nivel).Fk_NivelEnsino;

            // Each check that fails falls through to the standard form: no active questionnaire,
            // one with no questions, or no pre-enrollment for the student in this year.
            if (OQuestionarioTemDadosExtra)
            {
                var idq = Matricula_QuestionarioService.LoadAtivo((NivelEnsino)nivelEnsino, Turma.AnoLectivo);

                if (idq != null)
                    if (idq.GetPerguntas().Count() > 0)
                    {
                        var idPreMatricula = InovarServices.PreMatriculaService.GetPreMatriculaByIdAluno(matricula.Fk_Aluno, Turma.AnoLectivo);
                        if (idPreMatricula != null)
                        {
                            // This return happens before the photo resize and before any Formula
                            // field is set, so none of the work below applies to the questionnaire
                            // form.
                            return BuildFormWithQuestionnaire(r, idPreMatricula, matricula, Turma, idq, act);
                        }
                    }
            }
            #endregion
            try
            {
                // Photos wider than 200 px are re-encoded as JPEG through ResizeAs with 200. For
                // example, a 640 px wide photo is replaced, while a 180 px photo keeps its
                // original bytes. An empty array is turned into null.
                if (resizedFotoBD != null && resizedFotoBD.Length > 0)
                {

                    using (System.IO.MemoryStream _ms = new System.IO.MemoryStream(resizedFotoBD))
                    {
                        if (System.Drawing.Image.FromStream(_ms).Width > 200)
                        {
                            resizedFotoBD = _ms.ResizeAs(System.Drawing.Imaging.ImageFormat.Jpeg, 200);
                        }
                    }
                }
                else resizedFotoBD = null;
            }
            catch (Exception)
            {
                // A photo that cannot be decoded is dropped instead of stopping the form, so the
                // report simply prints without a photo.
                resizedFotoBD = null;
            }

            // The reference date is 15 September of the year after AnoLectivo. For example,
            // AnoLectivo 2023 gives 15/09/2024. The result is compared with 6 when SuprimeMoral is
            // set.
            Int32 UtilDadosAluno_EE_CalculaIdade = new InovarServices.GLOBAL_.UtilService().CalculaIdade(Ident.Nascimento, new DateTime(Turma.AnoLectivo + 1, 9, 15));

            // Configuration for school key 1 supplies the header comment and the footer title and
            // text.
            var cfg = new Configuracao(Configuracao.Columns.Fk_Escola, 1);

            var AUX = new InovarServices.Consulta.RenovaMatriculaService().GetValoresGeraisDTO(r.Fk_Matricula, 1, Turma.AnoLectivo);
            InovarServices.RenovacaoDeMatriculaAlunoLoger.GetModel(AUX);

            Relatorios.Alunos.EB007 report = new Relatorios.Alunos.EB007();

            // Levels below 5 count as pre-school and levels 5 and up as first cycle. For first
            // cycle, AnoFrequenta names the next level: Fk_Nivel 5 prints the name of level 6 with
            // "1º CICLO". Pre-school leaves AnoFrequenta empty.
            bool pre = matricula.Fk_Nivel < 5;
            bool pri = matricula.Fk_Nivel > 4;
            var pri_ = "";
            if (pri) pri_ = new NomeAnoEscolar(matricula.Fk_Nivel + 1).Designacao;

            var escolaridade_ = "";
            if (pre) escolaridade_ = "PRE";
            if (pri) escolaridade_ = "1º CICLO";

            // Accents are stripped and the text upper-cased before comparing, so "Católica"
            // becomes "CATOLICA" and matches. Status 200 with any other description is printed as
            // another confession instead.
            bool mostraEMRC = r.EMRDesc != null && ("CATOLICA" == r.EMRDesc.StripAccents().ToUpper())
                && r.EMRStatus == 200;

            // Status 300 marks that the student has no moral and religious education, but asking
            // to change school clears that mark.
            bool naoTemEduMoralRel = r.EMRStatus == 300;

            if (r.MudarEscola) naoTemEduMoralRel = false;


            // The epoch flags decide whether the moral section, the exit authorization and the
            // data-update section appear.
            var EpocasModel = new EpocasController().GetEpocas();

            // Maps each identification type's numeric value to its description. Lookups below go
            // through ContainsKey, so an unknown type id prints as empty.
            Dictionary<int, string> TiposDocIdent = new Dictionary<int, string>();
            foreach (InovarServices.TipoIdentificacaoEnum tdi in Enum.GetValues(typeof(InovarServices.TipoIdentificacaoEnum)))
            {
                TiposDocIdent.Add((int)tdi, (tdi).GetDescription());
            }

            // The consent and framework flags loaded here gate both the visibility of those
            // sections and whether their requested changes are filled.
            var api = new InovarServices.Consulta.Administracao.API();
            var mAPI = api.Load();
            
            Relatorios.Alunos.EB007.Formula formula = new Relatorios.Alunos.EB007.Formula();

            formula.NivelFrequenta = escolaridade_;
            formula.AnoFrequenta = pri_;
            formula.MudarEscola1 = r.MudarEscola1;
            formula.MudarEscola2 = r.MudarEscola2;
            formula.MudarEscola3 = r.MudarEscola3;
            formula.MudarEscola4 = r.MudarEscola4;
            formula.MudarEscola5 = r.MudarEscola5;

            formula.AnoEscolaridadeIrmao = r.AnoEscolaridadeIrmao;
            formula.EscolaIrmao = r.NomeEscolaIrmaoFrequenta;
            formula.IdadeIrmao = r.IdadeIrmao;
            formula.NomeIrmao = r.NomeIrmao;
            formula.TemIrmaoNasEscolas = r.TemIrmaosNasEscolasPretendidas;
            formula.TituloExtra = codigo;
            formula.Foto = resizedFotoBD;

            // When the configured header text is null or empty, the fixed default sentence is
            // printed instead.
            formula.Comentario = string.IsNullOrEmpty(cfg.TextoTopoBoletim) ? "O aluno será automaticamente inscrito no ano de escolaridade determinado pela avaliação final do 3º período" : cfg.TextoTopoBoletim;

            formula.NumProcesso = Ident.NumeroProcesso.ToString();
            formula.DistritoNaturalidade = Naturalidade.Distrito;
            formula.ConcelhoNaturalidade = Naturalidade.Concelho;
            formula.FreguesiaNaturalidade = Naturalidade.Freguesia;
            formula.ResidenciaAluno = Ident.Residencia;
            formula.LocalidadeAluno = CodigoPostalAluno.Localidade;
            formula.AlunoNEE = matricula.AlunoComNEE;
            formula.TelefoneAluno = Ident.TELEFONE1;
            formula.TelemovelAluno = Ident.Telemovel;
            formula.EmailAluno = Ident.Email;
            formula.NomeEE = EE.Nome;
            formula.DataNascimentoEE = EE.DataNascimento.To_ddmmyyyy_ZeroPadded();
            formula.TipoDocumentoEE = TiposDocIdent.ContainsKey(EE.IdTipoDoc) ? TiposDocIdent[EE.IdTipoDoc] : "";
            formula.NumeroDocumentoIdentificacaoEE = EE.DocIdent;
            formula.NISSEE = EE.Niss;
            formula.SNSEE = EE.Sns;
            formula.ResidenciaEE = EE.Residencia;

            formula.LocalidadeEE = CodigoPostalEEEnquadramento.Localidade;
            
            formula.TelefoneEE = EE.Telefone;
            formula.TelemovelEE = EE.Telemovel;
            formula.EmailEE = EE.Email;
            formula.NomeAluno = Ident.Nome;
            // The moral section is hidden for children under 6 at the reference date, and also
            // whenever the epoch does not offer it in renewals.
            formula.SuprimeMoral = UtilDadosAluno_EE_CalculaIdade < 6 || !EpocasModel.TemMoralNaRenovacao;
            formula.BoletimNoTitulo = false;
            // With AnoLectivo 2023, these two lines give "2023/2024" and "2024/2025".
            formula.AnoLectivoCorrente = string.Join("/", Turma.AnoLectivo, Turma.AnoLectivo + 1);
            formula.AnoLectivoSeguinte = string.Join("/", Turma.AnoLectivo + 1, Turma.AnoLectivo + 2);
            formula.TituloObservacoes = "Observações";
            formula.Observacoes = r.Observacoes;
            formula.TituloTextoRodape = cfg.TituloRodape;
            formula.TextoRodape = cfg.TextoRodapeBoletimMatriculas;
            formula.AnoAnterior = AnoAnterior.NomeAbreviadoParaTurma;
            formula.TurmaAnterior = Turma.Designacao;
            formula.Id = "EB007";
            // A NIF of 0 is treated as absent and prints blank.
            formula.NIFEE = EE.Nif == 0 ? "" : EE.Nif.ToString();
            // Levels 5, 6 and 7 tick the first, second and third year. Below 5 ticks pre-school,
            // and level 8 or higher ticks none of these.
            formula.PreEscolar = matricula.Fk_Nivel < 5;
            formula.PriAno = matricula.Fk_Nivel == 5;
            formula.SegAno = matricula.Fk_Nivel == 6;
            formula.TerAno = matricula.Fk_Nivel == 7;
            formula.MudarDeEscola = r.MudarEscola;

            formula.ApenasDadosAlunoEE = false;
            formula.SuprimeAutorizacaoSaidaEscola = !EpocasModel.MostraAutorizacaoSaidaRenovacao;
            formula.SuprimeAtualizacaoDados = !EpocasModel.MostraAtualizacaoDadosRenovacao;

            //moral e religiosa
            formula.moral = new Relatorios.Alunos.SubEducacaoMoralReligiosa.Formula()
            {
                EMRC = mostraEMRC,
                NomeOutraConfissao = !mostraEMRC && r.EMRStatus == 200 ? r.EMRDesc : "",
                OutraConfissao = !mostraEMRC && r.EMRStatus == 200,
                NaoTemEduMoralERelegiosa = naoTemEduMoralRel
            };

            formula.MostraConsentimentos = mAPI.MostrarConsentimentos;
            formula.MostraEnquadramento = mAPI.MostrarEnquadramento;


            if (act != null) //se nao for diferente de null altera os campos
            {

                // An empty exit authorization with an empty day list is the default. It is
                // replaced below only when the epoch shows exit authorization in renewals.
                formula.AutorizacaoSaida = new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula();
                formula.AutorizacaoSaida.lDias = new List<Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias>();


                if (EpocasModel.MostraAutorizacaoSaidaRenovacao)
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

                    // A single row carries the lunch-time exit choice for each weekday from Monday
                    // to Saturday, read from the requested data.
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

                // From here on, each requested value is written to its "Novo" field only when it
                // differs from the stored one, so unchanged data leaves that field unset.
                if (EE.Nome != act.DadosAluno.InfoEE.Nome)
                {
                    formula.NomeEENovo = act.DadosAluno.InfoEE.Nome;
                }

                if (EE.Residencia != act.DadosAluno.InfoEE.Morada)
                {
                    formula.ResidenciaEENovo = act.DadosAluno.InfoEE.Morada;
                }

                // The comparison uses EE.Localidade, while the printed LocalidadeEE came from the
                // guardian's postal code record.
                if (EE.Localidade != act.DadosAluno.InfoEE.Localidade)
                {
                    formula.LocalidadeEENovo = act.DadosAluno.InfoEE.Localidade;
                }

                if (EE.DataNascimento != act.DadosAluno.InfoEE.DataNasc)
                {
                    formula.DataNascimentoEENovo = act.DadosAluno.InfoEE.DataNasc.To_ddmmyyyy_ZeroPadded();
                }

                if (EE.IdTipoDoc != act.DadosAluno.InfoEE.IdTipoDocIdent)
                {
                    // A changed document type whose id is not in the map leaves
                    // TipoDocumentoEENovo unset.
                    if (TiposDocIdent.ContainsKey(act.DadosAluno.InfoEE.IdTipoDocIdent))
                        formula.TipoDocumentoEENovo = TiposDocIdent[act.DadosAluno.InfoEE.IdTipoDocIdent];
                }

                if (EE.DocIdent != act.DadosAluno.InfoEE.NumDocIdent)
                {
                    formula.NumeroDocumentoIdentificacaoEENovo = act.DadosAluno.InfoEE.NumDocIdent;
                }

                if (EE.Niss != act.DadosAluno.InfoEE.Niss)
                {
                    formula.NISSEENovo = act.DadosAluno.InfoEE.Niss;
                }

                if (EE.Sns != act.DadosAluno.InfoEE.Sns)
                {
                    formula.SNSEENovo = act.DadosAluno.InfoEE.Sns;
                }

                if (EE.Telefone != act.DadosAluno.InfoEE.Telefone)
                {
                    formula.TelefoneEENovo = act.DadosAluno.InfoEE.Telefone;
                }

                if (EE.Telemovel != act.DadosAluno.InfoEE.Telemovel)
                {
                    formula.TelemovelEENovo = act.DadosAluno.InfoEE.Telemovel;
                }

                // When framework data is enabled, the legend lists every framework entry, whether
                // or not the value changed.
                if (mAPI.MostrarEnquadramento)
                {
                    if (EE.CodigoEnquadramento != act.DadosAluno.InfoEE.Enquadramento)
                    {
                        formula.EnquadramentoEENovo = act.DadosAluno.InfoEE.Enquadramento;
                    }

                    //Enquadramento legenda
                    formula.LegendaEnquadramento = Enquadramento.Lista()
                    .Select(x => new Relatorios.Profissional.SubLegenda.Legenda(x.Id, x.Descricao)).ToList();
                }

                if (mAPI.MostrarConsentimentos)
                {
                    // Only ticked consents are listed, each labelled "Id - Descricao". For
                    // example, Id 3 with "Fotografias" becomes "3 - Fotografias".
                    formula.ConsentimentosEENovo = act.DadosAluno.InfoEE.Consentimentos
                        .Where(x => x.Checked)
                        .Select(x => new Relatorios.Profissional.SubConsentimentos.Consentimento(x.Id + " - " + x.Descricao, x.Checked)).ToList();
                }


                if (Ident.Residencia != act.DadosAluno.InfoMorada.Residencia)
                {
                    formula.ResidenciaAlunoNovo = act.DadosAluno.InfoMorada.Residencia;
                }

                if (Ident.TELEFONE1 != act.DadosAluno.InfoOutros.Telefone)
                {
                    formula.TelefoneAlunoNovo = act.DadosAluno.InfoOutros.Telefone;
                }

                if (Ident.Telemovel != act.DadosAluno.InfoOutros.Telemovel)
                {
                    formula.TelemovelAlunoNovo = act.DadosAluno.InfoOutros.Telemovel;
                }

                if (Ident.Email != act.DadosAluno.InfoOutros.EMail)
                {
                    formula.EmailAlunoNovo = act.DadosAluno.InfoOutros.EMail;
                }

                // The student's stored locality is taken from the postal code record, so that
                // value is what the requested locality is compared with.
                if (CodigoPostalAluno.Localidade != act.DadosAluno.InfoMorada.Localidade)
                {
                    formula.LocalidadeAlunoNovo = act.DadosAluno.InfoMorada.Localidade;
                }

                // Birthplace changes are detected by comparing codes. The new names are then
                // looked up from the district, municipality and parish tables by the requested
                // ids.
                if (Naturalidade.Cod_Distrito != act.DadosAluno.InfoNaturalidade.IDDistrito)
                {
                    formula.DistritoNaturalidadeNovo = new Distritos_Misi(act.DadosAluno.InfoNaturalidade.IDDistrito).Distrito;
                }

                if (Naturalidade.Cod_Concelho != act.DadosAluno.InfoNaturalidade.IDConcelho)
                {
                    formula.ConcelhoNaturalidadeNovo = new Concelhos_Misi(act.DadosAluno.InfoNaturalidade.IDConcelho).Concelho;
                }

                if (Naturalidade.Cod_Freguesia != act.DadosAluno.InfoNaturalidade.IDFregesia)
                {
                    formula.FreguesiaNaturalidadeNovo = new Freguesias_Misi(act.DadosAluno.InfoNaturalidade.IDFregesia).Freguesia;
                }
            }

            // All fields, including the optional "Novo" ones, must be set before rendering,
            // because ToPDF uses the Formula as set here.
            report.SetFormula(formula);

            return report.ToPDF();
        }
    }
}
