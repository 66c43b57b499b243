/*
 * Builds the PDF bytes of the year-9 enrollment renewal form (report EB100) for one renewal
 * record. It loads the enrollment, the student's identity, postal code, class, guardian data and
 * photo, then works out whether next-year data may be shown from the configured evaluation end
 * date. Course and subject choices stored as '#'-separated codes are turned into readable names.
 * Everything is placed in one formula object. When a data-change request is passed in, its values
 * are compared with the stored ones and only the differing values are added as "new" fields,
 * before the report is rendered to PDF.
 */
using InovarServices.Consulta.Administracao;
using InovarServices.Consulta;
using System;
using Relatorios.Alunos.SubEducacaoMoralReligiosa;
using System.Linq;
using Relatorios.Profissional.SubLegenda;
using Relatorios.Profissional.SubConsentimentos;
using ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas;
using Relatorios.Alunos.SubAutorizacaoSaidaDaEscola;
using InovarMais.Core.Extensions;
using InovarMais.Reporting;
namespace ConsultaAlunos.Models.Reports
{
    partial class EnrollmentRenewalReport
    {
        /// <summary>
        /// r supplies the renewal choices, codigo is shown as the extra title, and act may be null,
        /// in which case the form carries only stored data and no change fields or
        /// exit-authorisation section.
        /// </summary>
        public byte[] BuildYear9Form(InovarDal.DALENSINOBASICO.RenovacaoMatricula9ano r, string codigo, InovarServices.DALDTOs.PedidoAlteracaoIdentificacaoRenovacao act)
        {
            // Every later lookup (student, class, guardian, photo, transition status) is keyed off
            // this enrollment, so r.Fk_Matricula must point to an existing record.
            InovarDal.DALENSINOBASICO.Matricula mat = new InovarDal.DALENSINOBASICO.Matricula(r.Fk_Matricula);
            InovarServices.EnsinoBasico.TurmaService tur = new InovarServices.EnsinoBasico.TurmaService();
            InovarServices.EnsinoBasico.MatriculaService matser = new InovarServices.EnsinoBasico.MatriculaService();
            InovarServices.GLOBAL_.UtilService ut = new InovarServices.GLOBAL_.UtilService();
            InovarServices.EnsinoBasico.ImpressoesServiceNovoLayout impNovo = new InovarServices.EnsinoBasico.ImpressoesServiceNovoLayout();
            InovarDal.DALIDENT.IdentAluno ia = new InovarDal.DALIDENT.IdentAluno(mat.Fk_Aluno);
            InovarDal.DALMISI.T_Codigos_Postai codPostalIdent = new InovarDal.DALMISI.T_Codigos_Postai(ia.Id_Codigo_Postal);
            InovarDal.DALENSINOBASICO.Turma t = new InovarDal.DALENSINOBASICO.Turma(mat.Fk_Turma);
            // These stored guardian values are the baseline that the act block compares against to
            // decide which guardian fields changed.
            InovarServices.DALDTOs.DTOEncEducacao ee = new InovarServices.EnsinoBasico.MatriculaService().DaDadosEncarregadoEducacaoPelaMatricula(mat.Pk_Matricula);
            InovarServices.DALDTOs.DTOMoradaNaturalidadeAluno aluno = new InovarServices.EnsinoBasico.AlunoService().Get_DadosMoradaNaturalidade(mat.Fk_Aluno);
            // The dictionary is keyed by guardian relationship type id; it is read only at the
            // ParentescoEncNovo assignment, where an id absent from it would throw
            // KeyNotFoundException.
            System.Collections.Generic.Dictionary<int, string> parentescos = GetParentescos();
            byte[] dbfoto = new InovarServices.EnsinoBasico.AlunoService().DaFoto(mat.Fk_Aluno);
            // Any exception while decoding or resizing the photo leaves dbfoto null, so a corrupt
            // image drops the picture instead of failing the whole form.
            try
            {
                if (dbfoto != null && dbfoto.Length != 0)
                {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(dbfoto))
                    {
                        // Only images wider than 200 pixels are re-encoded as JPEG through
                        // ResizeAs; narrower ones keep their stored bytes unchanged.
                        if (System.Drawing.Image.FromStream(ms).Width > 200)
                        {
                            dbfoto = InovarMais.Core.Extensions.Images.ResizeAs(ms, System.Drawing.Imaging.ImageFormat.Jpeg, 200, 0);
                        }
                    }
                }
                else
                {
                    // An empty byte array is turned into null, so the report gets the same "no
                    // photo" value whether the photo was missing or empty.
                    dbfoto = null;
                }
            }
            catch (Exception)
            {
                dbfoto = null;
            }
            // The returned dictionary must contain the keys "LEI" and "LEII", which are read
            // directly when the formula is filled.
            var leilei = impNovo.DaDadosParaEB017eEB100(mat.Pk_Matricula);
            // Header and footer texts for the form come from the configuration row with Fk_Escola
            // equal to 1.
            InovarDal.DALENSINOBASICO.Configuracao cc = new InovarDal.DALENSINOBASICO.Configuracao(InovarDal.DALENSINOBASICO.Configuracao.Columns.Fk_Escola, 1);
            ConfMatriculasElectronicasService cnv = new ConfMatriculasElectronicasService();
            int anoAtivo = cnv.GetAnoLectivoActivo();
            var confElec = cnv.GetDatasParaMatElec(anoAtivo);

            // Dates containing "1900" are treated as unset and blanked, so the FimAvaliacoes != ""
            // check below skips them; for example "01/01/1900" becomes "".
            foreach (var c in confElec)
            {
                if (c.Fim.Contains("1900")) c.Fim = "";
                if (c.FimAvaliacoes.Contains("1900")) c.FimAvaliacoes = "";
                if (c.Inicio.Contains("1900")) c.Inicio = "";
            }
            bool mostrarDadosAnoSeguinte = true;
            // The curricular year label is built as Fk_Nivel minus 4 followed by "º"; for example
            // Fk_Nivel 13 looks for the entry "9º".
            var ensMatEl = confElec.Find(x => x.AnoCurricular == (mat.Fk_Nivel - 4) + "º");
            if (ensMatEl != null && ensMatEl.FimAvaliacoes != "")
            {
                DateTime end = new DateTime(1900, 01, 01);
                DateTime.TryParse(ensMatEl.FimAvaliacoes, out end);

                // Next-year data is hidden only once today is on or after a parsed end date other
                // than 1 Jan 1900 and the student's TransitaExtenso is none of "Aprovado",
                // "Transita", "Apto" or "Desenvolveu"; a student marked "Retido" after that date
                // would have it hidden.
                if (DateTime.Now >= end && end != new DateTime(1900, 01, 01) && !(new string[] { "Aprovado", "Transita", "Apto", "Desenvolveu" }.Contains(mat.TransitaExtenso)))
                {
                    mostrarDadosAnoSeguinte = false;
                }
            }
            string curso10Ano1 = "";
            string le = "";
            string d1 = "";
            string d2 = "";
            string d3 = "";
            // A nonzero Id_Curso gives the course name, but a school change replaces it with the
            // free-text CursoPretendido below.
            if (r.Id_Curso != 0)
            {
                curso10Ano1 = new InovarDal.DALENSINOBASICO.Curso(r.Id_Curso).Nome;
            }
            if (r.MudarEscola)
            {
                curso10Ano1 = r.CursoPretendido;
            }
            // Le holds "disciplineId#code"; the discipline's full name is taken from the part
            // before '#', and codes 25, 26 and 43 append " LEI", " LEII" and " LEIII". Any other
            // code leaves the name without a suffix, and a non-empty value without '#' makes
            // splt[1] throw.
            if (r.Le != "")
            {
                var splt = r.Le.Split('#');
                le += new InovarDal.DALENSINOBASICO.Disciplina(splt[0]).NomeExtenso;

                if (splt[1] == "25") le += " LEI";
                if (splt[1] == "26") le += " LEII";
                if (splt[1] == "43") le += " LEIII";
            }
            // Disc1, Disc2 and Disc3 follow the same "disciplineId#code" format and suffix rules
            // as Le; an empty string leaves the matching field blank.
            if (r.Disc1 != "")
            {
                var splt = r.Disc1.Split('#');
                d1 += new InovarDal.DALENSINOBASICO.Disciplina(splt[0]).NomeExtenso;

                if (splt[1] == "25") d1 += " LEI";
                if (splt[1] == "26") d1 += " LEII";
                if (splt[1] == "43") d1 += " LEIII";
            }
            if (r.Disc2 != "")
            {
                var splt = r.Disc2.Split('#');
                d2 += new InovarDal.DALENSINOBASICO.Disciplina(splt[0]).NomeExtenso;

                if (splt[1] == "25") d2 += " LEI";
                if (splt[1] == "26") d2 += " LEII";
                if (splt[1] == "43") d2 += " LEIII";
            }
            if (r.Disc3 != "")
            {
                var splt = r.Disc3.Split('#');
                d3 += new InovarDal.DALENSINOBASICO.Disciplina(splt[0]).NomeExtenso;

                if (splt[1] == "25") d3 += " LEI";
                if (splt[1] == "26") d3 += " LEII";
                if (splt[1] == "43") d3 += " LEIII";
            }

            Relatorios.Alunos.EB100 relatorio = new Relatorios.Alunos.EB100();
            Relatorios.Alunos.EB100.Formula formulaEB100;

            // Catholic moral and religious education is recognised when status is 200 and the
            // description, stripped of accents and upper-cased, equals "CATOLICA". With status 200
            // and any other description the form marks another confession and shows that
            // description.
            bool cato = (r.EMRDesc != null ? "CATOLICA" == r.EMRDesc.StripAccents().ToUpper() : false) && r.EMRStatus == 200;
            // Status 300 marks "no moral and religious education", but it is cleared when the
            // student changes school.
            bool sem = r.EMRStatus == 300;
            if (r.MudarEscola) sem = false;

            // The map from each identification type enum value to its description is used only to
            // label a changed guardian document type.
            var tipoIdentificacaoDic = new System.Collections.Generic.Dictionary<int, string>();

            foreach (InovarServices.TipoIdentificacaoEnum tipoIdentic in Enum.GetValues(typeof(InovarServices.TipoIdentificacaoEnum)))
                tipoIdentificacaoDic.Add((int)tipoIdentic, tipoIdentic.GetDescription());

            // These loaded preferences decide whether the consent and "enquadramento" sections
            // appear on the form and in the act block.
            API api = new API();
            Preferences pref = api.Load();

            // Fields such as AnoLetivo are built from the class year; for example AnoLectivo 2023
            // gives "2023/2024" and the following year "2024/2025". A NIF of 0 is shown blank, and
            // an unset document validity date gives an empty string.
            formulaEB100 = new Relatorios.Alunos.EB100.Formula
            {
                EducacaoMoralReligiosa = new Relatorios.Alunos.SubEducacaoMoralReligiosa.Formula
                {
                    EMRC = cato,
                    NomeOutraConfissao = !cato && r.EMRStatus == 200 ? r.EMRDesc : "",
                    OutraConfissao = !cato && r.EMRStatus == 200,
                    NaoTemEduMoralERelegiosa = sem
                },
                TituloExtra = codigo,
                EmailEncNovo = "",
                Escola1 = r.MudarEscola1,
                Escola2 = r.MudarEscola2,
                Escola3 = r.MudarEscola3,
                Escola4 = r.MudarEscola4,
                Escola5 = r.MudarEscola5,
                TemIrmaoNasEscolas = r.TemIrmaosNasEscolasPretendidas,
                NomeIrmao = r.NomeIrmao,
                AnoEscolaridadeIrmao = r.AnoEscolaridadeIrmao,
                IdadeIrmao = r.IdadeIrmao,
                EscolaIrmao = r.NomeEscolaIrmaoFrequenta,
                Foto = dbfoto,
                Comentario = string.IsNullOrEmpty(cc.TextoTopoBoletim) ? "O aluno será automaticamente inscrito no ano de escolaridade determinado pela avaliação final do 3º período" : cc.TextoTopoBoletim,
                NumProcesso = ia.NumeroProcesso.ToString(),
                Naturalidade = aluno.Naturalidade.Freguesia,
                ResidenciaAluno = ia.Residencia,
                LocalidadeAluno = codPostalIdent.Localidade,
                TelefoneAluno = ia.TELEFONE1,
                TelemovelAluno = ia.Telemovel,
                Email = ia.Email,
                NomeAluno = ia.Nome,
                BoletimNoTitulo = false,
                AnoLetivo = string.Join("/", t.AnoLectivo, t.AnoLectivo + 1),
                AnoLetivoSeguinte = string.Join("/", t.AnoLectivo + 1, t.AnoLectivo + 2),
                TituloObservacoes = "Observações",
                Observacoes = r.Observacoes,
                TurmaAnterior = t.Designacao,
                Id = "EB100",
                NumBI = ia.OutroDocIdent,
                DataNascimento = ia.Nascimento.To_ddmmyyyy_ZeroPadded(),
                NomePai = ia.Pai,
                NomeMae = ia.Mae,
                NEE = mat.AlunoComNEE,
                DataValidadeBI = ia.ValidadeDocIdentHasValue ? ia.ValidadeDocIdent.To_ddmmyyyy_ZeroPadded() : "",
                NIF = ia.NFiscal == 0 ? "" : ia.NFiscal.ToString(),
                NISS = ia.SubsidioNumero,
                LEI = leilei["LEI"],
                LEII = leilei["LEII"],
                MostrarDadosAnoSeguinte = mostrarDadosAnoSeguinte,
                AnoAnterior = tur.DaNomeAnoTurma(mat.Fk_Turma),
                Transitou = matser.VerificaAlunoTransitouPelaMatricula(mat.Pk_Matricula),
                TituloTextoRodape = cc.TituloRodape,
                TextoRodape = cc.TextoRodapeBoletimMatriculas,
                CodigoPostal4 = codPostalIdent.Codigo,
                CodigoPostal3 = codPostalIdent.CP3,
                ApenasDadosAlunoEE = false,
                Curso10Ano1 = curso10Ano1,
                LinguaEstrangeira = le,
                Disciplina1 = d1,
                Disciplina2 = d2,
                Disciplina3 = d3,
                MostraConsentimentos = pref.MostrarConsentimentos,
                MostraEnquadramento = pref.MostrarEnquadramento,
            };
            // Each "...Novo" field below is set only when the requested value differs from the
            // stored one, so the printed form highlights just the changes the guardian asked for.
            if (act != null)
            {
                if (ee.Tipo != act.DadosAluno.InfoEE.IDTipo)
                {
                    // The new relationship label is looked up only when the guardian type id
                    // changed.
                    formulaEB100.ParentescoEncNovo = parentescos[act.DadosAluno.InfoEE.IDTipo];
                }
                // The stored guardian postal code is rebuilt as "Codigo-CP3" so it can be compared
                // with the request's CP string; for example "1000" and "001" give "1000-001".
                var codPaiN = new InovarDal.DALMISI.T_Codigos_Postai(ee.Fk_CodigoPostal);
                string antigoCP = codPaiN.Codigo + "-" + codPaiN.CP3;

                if (ee.Residencia != act.DadosAluno.InfoEE.Morada || antigoCP != act.DadosAluno.InfoEE.CP || codPaiN.Localidade != act.DadosAluno.InfoEE.Localidade)
                {
                    // A change to any one of address, postal code or locality prints the full new
                    // address as those three parts joined by single spaces.
                    formulaEB100.MoradaNovaEncNovo = act.DadosAluno.InfoEE.Morada + " " +
                        act.DadosAluno.InfoEE.CP + " " +
                        act.DadosAluno.InfoEE.Localidade;
                }
                // The student's address uses the same "Codigo-CP3" comparison and space-joined
                // output as the guardian's.
                if (ia.Residencia != act.DadosAluno.InfoMorada.Residencia || codPostalIdent.Codigo + "-" + codPostalIdent.CP3 != act.DadosAluno.InfoMorada.CodigoPostal || codPostalIdent.Localidade != act.DadosAluno.InfoMorada.Localidade)
                {
                    formulaEB100.MoradaAlunoNovo = act.DadosAluno.InfoMorada.Residencia + " " +
                        act.DadosAluno.InfoMorada.CodigoPostal + " " +
                        act.DadosAluno.InfoMorada.Localidade;
                }
                if (ee.Nome != act.DadosAluno.InfoEE.Nome)
                {
                    formulaEB100.NomeEncNovo = act.DadosAluno.InfoEE.Nome;
                }
                if (ee.Telefone != act.DadosAluno.InfoEE.Telefone)
                {
                    formulaEB100.TelefoneEncNovo = act.DadosAluno.InfoEE.Telefone;
                }
                if (ee.Telemovel != act.DadosAluno.InfoEE.Telemovel)
                {
                    formulaEB100.TelemovelEncNovo = act.DadosAluno.InfoEE.Telemovel;
                }
                if (ee.DataNascimento != act.DadosAluno.InfoEE.DataNasc)
                {
                    // The new guardian birth date is formatted as a zero-padded day, month and
                    // year, with "" passed to the formatter.
                    formulaEB100.DataNascimentoEENovo = act.DadosAluno.InfoEE.DataNasc.To_ddmmyyyy_ZeroPadded("");
                }
                if (ee.IdTipoDoc != act.DadosAluno.InfoEE.IdTipoDocIdent)
                {
                    formulaEB100.TipoDocumentoIdentificacaoEENovo = tipoIdentificacaoDic[act.DadosAluno.InfoEE.IdTipoDocIdent];
                }
                if (ee.DocIdent != act.DadosAluno.InfoEE.NumDocIdent)
                {
                    formulaEB100.NumeroDocumentoIdentificacaoEENovo = act.DadosAluno.InfoEE.NumDocIdent;
                }
                if (ee.Niss != act.DadosAluno.InfoEE.Niss)
                {
                    formulaEB100.NISSEENovo = act.DadosAluno.InfoEE.Niss;
                }
                if (ee.Sns != act.DadosAluno.InfoEE.Sns)
                {
                    formulaEB100.SNSEENovo = act.DadosAluno.InfoEE.Sns;
                }
                // The "enquadramento" change and its legend are produced only when the preference
                // enables that section. The legend lists every known option as id and description.
                if (pref.MostrarEnquadramento)
                {
                    if (ee.CodigoEnquadramento != act.DadosAluno.InfoEE.Enquadramento)
                    {
                        formulaEB100.EnquadramentoEENovo = act.DadosAluno.InfoEE.Enquadramento;
                    }

                    formulaEB100.LegendaEnquadramento = InovarServices.EnumsIgefe.Enquadramento.Lista().Select(x => new Legenda(x.Id, x.Descricao)).ToList();
                }
                if (pref.MostrarConsentimentos)
                {
                    // Only ticked consents are listed, each labelled "Id - Descricao"; unticked
                    // ones are left out rather than shown as unchecked.
                    formulaEB100.ConsentimentosEENovo = act.DadosAluno.InfoEE.Consentimentos.Where(x => x.Checked).Select(x => new Consentimento(x.Id + " - " + x.Descricao, x.Checked)).ToList();
                }

                // The student phone numbers are compared with the ones given in the request's
                // "other data" section, not with the guardian's.
                if (ia.TELEFONE1 != act.DadosAluno.InfoOutros.Telefone)
                {
                    formulaEB100.TelefoneAlunoNovoAtualizacaoDados = act.DadosAluno.InfoOutros.Telefone;
                }
                if (ia.Telemovel != act.DadosAluno.InfoOutros.Telemovel)
                {
                    formulaEB100.TelemovelAlunoNovoAtualizacaoDados = act.DadosAluno.InfoOutros.Telemovel;
                }

                var epocasSettigs = new EpocasController().GetEpocas();
                // An empty exit authorisation with an empty day list is always assigned first, so
                // the report gets a non-null section even when the setting below keeps it hidden.
                formulaEB100.AutorizacaoSaida = new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula();
                formulaEB100.AutorizacaoSaida.lDias = new System.Collections.Generic.List<Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias>();
                // When the season setting enables it, the empty section is replaced with the
                // requested exit permissions, and none of the options is suppressed.
                if (epocasSettigs.MostraAutorizacaoSaidaRenovacao)
                {
                    formulaEB100.AutorizacaoSaida = new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula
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
                        lDias = new System.Collections.Generic.List<Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias>()
                    };
                    // A single row of lunch-exit choices is added, read from the request for
                    // Monday through Saturday; Sunday is not included.
                    formulaEB100.AutorizacaoSaida.lDias.Add(new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias()
                    {
                        Segunda = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Monday],
                        Terca = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Tuesday],
                        Quarta = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Wednesday],
                        Quinta = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Thursday],
                        Sexta = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Friday],
                        Sabado = act.DadosAluno.InfoOutros.SaidasAHoraDeAlmoco.SaidasParaAlmoco[DayOfWeek.Saturday],
                    });
                }
            }

            relatorio.SetFormula(formulaEB100, false);

            // The formula has to be set on the report before ToPDF, because the rendered bytes
            // come from that formula.
            return relatorio.ToPDF();
        }
    }
}
