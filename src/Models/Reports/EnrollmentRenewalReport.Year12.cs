/*
 * Builds the PDF for a student's enrollment renewal form from a RenovacaoMatricula12ano record,
 * returned as a byte array. BuildYear12Form loads the enrollment, student, class, guardian,
 * address, photo and active prior qualification, then fills one EnrollmentForm.Formula with
 * header, religion, school-change and observation values. When a change request is passed, each
 * differing guardian or student value is laid over that formula, so the form shows only what
 * changed. The formula is then copied into a graded variant whose subject rows come from the
 * qualifications table, marked with " X" where a pre-enrollment discipline choice matches, and the
 * report is rendered to PDF. The method also rewrites r.Observacoes on the record it is given.
 */
using System.Drawing;
using System.IO;
using Telerik.Reporting;

using InovarDal;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.DALMISI;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;

using InovarServices;
using InovarServices.AtualizarInformacaoRenovacaoService;
using InovarServices.Consulta.Administracao;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoSecundario;
using InovarServices.EnumsIgefe;
using InovarServices.GLOBAL_;
using AlunoService = InovarServices.EnsinoBasico.AlunoService;
using UtilService = InovarServices.GLOBAL_.UtilService;
using MatriculaService = InovarServices.EnsinoBasico.MatriculaService;
using CurriculosService = InovarServices.EnsinoSecundario.CurriculosService;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ConsultaAlunos.Models.Reports
{
    partial class EnrollmentRenewalReport
    {
        /// <summary>
        /// Builds the renewal form for enrollment r. codigo becomes the extra title, and act, when
        /// not null, carries the requested identification changes that are shown beside the stored
        /// data. Returns the report rendered as PDF bytes.
        /// </summary>
        public byte[] BuildYear12Form(RenovacaoMatricula12ano r, string codigo, PedidoAlteracaoIdentificacaoRenovacao act)
        {
            CurriculosService curriculosService = new CurriculosService();
            ImpressoesService impressoesService = new ImpressoesService();
            UtilService utilService = new UtilService();
            AlunoService alunoService = new AlunoService();

            // The enrollment drives every later lookup: its class gives the course, year and
            // designation, and its student gives identity, address, photo and guardian.
            Matricula matricula = new Matricula(r.Fk_Matricula);
            DTOCursoTurma cursoTurma = curriculosService.DaCursoDaTurma(matricula.Fk_Turma);
            IdentAluno aluno = new IdentAluno(matricula.Fk_Aluno);
            T_Codigos_Postai codigoPostal = new T_Codigos_Postai(aluno.Id_Codigo_Postal);
            Turma turma = new Turma(matricula.Fk_Turma);
            DTOEncEducacao encarregado = new MatriculaService().DaDadosEncarregadoEducacaoPelaMatricula(matricula.Pk_Matricula);
            DTOMoradaNaturalidadeAluno moradaNaturalidade = alunoService.Get_DadosMoradaNaturalidade(matricula.Fk_Aluno);
            // Turns the guardian relationship id from a change request into its label further
            // down.
            Dictionary<int, string> parentescos = this.GetParentescos();

            // A missing or empty photo ends up as null, so the report gets no image rather than a
            // zero-length array.
            byte[] foto = new AlunoService().DaFoto(matricula.Fk_Aluno);
            if (foto != null && foto.Length > 0)
            {
                using (MemoryStream ims = new MemoryStream(foto))
                {
                    // The decoded image is read only for its width. The resize works on the same
                    // stream, so it must run inside this using block.
                    System.Drawing.Image image = System.Drawing.Image.FromStream(ims);
                    // Verificar se a Foto do aluno e demasiado grande, e reduzir o tamanho para mostrar na impressao
                    if (image.Width > 200)
                    {
                        // Photos wider than 200 pixels are replaced by a resized JPEG, with 200 as
                        // the target width. Narrower photos keep their original bytes and format.
                        foto = (byte[])ims.ResizeAs(System.Drawing.Imaging.ImageFormat.Jpeg, 200, 0);
                    }
                }
            }
            else
            {
                foto = null;
            }
            // Escola anterior
            HabilitacoesSecundario habilitacoes = InovarDal.DALIDENT.DB.Select().From(HabilitacoesSecundario.Schema)
                .Where(HabilitacoesSecundario.Columns.Fk_Aluno).IsEqualTo(matricula.Fk_Aluno)
                .And(HabilitacoesSecundario.Columns.Activo).IsNotEqualTo(0)
                .ExecuteSingle<HabilitacoesSecundario>();
            // Both stay empty unless the enrollment level is 14, 15 or 16. Those levels map to
            // "10º", "11º" and "12º".
            string anoAnterior = "";
            string anoSeguinte = "";
            // anoSeguinte is empty when the matching Transita flag is set. When the flag is false
            // or no qualification record exists, it repeats anoAnterior. Example: level 15 without
            // Transita11Ano gives "11º" and "11º".
            if (matricula.Fk_Nivel == 14) // 10
            {
                anoAnterior = "10º";
                anoSeguinte = (habilitacoes != null && habilitacoes.Transita10Ano ? "" : anoAnterior);
            }
            if (matricula.Fk_Nivel == 15) // 11
            {
                anoAnterior = "11º";
                anoSeguinte = (habilitacoes != null && habilitacoes.Transita11Ano ? "" : anoAnterior);
            }
            if (matricula.Fk_Nivel == 16) // 12
            {
                anoAnterior = "12º";
                anoSeguinte = (habilitacoes != null && habilitacoes.Transita12Ano ? "" : anoAnterior);
            }

            // Configuracoes Preferences
            API api = new API();
            Preferences preferences = api.Load();
            Configuracao configuracao = new Configuracao(Configuracao.Columns.Fk_Escola, 1);

            // Catholic only when the description, with accents removed and in upper case, equals
            // "CATOLICA" and the status is 200. For example, "Católica" with status 200 counts as
            // Catholic.
            bool catolica = (r.EMRDesc != null && "CATOLICA" == r.EMRDesc.StripAccents().ToUpper()) && r.EMRStatus == 200;

            // Each non-empty Disc1..Disc3 value is read as "discipline key#code". It must contain
            // a '#' so that index 1 exists. Code 25, 26 or 43 appends " LEI", " LEII" or " LEIII"
            // to the discipline's full name. Any other code leaves the name as it is.
            string CONFIGLEI1 = "";
            string CONFIGLEI2 = "";
            string CONFIGLEI3 = "";
            // Collects the names in Disc1, Disc2, Disc3 order, so the printed preference order
            // matches the record's slots.
            List<string> CONFIGLEIlist = new List<string>();
            if (r.Disc1 != "")
            {
                string[] DISC = r.Disc1.Split('#');
                CONFIGLEI1 = new Disciplina(DISC[0]).NomeExtenso;
                if (DISC[1] == "25")
                {
                    CONFIGLEI1 += " LEI";
                }
                if (DISC[1] == "26")
                {
                    CONFIGLEI1 += " LEII";
                }
                if (DISC[1] == "43")
                {
                    CONFIGLEI1 += " LEIII";
                }
                CONFIGLEIlist.Add(CONFIGLEI1);
            }
            if (r.Disc2 != "")
            {
                string[] DISC2 = r.Disc2.Split('#');
                CONFIGLEI2 = new Disciplina(DISC2[0]).NomeExtenso;
                if (DISC2[1] == "25")
                {
                    CONFIGLEI2 += " LEI";
                }
                if (DISC2[1] == "26")
                {
                    CONFIGLEI2 += " LEII";
                }
                if (DISC2[1] == "43")
                {
                    CONFIGLEI2 += " LEIII";
                }
                CONFIGLEIlist.Add(CONFIGLEI2);
            }
            if (r.Disc3 != "")
            {
                string[] DISC3 = r.Disc3.Split('#');
                CONFIGLEI3 = new Disciplina(DISC3[0]).NomeExtenso;
                if (DISC3[1] == "25")
                {
                    CONFIGLEI3 += " LEI";
                }
                if (DISC3[1] == "26")
                {
                    CONFIGLEI3 += " LEII";
                }
                if (DISC3[1] == "43")
                {
                    CONFIGLEI3 += " LEIII";
                }
                CONFIGLEIlist.Add(CONFIGLEI3);
            }

            string observacaoDisciplinasDeEscolha = "";
            // With two choices this reads "Preferência de disciplinas por ordem: A LEI, B LEII".
            // With none, the text stays empty.
            if (CONFIGLEIlist.Any())
            {
                observacaoDisciplinasDeEscolha = "Preferência de disciplinas por ordem: " + string.Join(", ", CONFIGLEIlist.ToArray());
            }

            // Moves the improvement request out of the free observations into the discipline note.
            // Example: "Nota Pedido de melhoria a: Mat" leaves Observacoes as "Nota " and appends
            // "Pedido de melhoria a: Mat". When the text starts with the marker, the split has one
            // piece, so Observacoes becomes empty.
            if (r.Observacoes != null && r.Observacoes.Contains("Pedido de melhoria a: "))
            {
                string[] observacaoSep = r.Observacoes.Split(new[] { "Pedido de melhoria a: " }, StringSplitOptions.RemoveEmptyEntries);
                r.Observacoes = "";
                if (observacaoSep.Count() > 1)
                {
                    r.Observacoes = observacaoSep.First();
                }
                // A line break goes in only when a preference line already exists, so the request
                // never starts with an empty line.
                if (!string.IsNullOrEmpty(observacaoDisciplinasDeEscolha))
                {
                    observacaoDisciplinasDeEscolha += Environment.NewLine;
                }
                observacaoDisciplinasDeEscolha += "Pedido de melhoria a: " + observacaoSep.Last();
            }

            // bool supMoral: Status 300 marks the student as having no moral and religious
            // education, except when a school change is requested, which clears that mark.
            Relatorios.Alunos.EnrollmentForm report = new Relatorios.Alunos.EnrollmentForm();
            bool supMoral = r.EMRStatus == 300;
            if (r.MudarEscola)
            {
                supMoral = false;
            }
            // The qualification's curriculum name wins over the class's course name whenever a
            // qualification record was found.
            string nomeCurso = habilitacoes != null ? habilitacoes.NomeCurriculo : cursoTurma.Nome;
            // Maps each TipoIdentificacaoEnum value to its description. A requested document type
            // is printed through this map, so its id must be a defined enum value.
            Dictionary<int, string> tiposTexto = new Dictionary<int, string>();
            foreach (TipoIdentificacaoEnum tipo in Enum.GetValues(typeof(TipoIdentificacaoEnum)))
            {
                tiposTexto.Add((int)tipo, tipo.GetDescription());
            }

            // Base form values. EMRC and OutraConfissao both need status 200 and can't both be
            // true, since OutraConfissao needs catolica false. For school year Y, Anoletivo is
            // "Y/Y+1" and AnoLetivoSeguinte "Y+1/Y+2". NIF prints empty for 0, DataValidade prints
            // empty when the document has no expiry date, and Comentario falls back to fixed text
            // when the school configuration has no top text.
            var formula = new Relatorios.Alunos.EnrollmentForm.Formula
            {
                EducacaoMoralReligiosa = new Relatorios.Alunos.SubEducacaoMoralReligiosa.Formula
                {
                    EMRC = catolica,
                    NomeOutraConfissao = (!catolica && r.EMRStatus == 200) ? r.EMRDesc : "",
                    OutraConfissao = !catolica && r.EMRStatus == 200,
                    NaoTemEduMoralERelegiosa = supMoral
                },
                Escola1 = r.MudarEscola1,
                Escola2 = r.MudarEscola2,
                Escola3 = r.MudarEscola3,
                Escola4 = r.MudarEscola4,
                Escola5 = r.MudarEscola5,
                TemIrmaoNasEscolas = r.TemIrmaosNasEscolasPretendidas,
                AnoEscolaridadeIrmao = r.AnoEscolaridadeIrmao,
                EscolaIrmao = r.NomeEscolaIrmaoFrequenta,
                IdadeIrmao = r.IdadeIrmao,
                NomeIrmao = r.NomeIrmao,

                TituloExtra = codigo,
                Anoletivo = string.Join("/", turma.AnoLectivo, turma.AnoLectivo + 1),
                AnoLetivoSeguinte = string.Join("/", turma.AnoLectivo + 1, turma.AnoLectivo + 2),
                NumProcesso = aluno.NumeroProcesso.ToString(),
                Foto = foto,
                BoletimNoTitulo = false,
                NomeAluno = aluno.Nome,
                NumBI = aluno.OutroDocIdent,
                Naturalidade = moradaNaturalidade.Naturalidade.Freguesia,
                DataNascimento = aluno.Nascimento.To_ddmmyyyy_ZeroPadded(),
                NomePai = aluno.Pai,
                NomeMae = aluno.Mae,
                ResidenciaAluno = aluno.Residencia,
                LocalidadeAluno = codigoPostal.Localidade,
                TelefoneAluno = aluno.TELEFONE1,
                TelemovelAluno = aluno.Telemovel,
                NomeCurso = nomeCurso,
                NEE = matricula.AlunoComNEE,
                SuprimeMoral = r.EMRStatus == 100,
                Comentario = string.IsNullOrEmpty(configuracao.TextoTopoBoletim) ? "O aluno será automaticamente inscrito no ano de escolaridade determinado pela avaliação final do 3º período" : configuracao.TextoTopoBoletim,
                MostraMudarTurma = r.MudarEscola,
                Email = aluno.Email,
                SuprimeAutorizacaoSaidaEscola = false,
                DataValidade = aluno.ValidadeDocIdentHasValue ? aluno.ValidadeDocIdent.To_ddmmyyyy_ZeroPadded() : "",
                NIF = aluno.NFiscal == 0 ? "" : aluno.NFiscal.ToString(),
                NISS = aluno.SubsidioNumero,
                MostraAnoTurma = preferences.MostraAnoBoletimMatricula,
                AnoAnterior = anoAnterior,
                AnoSeguinte = anoSeguinte,
                TurmaAnterior = turma.Designacao,
                TituloTextoRodape = configuracao.TituloRodape,
                TextoRodape = configuracao.TextoRodapeBoletimMatriculas,
                TituloObservacoes = "Observações",
                Observacoes = r.Observacoes,
                CodigoPostal4 = codigoPostal.Codigo,
                CodigoPostal3 = codigoPostal.CP3,
                Id = "S12",
                ObservacaoDisciplinasDeEscolha = observacaoDisciplinasDeEscolha,
                AutorizacaoSaida = new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula
                {
                    Suprime_Acompanhado = false,
                    Suprime_Furos = false,
                    Suprime_HoraAlmoco = false,
                    Suprime_Intervalos = false,
                    Suprime_Livre = false,
                    Suprime_UltimoTempo = false
                },
                MostraConsentimentos = preferences.MostrarConsentimentos,
                MostraEnquadramento = preferences.MostrarEnquadramento
            };

            // Each requested value is written to a separate "Novo" field only when it differs from
            // the stored one. Equal values leave those fields unset.
            if (act != null)
            {
                if (encarregado.Tipo != act.DadosAluno.InfoEE.IDTipo)
                {
                    // Looks up the requested relationship id in the fixed map. An id outside 1..11
                    // would throw KeyNotFoundException.
                    formula.ParentescoEENovo = parentescos[act.DadosAluno.InfoEE.IDTipo];
                }
                if (encarregado.Nome != act.DadosAluno.InfoEE.Nome)
                {
                    formula.NomeEENovo = act.DadosAluno.InfoEE.Nome;
                }
                if (encarregado.Telefone != act.DadosAluno.InfoEE.Telefone)
                {
                    formula.TelefoneEENovo = act.DadosAluno.InfoEE.Telefone;
                }
                if (encarregado.Telemovel != act.DadosAluno.InfoEE.Telemovel)
                {
                    formula.TelemovelEENovo = act.DadosAluno.InfoEE.Telemovel;
                }
                if (encarregado.DataNascimento != act.DadosAluno.InfoEE.DataNasc)
                {
                    formula.DataNascimentoEENovo = act.DadosAluno.InfoEE.DataNasc.To_ddmmyyyy_ZeroPadded("");
                }
                if (encarregado.IdTipoDoc != act.DadosAluno.InfoEE.IdTipoDocIdent)
                {
                    // Resolves the requested document type id to its enum description for
                    // printing.
                    formula.TipoDocumentoIdentificacaoEENovo = tiposTexto[act.DadosAluno.InfoEE.IdTipoDocIdent];
                }
                if (encarregado.DocIdent != act.DadosAluno.InfoEE.NumDocIdent)
                {
                    formula.NumeroDocumentoIdentificacaoEENovo = act.DadosAluno.InfoEE.NumDocIdent;
                }
                if (encarregado.Niss != act.DadosAluno.InfoEE.Niss)
                {
                    formula.NISSEENovo = act.DadosAluno.InfoEE.Niss;
                }
                if (encarregado.Sns != act.DadosAluno.InfoEE.Sns)
                {
                    formula.SNSEENovo = act.DadosAluno.InfoEE.Sns;
                }
                // Framing is compared only when the preference shows it. Whenever it is shown, the
                // legend always lists every framing id and description, changed or not.
                if (preferences.MostrarEnquadramento)
                {
                    if (encarregado.CodigoEnquadramento != act.DadosAluno.InfoEE.Enquadramento)
                    {
                        formula.EnquadramentoEENovo = act.DadosAluno.InfoEE.Enquadramento;
                    }
                    formula.LegendaEnquadramento = InovarServices.EnumsIgefe.Enquadramento.Lista().Select(x => new Relatorios.Profissional.SubLegenda.Legenda(x.Id, x.Descricao)).ToList();
                }
                if (preferences.MostrarConsentimentos)
                {
                    // Only consents marked as checked are printed, each labelled "Id - Descricao".
                    formula.ConsentimentosEENovo = act.DadosAluno.InfoEE.Consentimentos.Where(x => x.Checked).Select(x => new Relatorios.Profissional.SubConsentimentos.Consentimento(x.Id + " - " + x.Descricao, x.Checked)).ToList();
                }
                // Student phone changes overwrite the base TelefoneAluno and TelemovelAluno fields
                // directly, unlike the guardian fields, which go to separate "Novo" fields.
                if (aluno.TELEFONE1 != act.DadosAluno.InfoOutros.Telefone)
                {
                    formula.TelefoneAluno = act.DadosAluno.InfoOutros.Telefone;
                }
                if (aluno.Telemovel != act.DadosAluno.InfoOutros.Telemovel)
                {
                    formula.TelemovelAluno = act.DadosAluno.InfoOutros.Telemovel;
                }

                T_Codigos_Postai codPost = new T_Codigos_Postai(encarregado.Fk_CodigoPostal);
                // Stored postal parts are joined as "Codigo-CP3", for example "1000" and "001"
                // become "1000-001", so they can be compared with the requested code. A change in
                // any one of address, code or locality prints all three, joined by spaces.
                string codigoPostalEE = codPost.Codigo + "-" + codPost.CP3;
                if (encarregado.Residencia != act.DadosAluno.InfoEE.Morada || codigoPostalEE != act.DadosAluno.InfoEE.CP || codPost.Localidade != act.DadosAluno.InfoEE.Localidade)
                {
                    formula.MoradaEENovo = act.DadosAluno.InfoEE.Morada + " " + act.DadosAluno.InfoEE.CP + " " + act.DadosAluno.InfoEE.Localidade;
                }

                // The student's address is compared the same way, and a difference replaces
                // ResidenciaAluno with the requested address, code and locality.
                string codigoPostalAluno = codigoPostal.Codigo + "-" + codigoPostal.CP3;
                if (aluno.Residencia != act.DadosAluno.InfoMorada.Residencia || codigoPostalAluno != act.DadosAluno.InfoMorada.CodigoPostal || codigoPostal.Localidade != act.DadosAluno.InfoMorada.Localidade)
                {
                    formula.ResidenciaAluno = act.DadosAluno.InfoMorada.Residencia + " " + act.DadosAluno.InfoMorada.CodigoPostal + " " + act.DadosAluno.InfoMorada.Localidade;
                }

                // Season settings decide whether the exit authorization section is filled from the
                // request.
                ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.EpocasController.Epoca epoca = new ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.EpocasController().GetEpocas();

                // Drops the all-false suppression settings set in the base formula and starts from
                // a new instance with an empty day list. When the season hides the section, the
                // report gets this instance instead of the requested permissions.
                formula.AutorizacaoSaida = new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula();
                formula.AutorizacaoSaida.lDias = new List<Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias>();
                if (epoca.MostraAutorizacaoSaidaRenovacao)
                {
                    // Copies the six requested exit permissions and clears every suppression flag
                    // so each permission is shown.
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

                    // Adds one row with lunch-exit values for Monday to Saturday only. The
                    // request's SaidasParaAlmoco dictionary must hold each of those six days, or
                    // the indexer throws.
                    formula.AutorizacaoSaida.lDias.Add(new Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula.Dias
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

            // Loads the discipline choices made in pre-enrollment for this renewal. They are
            // matched against the grade rows below.
            var ldisciplinas = new PreMatriculasDisciplinas12anoCollection().Where(PreMatriculasDisciplinas12ano.Columns.Fk_RenovacaoMatricula, r.Pk_RenovacaoMatricula12).Load().GetList();


            // The qualifications table for the student and school year supplies one row per
            // subject with exam, final and yearly grades. It is disposed once the report is
            // rendered.
            using (DataTable habilitacoesImpressao = impressoesService.DaHabilitacoesParaImpressaoNovaConsulta(matricula.Fk_Aluno, turma.AnoLectivo))
            {
                Relatorios.Alunos.EnrollmentForm.FormulaComNotas formulaComNotas = new Relatorios.Alunos.EnrollmentForm.FormulaComNotas();
                // CopyValues returns the graded formula that is printed, so every value set on
                // formula above, including the change overlay, must already be in place at this
                // point.
                formulaComNotas = utilService.CopyValues<Relatorios.Alunos.EnrollmentForm.Formula, Relatorios.Alunos.EnrollmentForm.FormulaComNotas>(formula, formulaComNotas);

                formulaComNotas.Disciplinas = new List<Relatorios.Alunos.EnrollmentForm.FormulaComNotas.Disciplina>();
                foreach (DataRow rel in habilitacoesImpressao.Rows)
                {
                    // A row matches a pre-enrollment choice only when discipline id, option group
                    // and discipline type all equal the row's values.
                    var preMatDisc12Ano = ldisciplinas.Find(x => x.Fk_Disciplina == rel.Try("idDisciplina", 0) && x.Fk_GrupoOpcaoDisciplinar == rel.Try("IdGrupo", 0) && x.Fk_TipoDisciplina == rel.Try("IdTipo", 0));
                    string disciplina = rel.Try("Disciplina");
                    string exame = rel.Try("Exame");
                    string final = rel.Try("Final");
                    string ano10 = rel.Try("Ano10");
                    string ano11 = rel.Try("Ano11");
                    string ano12 = rel.Try("Ano12");

                    // Subjects with no matching choice are printed with their grades unchanged.
                    if (preMatDisc12Ano == null)
                    {
                        formulaComNotas.Disciplinas.Add(
                        new Relatorios.Alunos.EnrollmentForm.FormulaComNotas.Disciplina
                        {
                            Disciplina = disciplina,
                            Exame = exame,
                            Final = final,
                            Ano10 = ano10,
                            Ano11 = ano11,
                            Ano12 = ano12
                        });
                    }
                    else
                    {
                        // Despite its name, adicionarX is true when the choice's school year is
                        // 11, and then no mark is added. For any other year, " X" goes after the
                        // grade of the column for the enrollment level. Example: level 16 with
                        // year 12 turns Ano12 "15" into "15 X".
                        bool adicionarX = preMatDisc12Ano.AnoEscolarMatriculaDisciplina == 11;

                        if (matricula.Fk_Nivel == 14 && !adicionarX)
                        {
                            ano10 = ano10 + " X";
                        }
                        if (matricula.Fk_Nivel == 15 && !adicionarX)
                        {
                            ano11 = ano11 + " X";
                        }
                        if (matricula.Fk_Nivel == 16 && !adicionarX)
                        {
                            ano12 = ano12 + " X";
                        }

                        formulaComNotas.Disciplinas.Add(
                        new Relatorios.Alunos.EnrollmentForm.FormulaComNotas.Disciplina
                        {
                            Disciplina = disciplina,
                            Exame = exame,
                            Final = final,
                            Ano10 = ano10,
                            Ano11 = ano11,
                            Ano12 = ano12
                        });
                    }
                }
                
                // Rendering happens inside the using block, while the subject data is still in
                // memory. The PDF bytes are the method's result.
                report.SetFormula(formulaComNotas, false);
                return report.ToPDF();
            }
        }

        /// <summary>
        /// Builds a new map on every call from guardian relationship ids 1 to 11 to their printed
        /// labels. BuildYear12Form uses it to label a requested relationship change.
        /// </summary>
        private Dictionary<int, string> GetParentescos()
        {
            return new Dictionary<int, string>()
            {
                {1, "Pai" },
                {2, "Mãe" },
                {3, "Avô" },
                {4, "Avó" },
                {5, "Tio" },
                {6, "Tia" },
                {7, "Irmão" },
                {8, "Irmã" },
                {9, "Próprio" },
                {10, "Tutor" },
                {11, "Outro" },
            };
        }
    }
}
