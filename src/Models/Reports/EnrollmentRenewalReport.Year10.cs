/*
 * Builds the enrollment renewal form as PDF bytes for a student's current matrícula. It loads the
 * student, class, course, postal code, guardian, address, photo and the student's active
 * HabilitacoesSecundario record, then works out the year labels, the religion section, the
 * preferred subjects and any improvement request, and fills an EnrollmentForm.Formula. When a
 * change request is passed, only the guardian and student values that differ from the stored ones
 * are written into the form, and the exit-authorization section is rebuilt. The formula is then
 * copied into a FormulaComNotas with a grades table, where subjects picked in this renewal are
 * marked with " X", and rendered with ToPDF.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.DALMISI;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Reporting;
using InovarServices;
using SubSonic;
using Relatorios.Alunos;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoSecundario;
using InovarServices.GLOBAL_;
using AlunoService = InovarServices.EnsinoBasico.AlunoService;
using UtilService = InovarServices.GLOBAL_.UtilService;
using MatriculaService = InovarServices.EnsinoBasico.MatriculaService;
using CurriculosService = InovarServices.EnsinoSecundario.CurriculosService;
using InovarServices.EnumsIgefe;
using FormulaSubEducacaoMoralReligiosa = Relatorios.Alunos.SubEducacaoMoralReligiosa.Formula;
using LegendaEnquadramento = Relatorios.Profissional.SubLegenda.Legenda;
using ConsentimentosEE = Relatorios.Profissional.SubConsentimentos.Consentimento;
using FormulaSubAutorizacaoSaidaDaEscola = Relatorios.Alunos.SubAutorizacaoSaidaDaEscola.Formula;

namespace ConsultaAlunos.Models.Reports
{
    partial class EnrollmentRenewalReport
    {
        /// <summary>
        /// r is the renewal being printed and codigo is shown as the form's extra title. act may be
        /// null, in which case no change overlay is applied and the default exit-authorization
        /// section from the initializer is kept.
        /// </summary>
        public byte[] BuildYear10Form(RenovacaoMatricula10ano r, string codigo, PedidoAlteracaoIdentificacaoRenovacao act)
        {
            CurriculosService coe = new CurriculosService();
            ImpressoesService iS = new ImpressoesService();
            UtilService util = new UtilService();
            AlunoService services = new AlunoService();

            // Every entity below is loaded from the matrícula's foreign keys, so r.Fk_Matricula
            // drives the whole form.
            Matricula m = new Matricula(r.Fk_Matricula);
            DTOCursoTurma curso = coe.DaCursoDaTurma(m.Fk_Turma);
            IdentAluno a = new IdentAluno(m.Fk_Aluno);
            T_Codigos_Postai codPost = new T_Codigos_Postai(a.Id_Codigo_Postal);
            Turma t = new Turma(m.Fk_Turma);

            // Current guardian data, used later only as the baseline against which act's values
            // are compared.
            DTOEncEducacao ee = new MatriculaService().DaDadosEncarregadoEducacaoPelaMatricula(m.Pk_Matricula);

            DTOMoradaNaturalidadeAluno morada = services.Get_DadosMoradaNaturalidade(m.Fk_Aluno);
            var Parentescos = GetParentescos();

            // The photo is optional: null or empty bytes end up as null so the form prints without
            // a picture.
            byte[] foto = new AlunoService().DaFoto(m.Fk_Aluno);

            try
            {
                if (foto != null && foto.Length > 0)
                {
                    using (var ms = new MemoryStream(foto))
                    {
                        // Only images wider than 200 pixels are re-encoded, using ResizeAs called
                        // with JPEG, width 200 and height 0. Narrower photos keep their original
                        // bytes.
                        if (Image.FromStream(ms).Width > 200)
                        {
                            foto = ms.ResizeAs(System.Drawing.Imaging.ImageFormat.Jpeg, 200, 0);
                        }
                    }
                }
                else
                    foto = null;
            }
            catch (Exception e)
            {
                // Any failure while reading or resizing the image drops the photo instead of
                // failing the whole form.
                foto = null;
            }

            // ExecuteSingle returns the active record or null, and every later use of h checks for
            // null first.
            var h = InovarDal.DALIDENT.DB.Select()
                .From(HabilitacoesSecundario.Schema)
                .Where(HabilitacoesSecundario.Columns.Fk_Aluno).IsEqualTo(m.Fk_Aluno)
                .And(HabilitacoesSecundario.Columns.Activo).IsNotEqualTo(0)
                .ExecuteSingle<HabilitacoesSecundario>();

            // Both labels stay empty unless Fk_Nivel is 14, 15 or 16. For example, with level 15
            // anoPassado is "11º". anoDestino is "" when h.Transita11Ano is true, and repeats
            // "11º" when it is false or h is null.
            string anoPassado = "";
            string anoDestino = "";
            if (m.Fk_Nivel == 14)
            {
                anoPassado = "10º";
                anoDestino = h != null && h.Transita10Ano ? "" : anoPassado;
            }
            if (m.Fk_Nivel == 15)
            {
                anoPassado = "11º";
                anoDestino = h != null && h.Transita11Ano ? "" : anoPassado;
            }
            if (m.Fk_Nivel == 16)
            {
                anoPassado = "12º";
                anoDestino = h != null && h.Transita12Ano ? "" : anoPassado;
            }

            var cfgMatriculas = new InovarServices.Consulta.Administracao.API().Load();

            // School configuration is read for Fk_Escola 1 and supplies the header comment and the
            // footer texts.
            var cfgEscola = new Configuracao(Configuracao.Columns.Fk_Escola, 1);

            // Accents are stripped and the text is uppercased before comparing, so "Católica"
            // matches "CATOLICA". The status must also be 200.
            var EMRC = r.EMRDesc != null && "CATOLICA" == r.EMRDesc.StripAccents().ToUpper() && r.EMRStatus == 200;

            string d1 = "";
            string d2 = "";
            string d3 = "";

            // Holds the non-empty preferences in Disc1, Disc2, Disc3 order.
            var prefDisc = new List<string>();

            // Each Disc field is expected as "disciplineId#code". v[0] loads the Disciplina, and
            // code 25, 26 or 43 appends " LEI", " LEII" or " LEIII". Any other code adds no
            // suffix.
            if (r.Disc1 != "")
            {
                string[] v = r.Disc1.Split('#');

                d1 = new Disciplina(v[0]).NomeExtenso;
                if (v[1] == "25") d1 += " LEI";
                if (v[1] == "26") d1 += " LEII";
                if (v[1] == "43") d1 += " LEIII";
                prefDisc.Add(d1);
            }
            if (r.Disc2 != "")
            {
                string[] v = r.Disc2.Split('#');
                d2 = new Disciplina(v[0]).NomeExtenso;
                if (v[1] == "25") d2 += " LEI";
                if (v[1] == "26") d2 += " LEII";
                if (v[1] == "43") d2 += " LEIII";
                prefDisc.Add(d2);
            }
            if (r.Disc3 != "")
            {
                string[] v = r.Disc3.Split('#');
                d3 = new Disciplina(v[0]).NomeExtenso;
                if (v[1] == "25") d3 += " LEI";
                if (v[1] == "26") d3 += " LEII";
                if (v[1] == "43") d3 += " LEIII";
                prefDisc.Add(d3);
            }

            var prefDiscStr = "";

            // The label is built only when at least one preference exists, so the form gets ""
            // otherwise.
            if (prefDisc.Any())
                prefDiscStr = "Preferência de disciplinas por ordem: " + string.Join(", ", prefDisc.ToArray());

            if (r.Observacoes != null && r.Observacoes.Contains("Pedido de melhoria a: "))
            {
                // With "notes Pedido de melhoria a: Math", the split gives ["notes ", "Math"]:
                // Observacoes becomes "notes " and "Pedido de melhoria a: Math" is appended to
                // prefDiscStr. If the text starts with the marker, RemoveEmptyEntries leaves a
                // single piece and Observacoes becomes "". With several markers, only the first
                // and last pieces survive.
                var melhorias = r.Observacoes.Split(new string[] { "Pedido de melhoria a: " }, StringSplitOptions.RemoveEmptyEntries);
                r.Observacoes = "";

                if (melhorias.Count() > 1)
                {
                    r.Observacoes = melhorias.First();
                }

                // The newline is added only when preferences precede the improvement line.
                if (!string.IsNullOrEmpty(prefDiscStr))
                    prefDiscStr += Environment.NewLine;

                prefDiscStr += "Pedido de melhoria a: " + melhorias.Last();
            }

            var formula = new Relatorios.Alunos.EnrollmentForm();

            // Status 300 marks "no moral and religious education", but a school change clears it.
            bool NaoTemEducMoralRelegiosa = r.EMRStatus == 300;
            if (r.MudarEscola)
                NaoTemEducMoralRelegiosa = false;

            // Uses the course name from the active HabilitacoesSecundario record when one exists,
            // otherwise the class's course.
            string NomeCurso = h != null ? h.NomeCurriculo : curso.Nome;

            var tpDocIdenEnum = new Dictionary<int, string>();

            foreach (TipoIdentificacaoEnum item in Enum.GetValues(typeof(TipoIdentificacaoEnum)))
                tpDocIdenEnum.Add((int)item, item.GetDescription());

            // Anoletivo for AnoLectivo 2023 is "2023/2024" and AnoLetivoSeguinte is "2024/2025".
            // OutraConfissao is set when status is 200 but the description is not Catholic, and
            // SuprimeMoral when status is 100. NIF 0 prints as "". The default comment text is
            // used when the school has none, and every exit-authorization option is left
            // unsuppressed.
            var formulaComNotas = new Relatorios.Alunos.EnrollmentForm.Formula
            {
                EducacaoMoralReligiosa = new FormulaSubEducacaoMoralReligiosa()
                {
                    EMRC = EMRC,
                    NomeOutraConfissao = !EMRC && r.EMRStatus == 200 ? r.EMRDesc : "",
                    OutraConfissao = !EMRC && r.EMRStatus == 200,
                    NaoTemEduMoralERelegiosa = NaoTemEducMoralRelegiosa
                },
                Escola1 = r.MudarEscola1,
                Escola2 = r.MudarEscola2,
                Escola3 = r.MudarEscola3,
                Escola4 = r.MudarEscola4,
                Escola5 = r.MudarEscola5,
                AnoEscolaridadeIrmao = r.AnoEscolaridadeIrmao,
                EscolaIrmao = r.NomeEscolaIrmaoFrequenta,
                TemIrmaoNasEscolas = r.TemIrmaosNasEscolasPretendidas,
                IdadeIrmao = r.IdadeIrmao,
                NomeIrmao = r.NomeIrmao,
                TituloExtra = codigo,
                Anoletivo = string.Join("/", t.AnoLectivo, t.AnoLectivo + 1),
                AnoLetivoSeguinte = string.Join("/", t.AnoLectivo + 1, t.AnoLectivo + 2),
                NumProcesso = a.NumeroProcesso.ToString(),
                Foto = foto,
                BoletimNoTitulo = false,
                NomeAluno = a.Nome,
                NumBI = a.OutroDocIdent,
                Naturalidade = morada.Naturalidade.Freguesia,
                DataNascimento = a.Nascimento.To_ddmmyyyy_ZeroPadded(),
                NomePai = a.Pai,
                NomeMae = a.Mae,
                ResidenciaAluno = a.Residencia,
                LocalidadeAluno = codPost.Localidade,
                TelefoneAluno = a.TELEFONE1,
                TelemovelAluno = a.Telemovel,
                NomeCurso = NomeCurso,
                NEE = m.AlunoComNEE,
                SuprimeMoral = r.EMRStatus == 100,
                Comentario = string.IsNullOrEmpty(cfgEscola.TextoTopoBoletim) ? "O aluno será automaticamente inscrito no ano de escolaridade determinado pela avaliação final do 3º período" : cfgEscola.TextoTopoBoletim,
                MostraMudarTurma = r.MudarEscola,
                Email = a.Email,
                SuprimeAutorizacaoSaidaEscola = false,
                DataValidade = a.ValidadeDocIdentHasValue ? a.ValidadeDocIdent.To_ddmmyyyy_ZeroPadded() : "",
                NIF = a.NFiscal == 0 ? "" : a.NFiscal.ToString(),
                NISS = a.SubsidioNumero, 
                MostraAnoTurma = cfgMatriculas.MostraAnoBoletimMatricula,
                AnoAnterior = anoPassado,
                AnoSeguinte = anoDestino,
                TurmaAnterior = t.Designacao,
                TituloTextoRodape = cfgEscola.TituloRodape,
                TextoRodape = cfgEscola.TextoRodapeBoletimMatriculas,
                TituloObservacoes = "Observações",
                Observacoes = r.Observacoes,
                CodigoPostal4 = codPost.Codigo,
                CodigoPostal3 = codPost.CP3,
                Id = "S12",
                ObservacaoDisciplinasDeEscolha = prefDiscStr,
                AutorizacaoSaida = new FormulaSubAutorizacaoSaidaDaEscola()
                {
                    Suprime_Acompanhado = false,
                    Suprime_Furos = false,
                    Suprime_HoraAlmoco = false,
                    Suprime_Intervalos = false,
                    Suprime_Livre = false,
                    Suprime_UltimoTempo = false,
                },
                MostraConsentimentos = cfgMatriculas.MostrarConsentimentos,
                MostraEnquadramento = cfgMatriculas.MostrarEnquadramento
            };

            // Each guardian field is compared with the stored guardian, and only differing values
            // go into the *Novo fields, so the form lists just the requested changes.
            if (act != null)
            {
                // Parentescos is indexed directly by the requested relationship type id.
                if (ee.Tipo != act.DadosAluno.InfoEE.IDTipo)
                    formulaComNotas.ParentescoEENovo = Parentescos[act.DadosAluno.InfoEE.IDTipo];

                if (ee.Nome != act.DadosAluno.InfoEE.Nome)
                    formulaComNotas.NomeEENovo = act.DadosAluno.InfoEE.Nome;

                if (ee.Telefone != act.DadosAluno.InfoEE.Telefone)
                    formulaComNotas.TelefoneEENovo = act.DadosAluno.InfoEE.Telefone;

                if (ee.Telemovel != act.DadosAluno.InfoEE.Telemovel)
                    formulaComNotas.TelemovelEENovo = act.DadosAluno.InfoEE.Telemovel;

                // The new birth date is formatted with "" as the argument to
                // To_ddmmyyyy_ZeroPadded.
                if (ee.DataNascimento != act.DadosAluno.InfoEE.DataNasc)
                    formulaComNotas.DataNascimentoEENovo = act.DadosAluno.InfoEE.DataNasc.To_ddmmyyyy_ZeroPadded("");

                if (ee.IdTipoDoc != act.DadosAluno.InfoEE.IdTipoDocIdent)
                    formulaComNotas.TipoDocumentoIdentificacaoEENovo = tpDocIdenEnum[act.DadosAluno.InfoEE.IdTipoDocIdent];

                if (ee.DocIdent != act.DadosAluno.InfoEE.NumDocIdent)
                    formulaComNotas.NumeroDocumentoIdentificacaoEENovo = act.DadosAluno.InfoEE.NumDocIdent;

                if (ee.Niss != act.DadosAluno.InfoEE.Niss)
                    formulaComNotas.NISSEENovo = act.DadosAluno.InfoEE.Niss;

                if (ee.Sns != act.DadosAluno.InfoEE.Sns)
                    formulaComNotas.SNSEENovo = act.DadosAluno.InfoEE.Sns;

                // The enquadramento comparison and its legend are produced only when the matrícula
                // configuration enables them.
                if (cfgMatriculas.MostrarEnquadramento)
                {
                    if (ee.CodigoEnquadramento != act.DadosAluno.InfoEE.Enquadramento)
                        formulaComNotas.EnquadramentoEENovo = act.DadosAluno.InfoEE.Enquadramento;

                    formulaComNotas.LegendaEnquadramento = Enquadramento.Lista().Select(x => new LegendaEnquadramento(x.Id, x.Descricao)).ToList();
                }

                if (cfgMatriculas.MostrarConsentimentos)
                {
                    // Only checked consents are listed, each labelled "id - description".
                    formulaComNotas.ConsentimentosEENovo = act.DadosAluno.InfoEE.Consentimentos.Where(x => x.Checked).Select(x => new ConsentimentosEE(x.Id + " - " + x.Descricao, x.Checked)).ToList();
                }

                // The student's phone numbers are overwritten directly on the form instead of
                // going to separate *Novo fields.
                if (a.TELEFONE1 != act.DadosAluno.InfoOutros.Telefone)
                    formulaComNotas.TelefoneAluno = act.DadosAluno.InfoOutros.Telefone;

                if (a.Telemovel != act.DadosAluno.InfoOutros.Telemovel)
                    formulaComNotas.TelemovelAluno = act.DadosAluno.InfoOutros.Telemovel;

                T_Codigos_Postai cpEE = new T_Codigos_Postai(ee.Fk_CodigoPostal);
                // The stored code and CP3 are joined as "4700-123" so they can be compared with
                // the request's single CP string.
                var cpAMEE = cpEE.Codigo + "-" + cpEE.CP3;

                // A difference in residence, postal code or locality replaces the whole address
                // with the requested "morada CP localidade" text.
                if (ee.Residencia != act.DadosAluno.InfoEE.Morada || cpAMEE != act.DadosAluno.InfoEE.CP || cpEE.Localidade != act.DadosAluno.InfoEE.Localidade)
                    formulaComNotas.MoradaEENovo = act.DadosAluno.InfoEE.Morada + " " + act.DadosAluno.InfoEE.CP + " " + act.DadosAluno.InfoEE.Localidade;

                // The same comparison is made for the student, and the combined text overwrites
                // ResidenciaAluno.
                var cpAM = codPost.Codigo + "-" + codPost.CP3;

                if (a.Residencia != act.DadosAluno.InfoMorada.Residencia || cpAM != act.DadosAluno.InfoMorada.CodigoPostal || codPost.Localidade != act.DadosAluno.InfoMorada.Localidade)
                    formulaComNotas.ResidenciaAluno = act.DadosAluno.InfoMorada.Residencia + " " + act.DadosAluno.InfoMorada.CodigoPostal + " " + act.DadosAluno.InfoMorada.Localidade;

                var cfgEpocas = new ConsultaAlunos.Controllers.Admin.Conf.MatriculasElectronicas.EpocasController().GetEpocas();

                // Whenever a change request exists, the section from the initializer is replaced
                // with an empty one that has no day rows. It is filled only if the época setting
                // below allows it.
                formulaComNotas.AutorizacaoSaida = new FormulaSubAutorizacaoSaidaDaEscola();
                formulaComNotas.AutorizacaoSaida.lDias = new List<FormulaSubAutorizacaoSaidaDaEscola.Dias>();

                if (cfgEpocas.MostraAutorizacaoSaidaRenovacao)
                {
                    // The options come from the request. A single Dias row records the lunch-exit
                    // choice for Monday to Saturday, read from the request's DayOfWeek-keyed
                    // SaidasParaAlmoco.
                    formulaComNotas.AutorizacaoSaida = new FormulaSubAutorizacaoSaidaDaEscola()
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
                        lDias = new List<FormulaSubAutorizacaoSaidaDaEscola.Dias>()
                    };

                    formulaComNotas.AutorizacaoSaida.lDias.Add(new FormulaSubAutorizacaoSaidaDaEscola.Dias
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

            // Subjects chosen in this renewal, used to flag matching rows in the grades table.
            var disciplinas = new PreMatriculasDisciplinas10anoCollection().Where(PreMatriculasDisciplinas10ano.Columns.Fk_RenovacaoMatricula, r.Pk_RenovacaoMatricula10).Load().GetList();

            // The grades table for the student and the class's school year is disposed when the
            // block ends.
            using (var dt = iS.DaHabilitacoesParaImpressaoNovaConsulta(m.Fk_Aluno, t.AnoLectivo))
            {
                var formulaComNotasZ = new Relatorios.Alunos.EnrollmentForm.FormulaComNotas();
                // All values filled so far are copied into the graded formula. Its Disciplinas
                // list is then started fresh and filled only from the table rows.
                formulaComNotasZ = util.CopyValues(formulaComNotas, formulaComNotasZ);
                formulaComNotasZ.Disciplinas = new List<Relatorios.Alunos.EnrollmentForm.FormulaComNotas.Disciplina>();

                foreach (DataRow rrw in dt.Rows)
                {
                    // A row matches a chosen subject only when discipline, option group and type
                    // ids all agree. Try gives 0 for missing values.
                    var disc = disciplinas.Find(x => x.Fk_Disciplina == rrw.Try("idDisciplina", 0) && x.Fk_GrupoOpcaoDisciplinar == rrw.Try("IdGrupo", 0) && x.Fk_TipoDisciplina == rrw.Try("IdTipo", 0));

                    var disciplina = rrw.Try("Disciplina");
                    var exame = rrw.Try("Exame");
                    var final = rrw.Try("Final");

                    var a10 = rrw.Try("Ano10");
                    var a11 = rrw.Try("Ano11");
                    var a12 = rrw.Try("Ano12");

                    // Rows with no chosen subject are copied unchanged.
                    if (disc == null)
                        formulaComNotasZ.Disciplinas.Add(new Relatorios.Alunos.EnrollmentForm.FormulaComNotas.Disciplina
                        {
                            Disciplina = disciplina,
                            Exame = exame,
                            Final = final,
                            Ano10 = a10,
                            Ano11 = a11,
                            Ano12 = a12
                        });
                    else
                    {
                        // Chosen subjects with AnoEscolarMatriculaDisciplina 11 get no mark. For
                        // any other matched row, " X" is appended to the column of the current
                        // level: level 15 with Ano11 "14" becomes "14 X".
                        bool eDeEleicao = disc.AnoEscolarMatriculaDisciplina == 11;

                        if (m.Fk_Nivel == 14 && !eDeEleicao)
                            a10 += " X";
                        if (m.Fk_Nivel == 15 && !eDeEleicao)
                            a11 += " X";
                        if (m.Fk_Nivel == 16 && !eDeEleicao)
                            a12 += " X";

                        formulaComNotasZ.Disciplinas.Add(new Relatorios.Alunos.EnrollmentForm.FormulaComNotas.Disciplina
                        {
                            Disciplina = disciplina,
                            Exame = exame,
                            Final = final,
                            Ano10 = a10,
                            Ano11 = a11,
                            Ano12 = a12
                        });
                    }
                }

                // SetFormula is called with false while the table's using block is still open.
                formula.SetFormula(formulaComNotasZ, false);
            }

            // Returns the rendered PDF as bytes.
            return formula.ToPDF();
        }
    }
}
