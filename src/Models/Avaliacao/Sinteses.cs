/*
 * Builds the per-period evaluation summary shown for a student: one row per subject with its
 * grade, grade description and descriptive remark, plus the class team's global appreciation and
 * support measures. GetSintese and GetSinteseIntercalar first check the class configuration and
 * hand off to GetSinteseSemestres when the class uses semesters. Otherwise all three follow the
 * same path: find every class the enrolment touches, list the student's subjects in each, look up
 * grades and remarks, blank whatever the configuration does not publish, and add a Disciplina row.
 * GetNotaValorEdescricao and GetValorDescricaoNotaFormatada turn raw grade records into display
 * strings.
 */
using ConsultaAlunos.Models.Global;
using InovarDal;
using InovarDal.DALENSINOBASICO;
using InovarDal.DataStructRegular;
using InovarDal.IdentOrmModel;
using InovarMais.Core;
using InovarMais.Core.Data;
using InovarMais.Core.Extensions.Data;
using InovarServices;
using InovarServices.Angola;
using InovarServices.Consulta;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.GLOBAL_;
using InovarServices.Semestres;
using InovarServices.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Enumeracoes = InovarServices.Enumeracoes;
using MatriculaService = InovarServices.Consulta.MatriculaService;
using DataTables = InovarMais.Core.Data.DataTables;

namespace ConsultaAlunos.Models.Avaliacao
{
    /// <summary>
    /// Holds no state; each call creates its own service objects, so the methods can be called in
    /// any order.
    /// </summary>
    class Sinteses
    {
        /// <summary>
        /// Builds the interim summary for an enrolment. It receives no class id: it reads the class
        /// from the student details to decide semester mode, but it collects subjects from every
        /// class linked to the enrolment.
        /// </summary>
        internal SinteseApreciacao GetSinteseIntercalar(int matriculaId, Enumeracoes.TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService matricService = new MatriculaService();
            MatriculasNovoLayoutService matriculasNovoLayoutService = new MatriculasNovoLayoutService();
            TurmaServiceNovoLayout turmaServiceNovoLayout = new TurmaServiceNovoLayout();

            // Gets the distinct class ids reached from the enrolment through its lines, shift
            // offers and curricular offers. An enrolment with subjects in two classes yields both
            // ids, and each is processed in turn.
            List<int> listaTurmasDaMatricula = DataTables.Distinct(DB.Select("DISTINCT " + Turma.Columns.Pk_Turma)
                .From(Matricula.Schema)
                    .InnerJoin(LinhaMatricula.Fk_MatriculaColumn, Matricula.Pk_MatriculaColumn)
                    .InnerJoin(OfertaTurno.Pk_OfertaTurnoColumn, LinhaMatricula.Fk_OfertaTurnoColumn)
                    .InnerJoin(OfertaCurricular.Pk_OfertaCurricularColumn, OfertaTurno.Fk_OfertaCurricularColumn)
                    .InnerJoin(Turma.Pk_TurmaColumn, OfertaCurricular.Fk_TurmaColumn)
                .Where(Matricula.Columns.Pk_Matricula).IsEqualTo(matriculaId).ExecuteDataSet().Tables[0], Turma.Columns.Pk_Turma);

            // Only this class decides whether semester mode applies; the semester path then
            // receives the first id from the query above.
            int turmaId = matricService.GetStudentDetails(matriculaId, tipoEnsino).TurmaId;

            Conf.Turma turmaConfig = new Conf.Turma(turmaId, tipoEnsino);          
            if (turmaConfig.Conf.UsaSemestres)
            {
                return GetSinteseSemestres(matriculaId, listaTurmasDaMatricula.First(), tipoEnsino, periodo);
            }


            List<Disciplina> disciplinas = new List<Disciplina>();
            foreach (var item in listaTurmasDaMatricula)
            {
                Conf.Turma tConfig = new Conf.Turma(item, tipoEnsino);
                List<DTODisciplinaAluno> disciplinasAluno = turmaServiceNovoLayout.DaListaDisciplinasAlunoRegAvaliacoes(item, matriculaId, true);
                // Builds subject and option-group id pairs, since a subject is identified by both;
                // the same pair is used below to match grade records.
                IEnumerable<Tuple<int, int>> idsDiscip = disciplinasAluno.Select(x => Tuple.Create<int, int>(x.Pk_Disciplina, x.Fk_GrupoOpcaoDisciplinar));

                List<DTONotaAlineaSinteseAlunoDisciplina> notasSintesesAlunoDisciplinas = matriculasNovoLayoutService.DaNotasAlineasSinteseDoAlunoEDisciplinasIntercalar(item, matriculaId, idsDiscip, periodo, true);

                // Visibility is read per class, so one class's subjects can show grades while
                // another class's subjects stay blank for the same period.
                bool canShowIntercalarScores = tConfig.CanShowIntercalarScores(periodo);
                bool canShowSintesesIntercalares = tConfig.CanShowSintesesIntercalares(periodo);

                foreach (var disciplinaAluno in disciplinasAluno)
                {
                    // Records are matched on both subject id and option group. Hidden fields are
                    // blanked on this record itself before it is copied into the row.
                    DTONotaAlineaSinteseAlunoDisciplina notaSinteseDisciplinaAluno = notasSintesesAlunoDisciplinas.Find(x => disciplinaAluno.Pk_Disciplina == x.PK_Disciplina && disciplinaAluno.Fk_GrupoOpcaoDisciplinar == x.PK_GrupoOpcaoDisciplinar);

                    if (!canShowIntercalarScores)
                    {
                        notaSinteseDisciplinaAluno.Valor = "";
                        notaSinteseDisciplinaAluno.Descricao = "";
                    }
                    if (!canShowSintesesIntercalares)
                    {
                        notaSinteseDisciplinaAluno.Sintese = "";
                    }

                    disciplinas.Add(new Disciplina
                    {
                        Id = disciplinaAluno.Pk_Disciplina,
                        GrupoOpcaoId = disciplinaAluno.Fk_GrupoOpcaoDisciplinar,
                        Nome = disciplinaAluno.NomeDisciplina,
                        Nota = notaSinteseDisciplinaAluno.Valor,
                        DescricaoNota = notaSinteseDisciplinaAluno.Descricao,
                        Sintese = notaSinteseDisciplinaAluno.Sintese,
                        EAtividadeExtra = false
                    });
                }
            }
            // The global appreciation and support measures follow the configuration of the class
            // from the student details, not each class in the loop. When hidden, they stay empty
            // strings.
            bool canShowSintesesGlobaisIntercalare = turmaConfig.CanShowSintesesIntercalares(periodo);

            string apreciacao = "";
            string medidas = "";

            if (canShowSintesesGlobaisIntercalare)
            {
                EquipaPedagogicaSintesesIntercalare equipaSinteses = new ProfessorService().DaEquipaPedagogicaSintesesIntercalar(matriculaId, periodo);
                apreciacao = equipaSinteses.ApreciacaoGlobal;
                medidas = equipaSinteses.MedidasApoio;
            }

            return new SinteseApreciacao { Disciplinas = disciplinas, Apreciacao = apreciacao, Medidas = medidas };
        }

        /// <summary>
        /// Builds the end-of-period summary for an enrolment whose class is given by the caller.
        /// That class decides semester mode and whether the global appreciation is published.
        /// </summary>
        internal SinteseApreciacao GetSintese(int matriculaId, int idTurma, Enumeracoes.TiposEnsino tipoEnsino, int periodo)
        {
            Conf.Turma turmaConfig = new Conf.Turma(idTurma, tipoEnsino);         
            if (turmaConfig.Conf.UsaSemestres)
            {
                return GetSinteseSemestres(matriculaId, idTurma, tipoEnsino, periodo);
            }

            // When true, grades come from the per-student Angola evaluation (values CT1 to CT3)
            // instead of the regular grade records; see GetNotaValorEdescricao.
            bool isAngola = new ConsultaAlunos.Controllers.AppInfoController().GetIsAngola();

            MatriculaService matricService = new MatriculaService();
            MatriculasNovoLayoutService matriculasNovoLayoutService = new MatriculasNovoLayoutService();
            TurmaServiceNovoLayout turmaServiceNovoLayout = new TurmaServiceNovoLayout();

            // Supplies the student id and school year used for the Angola grades and for the extra
            // activities.
            MatriculaService.StudentDetail alunoDados = matricService.GetStudentDetails(matriculaId, tipoEnsino);

            List<int> listaTurmasDaMatricula = DataTables.Distinct(DB.Select("DISTINCT " + Turma.Columns.Pk_Turma)
                .From(Matricula.Schema)
                    .InnerJoin(LinhaMatricula.Fk_MatriculaColumn, Matricula.Pk_MatriculaColumn)
                    .InnerJoin(OfertaTurno.Pk_OfertaTurnoColumn, LinhaMatricula.Fk_OfertaTurnoColumn)
                    .InnerJoin(OfertaCurricular.Pk_OfertaCurricularColumn, OfertaTurno.Fk_OfertaCurricularColumn)
                    .InnerJoin(Turma.Pk_TurmaColumn, OfertaCurricular.Fk_TurmaColumn)
                .Where(Matricula.Columns.Pk_Matricula).IsEqualTo(matriculaId).ExecuteDataSet().Tables[0], Turma.Columns.Pk_Turma);

            List<Disciplina> disciplinas = new List<Disciplina>();
            foreach (var item in listaTurmasDaMatricula)
            {
                Conf.Turma tConfig = new Conf.Turma(item, tipoEnsino);

                List<DTODisciplinaAluno> disciplinasAluno = turmaServiceNovoLayout.DaListaDisciplinasAlunoRegAvaliacoes(item, matriculaId, true);
                IEnumerable<Tuple<int, int>> idsDiscip = disciplinasAluno.Select(x => Tuple.Create<int, int>(x.Pk_Disciplina, x.Fk_GrupoOpcaoDisciplinar));

                // Grades and remarks are gated separately. A class may publish remarks while
                // grades stay hidden, which leaves Nota and DescricaoNota empty but fills Sintese.
                bool showScores = tConfig.CanShowScores(periodo);
                bool showSinteses = tConfig.CanShowSinteses(periodo);

                List<DTONotaAlineaSinteseAlunoDisciplina> notasSintesesAlunoDisciplinas = matriculasNovoLayoutService.DaNotasAlineasSinteseDoAlunoEDisciplinas(matriculaId, idsDiscip, periodo, true, true);

                // Stays an empty object outside Angola mode, and GetNotaValorEdescricao then does
                // not read it.
                AlunoAvaliar notasAngola = new AlunoAvaliar();
                if (isAngola)
                {
                    notasAngola = new AvaliacaoPorAluno().GetAluno(alunoDados.AlunoId, alunoDados.AnoLectivo);
                }

                foreach (var disciplinaAluno in disciplinasAluno)
                {
                    string valorNota = "";
                    string descNota = "";
                    string sintese = "";

                    if (showScores)
                    {
                        DTONotaAlineaSinteseAlunoDisciplina notaSinteseDisciplinaAluno = notasSintesesAlunoDisciplinas.Find(x => disciplinaAluno.Pk_Disciplina == x.PK_Disciplina && disciplinaAluno.Fk_GrupoOpcaoDisciplinar == x.PK_GrupoOpcaoDisciplinar);

                        // Gets the raw value and description first, then merges them with the
                        // alinea values of the same record. Nulls are turned into empty strings
                        // before formatting, so the comparisons there work on text.
                        Tuple<string, string> vlDescN = GetNotaValorEdescricao(notaSinteseDisciplinaAluno, notasAngola, disciplinaAluno.Pk_Disciplina, disciplinaAluno.Fk_GrupoOpcaoDisciplinar, periodo, isAngola);
                        Tuple<string, string> formattedValues = GetValorDescricaoNotaFormatada(notaSinteseDisciplinaAluno.IsNota, notaSinteseDisciplinaAluno.NotaIsAlinea, true, vlDescN.Item1 != null ? vlDescN.Item1 : "", vlDescN.Item2 != null ? vlDescN.Item2 : "", notaSinteseDisciplinaAluno.AlineaValor != null ? notaSinteseDisciplinaAluno.AlineaValor : "", notaSinteseDisciplinaAluno.AlineaDescricao != null ? notaSinteseDisciplinaAluno.AlineaDescricao : "");
                        valorNota = formattedValues.Item1;
                        descNota = formattedValues.Item2;
                    }
                    if (showSinteses)
                    {
                        // The record is looked up again with the same key because the grade lookup
                        // above runs only when scores are shown.
                        sintese = notasSintesesAlunoDisciplinas.Find(x => disciplinaAluno.Pk_Disciplina == x.PK_Disciplina && disciplinaAluno.Fk_GrupoOpcaoDisciplinar == x.PK_GrupoOpcaoDisciplinar).Sintese;
                    }

                    disciplinas.Add(new Disciplina
                    {
                        Id = disciplinaAluno.Pk_Disciplina,
                        GrupoOpcaoId = disciplinaAluno.Fk_GrupoOpcaoDisciplinar,
                        Nome = disciplinaAluno.NomeDisciplina,
                        Nota = valorNota,
                        DescricaoNota = descNota,
                        Sintese = sintese,
                        EAtividadeExtra = false
                    });
                }

                // Picks the cut-off date for extra activities from the period number: 2 uses
                // Fim2P, 3 uses Fim3P, and 1 or any other value falls back to Fim1P.
                DateTime fimDisciplinasPeriodo = tConfig.Conf.Fim1P;
                if (periodo == 2) { fimDisciplinasPeriodo = tConfig.Conf.Fim2P; }
                else if (periodo == 3) { fimDisciplinasPeriodo = tConfig.Conf.Fim3P; }
                // Extra activities are added after this class's subjects, with Id -9999 and
                // GrupoOpcaoId 0, so consumers must use EAtividadeExtra to tell them apart. They
                // never carry a grade, and their remark follows this class's remark flag.
                foreach (var ativEx in i9.Services.AtividadesExtra.Services.ConsultaService.GetAvaliacaoAluno(alunoDados.AlunoId, alunoDados.AnoLectivo, periodo, fimDisciplinasPeriodo).Value)
                {
                    disciplinas.Add(new Disciplina
                    {
                        Id = -9999,
                        GrupoOpcaoId = 0,
                        Nome = ativEx.Nome,
                        Nota = "",
                        DescricaoNota = "",
                        Sintese = showSinteses && ativEx.Sintese != null ? ativEx.Sintese : "",                        
                        EAtividadeExtra = true
                    });
                }
            }
            // Publication of the global appreciation is decided once, by the class passed in,
            // after all classes are processed.
            bool canShowSinteses = turmaConfig.CanShowSinteses(periodo);

            string apreciacao = "";
            string medidas = "";

            if (canShowSinteses)
            {
                ProfessorService professorService = new ProfessorService();
                EquipaPedagogicaSintese equipaSinteses = professorService.DaEquipaPedagogicaSinteses(matriculaId, periodo);
                apreciacao = equipaSinteses.ApreciacaoGlobal;
                medidas = equipaSinteses.MedidasApoio;
            }

            return new SinteseApreciacao { Disciplinas = disciplinas, Apreciacao = apreciacao, Medidas = medidas };
        }

        /// <summary>
        /// Semester variant: grades come from evaluation moments and remarks from the descriptive
        /// remark service. Publication is controlled by each class's extra semester configuration
        /// rather than by the regular class settings.
        /// </summary>
        internal SinteseApreciacao GetSinteseSemestres(int matriculaId, int idTurma, Enumeracoes.TiposEnsino tipoEnsino, int periodo)
        {
            bool isAngola = new ConsultaAlunos.Controllers.AppInfoController().GetIsAngola();
            MatriculaService matricService = new MatriculaService();
            MatriculasNovoLayoutService matriculasNovoLayoutService = new MatriculasNovoLayoutService();
            TurmaServiceNovoLayout turmaServiceNovoLayout = new TurmaServiceNovoLayout();

            MatriculaService.StudentDetail alunoDados = matricService.GetStudentDetails(matriculaId, tipoEnsino);

            List<int> listaTurmasDaMatricula = DataTables.Distinct(DB.Select("DISTINCT " + Turma.Columns.Pk_Turma)
                .From(Matricula.Schema)
                    .InnerJoin(LinhaMatricula.Fk_MatriculaColumn, Matricula.Pk_MatriculaColumn)
                    .InnerJoin(OfertaTurno.Pk_OfertaTurnoColumn, LinhaMatricula.Fk_OfertaTurnoColumn)
                    .InnerJoin(OfertaCurricular.Pk_OfertaCurricularColumn, OfertaTurno.Fk_OfertaCurricularColumn)
                    .InnerJoin(Turma.Pk_TurmaColumn, OfertaCurricular.Fk_TurmaColumn)
                .Where(Matricula.Columns.Pk_Matricula).IsEqualTo(matriculaId).ExecuteDataSet().Tables[0], Turma.Columns.Pk_Turma);

            // These flags are set again for each class while looping, so a class with no settings
            // for this period shows neither grades nor remarks.
            bool canShowMomentosDisciplinas = false;
            bool canShowMomentosSintese = false;

            List<Disciplina> disciplinas = new List<Disciplina>();
            foreach (int item in listaTurmasDaMatricula)
            {
                IDadosExtraTurmaService dxts = new DadosExtraTurmaService();
                // Reads the per-class semester settings: the list of evaluation periods and, for
                // each period, its publish flags.
                ConfigTurmaAvaliacaoSemestres configExtraTurmaSemestres = dxts.Get<ConfigTurmaAvaliacaoSemestres>(item);

                List<OrganizacaoPeriodo> periodosAvaliacao = new List<OrganizacaoPeriodo>();
                // Builds a one-item list holding the period whose Id equals periodo, or null when
                // the class has no such period; it is passed to the moments lookup as the periods
                // to evaluate.
                periodosAvaliacao.Add(configExtraTurmaSemestres.Periodos.FirstOrDefault(x => x.Id == periodo));
                ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos configPeriodoSelecionado = configExtraTurmaSemestres.ConfigExtra.FirstOrDefault(x => x.IdPeriodo == periodo);

                List<DTODisciplinaAluno> disciplinasAluno = turmaServiceNovoLayout.DaListaDisciplinasAlunoRegAvaliacoes(item, matriculaId, true);


                if (configPeriodoSelecionado != null)
                {
                    canShowMomentosDisciplinas = configPeriodoSelecionado.Publicar;
                    canShowMomentosSintese = configPeriodoSelecionado.PublicarSinteses;
                }
                else
                {
                    canShowMomentosDisciplinas = false;
                    canShowMomentosSintese = false;
                }

                AlunoAvaliar notasAngola = new AlunoAvaliar();
                if (isAngola)
                {
                    notasAngola = new AvaliacaoPorAluno().GetAluno(alunoDados.AlunoId, alunoDados.AnoLectivo);
                }

                foreach (DTODisciplinaAluno dAluno in disciplinasAluno)
                {
                    string valorNota = "";
                    string descNota = "";
                    string sintese = "";

                    if (canShowMomentosDisciplinas)
                    {                        
                        // Only the first moment record returned for the subject is used; when none
                        // comes back, the grade stays blank.
                        DTONotasFaltasMomento dadosMomento = InovarServices.Semestres.AvaliacaoService.GetAvaliacoesDosMomentosDaDisciplina(matriculaId, item, dAluno.Pk_Disciplina, dAluno.Fk_GrupoOpcaoDisciplinar, dAluno.IdTipoDisciplina, periodosAvaliacao, "", "", true).FirstOrDefault();
                        if (dadosMomento != null)
                        {
                            Tuple<string, string> formattedValues = GetValorDescricaoNotaFormatada(dadosMomento.TemNota, dadosMomento.NotaIsAlinea, true, dadosMomento.Nota != null ? dadosMomento.Nota : "", dadosMomento.NotaDescricao != null ? dadosMomento.NotaDescricao : "", dadosMomento.AlineaAbreviatura != null ? dadosMomento.AlineaAbreviatura : "", dadosMomento.AlineaDescricao != null ? dadosMomento.AlineaDescricao : "");
                            valorNota = formattedValues.Item1;
                            descNota = formattedValues.Item2;
                        }
                    }
                    if (canShowMomentosSintese)
                    {
                        // Fetches the remark text for the subject in this period and school year,
                        // only when the class publishes remarks.
                        sintese = AvaliacaoSintesesService.GetSintesesDescritiva(matriculaId, dAluno.Pk_Disciplina, periodo, dAluno.Fk_GrupoOpcaoDisciplinar, dAluno.IdTipoDisciplina, alunoDados.AnoLectivo, "", "");
                    }


                    disciplinas.Add(new Disciplina
                    {
                        Id = dAluno.Pk_Disciplina,
                        GrupoOpcaoId = dAluno.Fk_GrupoOpcaoDisciplinar,
                        Nome = dAluno.NomeDisciplina,
                        Nota = valorNota,
                        DescricaoNota = descNota,
                        Sintese = sintese,
                        EAtividadeExtra = false
                    });
                }
            }

            string apreciacao = "";
            string medidas = "";

            // Uses the remark flag as left by the last class processed. With no classes it stays
            // false, so the appreciation and measures are empty strings.
            if (canShowMomentosSintese)
            {
                ProfessorService professorService = new ProfessorService();
                EquipaPedagogicaSintese equipaSinteses = professorService.DaEquipaPedagogicaSinteses(matriculaId, periodo);
                apreciacao = equipaSinteses.ApreciacaoGlobal;
                medidas = equipaSinteses.MedidasApoio;
            }

            return new SinteseApreciacao { Disciplinas = disciplinas, Apreciacao = apreciacao, Medidas = medidas };
        }

        /// <summary>
        /// Returns the raw value and description pair for one subject. In regular mode,
        /// NotaFantasia 'Satisfaz' with Valor '3' and Descricao 'Suficiente' gives ('Satisfaz (3)',
        /// 'Satisfaz (Suficiente)'); without NotaFantasia, Valor and Descricao are returned
        /// unchanged.
        /// </summary>
        private Tuple<string, string> GetNotaValorEdescricao(DTONotaAlineaSinteseAlunoDisciplina notaRegular, AlunoAvaliar notasAngola, int idDiscip, int idGrupoDiscip, int periodo, bool isAngola)
        {
            string valorNota = "";
            string descNota = "";
            if (!isAngola)
            {
                valorNota = notaRegular.Valor;
                descNota = notaRegular.Descricao;
                if (!string.IsNullOrEmpty(notaRegular.NotaFantasia))
                {
                    valorNota = notaRegular.NotaFantasia + " (" + notaRegular.Valor + ")";
                    descNota = notaRegular.NotaFantasia + " (" + notaRegular.Descricao + ")";
                }
            }
            else
            {
                // In Angola mode the subject is found by subject id and group id; if it is absent,
                // both strings come back empty.
                var notasDisciplina = notasAngola.Disciplinas.Find(x => x.DisciplinaId == idDiscip && x.GrupoId == idGrupoDiscip);
                if (notasDisciplina == null)
                {
                    return new Tuple<string, string>(valorNota, descNota);
                }
                // Periods 1 to 3 select CT1 to CT3, and any other period leaves both strings
                // empty. The description repeats the value, for example ('14', '14').
                switch (periodo)
                {
                    case 1 : valorNota = notasDisciplina.CT1; break;
                    case 2 : valorNota = notasDisciplina.CT2; break;
                    case 3 : valorNota = notasDisciplina.CT3; break;
                }
                descNota = valorNota;
            }
            return new Tuple<string, string>(valorNota, descNota);
        }

        /// <summary>
        /// Appends alinea text to a grade when the grade is an alinea and its abbreviation differs
        /// from the value; otherwise the inputs come back unchanged. For example, temNota true,
        /// value '4', abbreviation 'B', description 'Bom' and alinea description 'Bom desempenho'
        /// give ('4 - B', 'Bom | B - Bom desempenho').
        /// </summary>
        private Tuple<string, string> GetValorDescricaoNotaFormatada(bool temNota, bool notaIsAlinea, bool notasAlineasSimultaneo, string valorNota, string descNota, string alineaAbreviatura, string alineaDescricao)
        {
            if (notasAlineasSimultaneo && notaIsAlinea && alineaAbreviatura != valorNota)
            {
                // The ' - ' separator is added only when there is a grade and the abbreviation is
                // not blank; with temNota false, value '' and abbreviation 'B', the value becomes
                // 'B'.
                valorNota = $"{valorNota}{((string.IsNullOrWhiteSpace(alineaAbreviatura) || !temNota) ? "" : " - ")}{alineaAbreviatura}";
                // With no grade description, the alinea description replaces it entirely, for
                // example ('4 - B', 'Bom desempenho').
                if (string.IsNullOrWhiteSpace(descNota)) { return Tuple.Create<string, string>(valorNota, alineaDescricao); }
                if (!string.IsNullOrWhiteSpace(alineaAbreviatura) || !string.IsNullOrWhiteSpace(alineaDescricao))
                {
                    List<string> lstDescricoes = new List<string>();
                    if (!string.IsNullOrWhiteSpace(alineaAbreviatura)) { lstDescricoes.Add(alineaAbreviatura); }
                    // An alinea description equal to the abbreviation is added only once.
                    if (!string.IsNullOrWhiteSpace(alineaDescricao) && alineaDescricao != alineaAbreviatura) { lstDescricoes.Add(alineaDescricao); }
                    if (lstDescricoes.Count > 0)
                    {
                        descNota = $"{descNota} | {string.Join(" - ", lstDescricoes)}";
                    }
                }
            }

            return Tuple.Create(valorNota, descNota);
        }

        /// <summary>
        /// Result of each summary method: subject rows in class order, plus the team's global
        /// appreciation and support measures, which are empty when not published.
        /// </summary>
        internal class SinteseApreciacao
        {
            public List<Disciplina> Disciplinas { get; set; }
            public string Apreciacao { get; set; }
            public string Medidas { get; set; }

        }
        /// <summary>
        /// One display row; Nota, DescricaoNota and Sintese hold empty strings when their part is
        /// not published.
        /// </summary>
        internal class Disciplina
        {
            public int Id { get; set; }
            public int GrupoOpcaoId { get; set; }
            public string Nome { get; set; }
            public string Nota { get; set; }
            public string DescricaoNota { get; set; }
            public string Sintese { get; set; }
            public bool EAtividadeExtra { get; set; }
        }
    }
}
