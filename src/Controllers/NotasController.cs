/*
 * Serves JSON GET routes in a Nancy module that report a student's grades. These cover the full
 * grade list for an enrolment, whether objectives apply to a teaching type, mean and standard
 * deviation per assessment instrument, and per-module grades for professional and vocational
 * courses in one period. Every route except usaObjetivos calls MenuAuthorizer first. The
 * enrolment-based routes then call AllowedStudent, before any grade data is read. The module-grade
 * helpers share one pattern: load the module rows, pick a date window from the class
 * configuration, drop rows dated outside it, and map the rest to ModuloNota ordered by module
 * order.
 */
using System;
using System.Collections.Generic;
using Nancy;
using Nancy.Extensions;
using System.Linq;
using Nancy.ModelBinding;
using Nancy.Security;
using InovarServices;
using InovarServices.Consulta;
using InovarDal.DataStructRegular;
using InovarProfissionalDAL.DAL;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Statistical;
using Telerik.Reporting;
using Telerik.Reporting.Processing;
using ConsultaAlunos.Helpers;
using System.Web.Security;
using InovarServices.Enumeracoes;
using InstrumentosDeAvaliacao = InovarServices.ModelosDeInstrumentosDeAvaliacao.InstrumentosDeAvaliacao;

namespace ConsultaAlunos.Controllers
{
    /// <summary>
    /// The module keeps no fields, so each request builds its own services and configuration
    /// objects in locals.
    /// </summary>
    public class NotasController : SecureNancyModule
    {
        /// <summary>
        /// True only for ProfissionalN1 when the configuration loaded with key 1 has
        /// UsaObjetivosDeAvaliacao set; any other teaching type gives false. The configuration is
        /// loaded on every call, before the teaching type is compared.
        /// </summary>
        private bool UsaObjetivosSybenia(TiposEnsino tipoEnsino)
        {
            var config = new InovarProfissionalDAL.DAL.Configuracao(1);
            return tipoEnsino == TiposEnsino.ProfissionalN1
                && config.UsaObjetivosDeAvaliacao
                ;
        }

        /// <summary>
        /// Returns the service's list unchanged, and the route serializes it as is.
        /// </summary>
        private List<InstrumentosCriteriosService.Nota> GetNotas(int matriculaId, TiposEnsino tipoEnsino)
        {
            return InstrumentosCriteriosService.GetNotas(matriculaId, tipoEnsino);
        }

        /// <summary>
        /// Summarises every grade recorded against an instrument in a school year, not one
        /// student's. Grades that are not purely numeric are skipped, so for "12", "14" and "A"
        /// only 12 and 14 count, and Media becomes "13.00".
        /// </summary>
        private Estatistica GetEstatistica(int instrumentoId, int anoLetivo)
        {
            var marcacao = InstrumentosDeAvaliacao.Marcacao(instrumentoId, anoLetivo);

            var notasFloat = marcacao.Notas
                .Where(x => x.Nota.IsOnlyNumeric())
                .Select(x =>
                    double.Parse(x.Nota)
                ); ;

            // With no numeric grades both properties stay null, so no mean is computed over an
            // empty sequence.
            if (notasFloat.Count() == 0)
                return new Estatistica();

            // Both figures are returned as strings with two decimals, formatted with the current
            // culture's decimal separator.
            var media = notasFloat.Mean().ToString("0.00");
            var desvo = notasFloat.StandardDeviation().ToString("0.00");

            return new Estatistica()
            {
                Media = media,
                DesvioPadrao = desvo
            };

        }

        public NotasController()
            : base()
        {
            // tipoEnsino arrives as an int and is cast straight to the enum, so a number with no
            // named member is passed on unchanged.
            Get["api/notas/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                int matriculaId = p.matriculaId;
                TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;

                // The menu check comes first, then the enrolment check, and grade data is read
                // only after both.
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Notas, tipoEnsino);

                // Casting through object lets this compile whatever CurrentUser's static type is;
                // at run time a user that is not a UserIdentity raises InvalidCastException.
                var studentId = (UserIdentity)(object)this.Context.CurrentUser;
                AllowedStudent.ByIdMatricula(matriculaId, studentId, tipoEnsino);

                return Response
                    .AsJson(GetNotas(matriculaId, tipoEnsino), HttpStatusCode.OK);
            };

            // Only the teaching type is read here; the answer depends on the school configuration,
            // not on the current user.
            Get["api/usaObjetivos/{tipoEnsino:int}"] = p =>
            {
                TiposEnsino tipoEnsino = (TiposEnsino)(int)p.tipoEnsino;


                return Response
                    .AsJson(UsaObjetivosSybenia(tipoEnsino), HttpStatusCode.OK);
            };

            // Only menu visibility is checked here, because the statistics are built from all
            // grades of the instrument in that year.
            Get["api/notas/estatistica/{instrumentoId:int}/{anoLetivo:int}"] = p =>
            {
                int instrumentoId = p.instrumentoId;
                int anoLetivo = p.anoLetivo;

                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Notas);

                return Response
                    .AsJson(GetEstatistica(instrumentoId, anoLetivo), HttpStatusCode.OK);
            };


            // intercalar picks the menu item that must be visible: AvaliacoesIntercalares when
            // true, AvaliacoesFimPeriodo when false. Both checks, like the enrolment check, use
            // ProfissionalN1.
            Get["api/notas/modulos/profissional/{matriculaId:int}/{periodo:int}/{disciplinaId:int}/{intercalar:bool}"] = p =>
            {
                int matriculaId = p.matriculaId;
                int periodo = p.periodo;
                int disciplinaId = p.disciplinaId;
                bool intercalar = p.intercalar;

                if (intercalar)
                {
                    MenuAuthorizer.ThrowIfNotVisible(
                        MenuAuthorizer.Item.AvaliacoesIntercalares,
                        TiposEnsino.ProfissionalN1
                    );
                }

                if (!intercalar)
                {
                    MenuAuthorizer.ThrowIfNotVisible(
                        MenuAuthorizer.Item.AvaliacoesFimPeriodo,
                        TiposEnsino.ProfissionalN1
                    );
                }

                var studentId = (UserIdentity)(object)this.Context.CurrentUser;
                AllowedStudent.ByIdMatricula(matriculaId, studentId, TiposEnsino.ProfissionalN1);

                return Response
                    .AsJson(GetNotasModulosProfissionalNoPeriodo(matriculaId, periodo, disciplinaId, intercalar), HttpStatusCode.OK);
            };

            // Vocational modules are checked as BasicoN1 and always against AvaliacoesFimPeriodo.
            // grupoOpcaoId is passed through to locate the enrolment line.
            Get["api/notas/modulos/vocacional/{matriculaId:int}/{periodo:int}/{disciplinaId:int}/{grupoOpcaoId:int}"] = p =>
            {
                MenuAuthorizer.ThrowIfNotVisible(
                    MenuAuthorizer.Item.AvaliacoesFimPeriodo,
                    TiposEnsino.BasicoN1
                );

                int matriculaId = p.matriculaId;
                int periodo = p.periodo;
                int disciplinaId = p.disciplinaId;
                int grupoOpcaoId = p.grupoOpcaoId;

                var studentId = (UserIdentity)(object)this.Context.CurrentUser;
                AllowedStudent.ByIdMatricula(matriculaId, studentId, TiposEnsino.BasicoN1);

                return Response
                    .AsJson(GetNotasModulosVocacionalNoPeriodo(matriculaId, periodo, disciplinaId, grupoOpcaoId), HttpStatusCode.OK);
            };
        }

        /// <summary>
        /// Returns the professional module grades of one discipline whose grade date falls in the
        /// chosen period. Classes configured with semesters go to the semester variant. Otherwise
        /// the period is 1, 2 or 3, and any value other than 2 or 3 is treated as period 1.
        /// </summary>
        private List<ModuloNota> GetNotasModulosProfissionalNoPeriodo(int matriculaId, int periodo, int disciplinaId, bool intercalar)
        {
            var service = new InovarServices.Consulta.MatriculaService();
            var daoMatricula = new InovarProfissionalDAL.DAL.MatriculaService();

            var matricula = service.GetStudentDetails(matriculaId, TiposEnsino.ProfissionalN1);

            var turma = new ConsultaAlunos.Models.Conf.Turma(matricula.TurmaId, TiposEnsino.ProfissionalN1);
            // The branch sits after the student and class are loaded because the class
            // configuration decides which window rules apply; the semester variant reloads
            // everything itself.
            if (turma.Conf.UsaSemestres)
                return GetNotasModulosProfissionalNoPeriodoSemestres(matriculaId, periodo, disciplinaId, intercalar);


            // The enrolment line for the discipline is looked up first, and its curricular offer
            // is derived from that line; both feed the module query below.
            var lpk_LinhaMatricula = daoMatricula.DaIDLinhaMatriculaPelaMatriculaDisciplina(matriculaId, disciplinaId);
            var lpk_OfertaCurricular = daoMatricula.DaIdOfertaCurricularPelaLinhaMatricula(lpk_LinhaMatricula);


            int MatAlunoId = matricula.AlunoId;


            //apanha a config geral do escola 1
            var confEscola = new InovarProfissionalDAL.DAL.Configuracao(
                InovarProfissionalDAL.DAL.Configuracao.Columns.Fk_Escola,
                1 //escola 1 aka prof
            );

            //o q define os periodos em q publica as notas
            //estas preferências podem ser alteradas na turma na
            //IE
            var daoDadosExtraServ = new InovarServices.DadosExtraTurmaProfissionalService();
            var daoDadosExtraInterface = (IDadosExtraTurmaService)daoDadosExtraServ;
            var turmaDados = daoDadosExtraInterface.Get<ConfigTurmaAvaliacao>(matricula.TurmaId);


            List<InovarProfissionalDAL.DALDTOs.DTOMatriculaDeAlunoEmModulo> result =
                daoMatricula.DaModulosMatriculaDisciplinaDosAnosTurmas(
                    lpk_LinhaMatricula,
                    lpk_OfertaCurricular,
                    MatAlunoId,
                    disciplinaId,
                    confEscola.OrdemNaturalModulos,
                    confEscola.AnoCurricular123
                );


            //verificar se as notas podem ser visíveis
            //se não podem sai logo para zerar o result
            if (periodo != 2 && periodo != 3 && !turmaDados.Publicar1P && !intercalar)
                return new List<ModuloNota>();

            if (periodo == 2 && !turmaDados.Publicar2P && !intercalar)
                return new List<ModuloNota>();

            if (periodo == 3 && !turmaDados.Publicar3P && !intercalar)
                return new List<ModuloNota>();



            //verificar se as notas se for intercalar pode mostrar
            //se não sai logo para zerar o result
            if (periodo != 2 && periodo != 3 && !turmaDados.Publicar1PIntercalar && intercalar)
                return new List<ModuloNota>();

            // Intercalar flags are read only when intercalar is true and end-of-period flags only
            // when it is false, so for any request exactly one of these six checks can apply.
            if (periodo == 2 && !turmaDados.Publicar2PIntercalar && intercalar)
                return new List<ModuloNota>();

            if (periodo == 3 && !turmaDados.Publicar3PIntercalar && intercalar)
                return new List<ModuloNota>();


            // The default window is period 1, from Inicio1P to the day before Inicio2P; if
            // Inicio2P falls on a Monday, termo is the Sunday before it.
            var inicio = turma.Conf.Inicio1P;
            var termo = turma.Conf.Inicio2P.AddDays(-1);

            if (periodo == 2)
            {
                inicio = turma.Conf.Inicio2P;
                termo = turma.Conf.Inicio3P.AddDays(-1);
            }
            else if (periodo == 3)
            {
                inicio = turma.Conf.Inicio3P;
                // Period 3 runs to 31 August of the year in which Fim3P falls, not to Fim3P
                // itself.
                termo = new DateTime(turma.Conf.Fim3P.Year, 8, 31);
            }

            // For interim grades the window keeps the same period start but ends at that period's
            // Intercalar date, so periodo 2 gives Inicio2P to Intercalar2P.
            if (intercalar)
            {
                inicio = turma.Conf.Inicio1P;
                termo = turma.Conf.Intercalar1P;

                if (periodo == 2)
                {
                    inicio = turma.Conf.Inicio2P;
                    termo = turma.Conf.Intercalar2P;
                }
                else if (periodo == 3)
                {
                    inicio = turma.Conf.Inicio3P;
                    termo = turma.Conf.Intercalar3P;
                }
            }

            // Rows with no grade date are dropped along with those outside the window, so an
            // undated grade is never shown.
            result.RemoveAll(x =>
                !x._DataNota_Date.HasValue ||
                !x._DataNota_Date.Value.IsBetween(
                    inicio,
                    termo
                )
            );
            // For this discipline Id, the rows whose module line GetLinhaMatricModulosFCT returns
            // are also removed; the lookup runs only when rows remain after the date filter.
            if (disciplinaId == 323) {
                if (result.Any())
                {
                    List<int> lpks = result.Select(x => x.Pk_LinhaMatriculaModulo).ToList();
                    if (lpks.Any())
                    {
                        var dao = new InovarProfissionalDAL.DAL.ModuloService();
                        List<int> LpksMRemover = dao.GetLinhaMatricModulosFCT(lpks);
                        result.RemoveAll(x => LpksMRemover.Contains(x.Pk_LinhaMatriculaModulo));
                    }
                }
            }
            // Rows are ordered by Ordem before mapping, and Nota is turned into text with
            // ToString.
            return result
                .OrderBy(x => x.Ordem)
                .Select(x => new ModuloNota()
                {
                    Descricao = x.NomeModulo, 
                    Nota = x.Nota.ToString(),
                })
                .ToList();

        }

        /// <summary>
        /// Semester version: periodo is matched against the Id of the semester keys in
        /// ConfigSemestres, and the window comes from that semester rather than from fixed period
        /// dates.
        /// </summary>
        private List<ModuloNota> GetNotasModulosProfissionalNoPeriodoSemestres(int matriculaId, int periodo, int disciplinaId, bool intercalar)
        {
            var service = new InovarServices.Consulta.MatriculaService();
            var daoMatricula = new InovarProfissionalDAL.DAL.MatriculaService();

            var matricula = service.GetStudentDetails(matriculaId, TiposEnsino.ProfissionalN1);

            var turma = new ConsultaAlunos.Models.Conf.Turma(matricula.TurmaId, TiposEnsino.ProfissionalN1);

            var lpk_LinhaMatricula = daoMatricula.DaIDLinhaMatriculaPelaMatriculaDisciplina(matriculaId, disciplinaId);
            var lpk_OfertaCurricular = daoMatricula.DaIdOfertaCurricularPelaLinhaMatricula(lpk_LinhaMatricula);

            int MatAlunoId = matricula.AlunoId;


            //apanha a config geral do escola 1
            var confEscola = new InovarProfissionalDAL.DAL.Configuracao(
                InovarProfissionalDAL.DAL.Configuracao.Columns.Fk_Escola,
                1 //escola 1 aka prof
            );

            //o q define os periodos em q publica as notas
            //estas preferências podem ser alteradas na turma na
            //IE
            var daoDadosExtraServ = new InovarServices.DadosExtraTurmaProfissionalService();
            var daoDadosExtraInterface = (IDadosExtraTurmaService)daoDadosExtraServ;
            var turmaDados = daoDadosExtraInterface.Get<ConfigTurmaAvaliacao>(matricula.TurmaId);


            var result =
                daoMatricula.DaModulosMatriculaDisciplinaDosAnosTurmas(
                    lpk_LinhaMatricula,
                    lpk_OfertaCurricular,
                    MatAlunoId,
                    disciplinaId,
                    confEscola.OrdemNaturalModulos,
                    confEscola.AnoCurricular123
                );




            // No key matching periodo gives an empty list, as does a matching semester whose
            // config is null or has Publicar off.
            var semestre = turma.Conf.ConfigSemestres.Keys
                .FirstOrDefault(
                x => x.Id == periodo
                );


            if (semestre == null)
                return new List<ModuloNota>();



            if (turma.Conf.ConfigSemestres[semestre] == null
                || !turma.Conf.ConfigSemestres[semestre].Publicar)
                return new List<ModuloNota>();

            //inicio e termo default
            var inicio = semestre.Inicio;
            var termo = semestre.Fim;

            // A semester whose PeriodoClassico is 3 runs to 31 August of its Fim year, unless a
            // branch below sets termo again.
            if (semestre.PeriodoClassico == 3)
            {
                termo = new DateTime(semestre.Fim.Year, 8, 31);
            }


            if (!intercalar)
            {
                // For end-of-period grades the window stretches to the day before the next regular
                // semester that starts after this one ends. It takes the first such key in the
                // dictionary's enumeration order; with none found, termo keeps its value from
                // above.
                var proximoSemestre = turma.Conf.ConfigSemestres.Keys
                    .FirstOrDefault(x => !x.Intercalar && x.Inicio > semestre.Fim);

                if (proximoSemestre != null)
                {
                    termo = proximoSemestre.Inicio.AddDays(-1);
                }
            }
            else
            {
                // Interim windows end at the semester's own Fim, which overrides the 31 August
                // rule above.
                termo = semestre.Fim;

                //neste caso termo é o dia de fim do interm deste semestre
                //e o inicio é o fim do semestre anterior ou primeiro dia do ano
                //se não tiver semestre anterior

                //o algoritm sugerido aqui p achar o semestre anterior é o seguinte
                //ordenar semestres pela data de inicio e achar o index deste na lista
                //index anterior nesta lista é se necessário o semestre anterior
                //se der erro o index é o semestre atual e nesse caso inicio da consulta
                //tem q ser o primeiro dia do ano

                var lOrdenado = new List<int>();

                // Builds a timeline with each regular semester by start date, followed by its
                // interim entries that have an end date, ordered by Fim. For example, regular 10
                // and 20 with interim 11 based on 10 and interim 21 based on 20 give [10, 11, 20,
                // 21].
                var ip =
                    turma.Conf.ConfigSemestres.Keys
                    .ToList()
                    .Where(x => !x.Intercalar)
                    .OrderBy(x
                        => x.Inicio
                    );

                var laux =
                    turma.Conf.ConfigSemestres.Keys
                    .ToList()
                    .Where(x =>
                        x.Intercalar && x.TemDataFim()
                    ).ToList();

                foreach (var l in ip)
                {
                    lOrdenado.Add(l.Id);

                    var pegaIntercalar =
                        laux.FindAll(x =>
                            x.IdOrganizacaoPeriodoBase == l.Id
                        );

                    lOrdenado.AddRange(
                        pegaIntercalar
                        .OrderBy(x => x.Fim)
                        .Select(x => x.Id)
                    );
                }

                var index = lOrdenado.IndexOf(semestre.Id);
                // The start comes from the entry just before this one in the timeline. For the
                // first entry (index 0) it is the entry itself. If the Id is absent, IndexOf gives
                // -1, and the first entry is used, as for index 0.
                int indexAnterior = index <= 0 ? 0 : index - 1;

                // In that example, interim 21 has index 3, and the entry before it is 20; since 20
                // is regular, inicio becomes its Inicio, whereas an interim entry would give its
                // Fim. lOrdenado must hold at least one Id, because lOrdenado[0] is read when
                // index is 0 or -1.
                var proximoIntercalarEAnterior = turma.Conf.ConfigSemestres.Keys
                    .ToList()
                    .FirstOrDefault(x => x.Id == lOrdenado[indexAnterior]);

                if (proximoIntercalarEAnterior != null)
                {
                    inicio = proximoIntercalarEAnterior.Intercalar ? proximoIntercalarEAnterior.Fim : proximoIntercalarEAnterior.Inicio;
                }
            }

            // Applies the same date filter as the non-semester method, using the window worked out
            // above.
            result.RemoveAll(x =>
                !x._DataNota_Date.HasValue ||
                !x._DataNota_Date.Value.IsBetween(
                    inicio,
                    termo
                )
            );
            // Applies the same removal for this discipline Id as the non-semester method, again
            // only when rows remain.
            if (disciplinaId == 323)
            {
                if (result.Any())
                {
                    List<int> lpks = result.Select(x => x.Pk_LinhaMatriculaModulo).ToList();
                    if (lpks.Any())
                    {
                        var dao = new InovarProfissionalDAL.DAL.ModuloService();
                        List<int> LpksMRemover = dao.GetLinhaMatricModulosFCT(lpks);
                        result.RemoveAll(x => LpksMRemover.Contains(x.Pk_LinhaMatriculaModulo));
                    }
                }
            }
            return result
                .OrderBy(x => x.Ordem)
                .Select(x => new ModuloNota()
                {
                    Descricao = x.NomeModulo,
                    Nota = x.Nota.ToString(),
                })
                .ToList();

        }

        /// <summary>
        /// Vocational grades use fixed period dates: periods 2 and 3 use their own start and end,
        /// and any other value gives Inicio1P to Fim1P. There is no interim window here.
        /// </summary>
        private List<ModuloNota> GetNotasModulosVocacionalNoPeriodo(int matriculaId, int periodo, int disciplinaId, int grupoOpcaoId)
        {
            var matriculaService = new InovarServices.Consulta.MatriculaService();
            var daoMatricula = new InovarServices.EnsinoBasico.Vocacional.MatriculaService();
            var daoEBMatric = new InovarServices.EnsinoBasico.MatriculaService();

            var matricula = matriculaService.GetStudentDetails(matriculaId, TiposEnsino.BasicoN1);

            // grupoOpcaoId is part of the lookup key, together with the enrolment and the
            // discipline.
            var lpk_LinhaMatriculaAluno =
                daoEBMatric.DaIDLinhaMatriculaAlunoPelaMatriculaDisciplina(matriculaId, disciplinaId, grupoOpcaoId);

            var result =
                daoMatricula.ListarModulosENotasDoAlunoEDisciplina(lpk_LinhaMatriculaAluno, true);

            var turma = new ConsultaAlunos.Models.Conf.Turma(matricula.TurmaId, TiposEnsino.BasicoN1);

            var inicio = turma.Conf.Inicio1P;
            var termo = turma.Conf.Fim1P;

            if (periodo == 2)
            {
                inicio = turma.Conf.Inicio2P;
                termo = turma.Conf.Fim2P;
            }
            else if (periodo == 3)
            {
                inicio = turma.Conf.Inicio3P;
                termo = turma.Conf.Fim3P;
            }

            // Undated grades are removed first, so the range check that follows sees only dated
            // rows.
            result.RemoveAll(x =>
                !x.DataNota.HasValue
            );

            result.RemoveAll(x =>
                x.DataNota.HasValue &&
                !x.DataNota.Value.IsBetween(
                    inicio,
                    termo
                )
            );

            // Nota is already text here and is copied without conversion.
            return result
                .OrderBy(x => x.OrdemModulo)
                .Select(x => new ModuloNota()
                {
                    Descricao = x.ModuloVocacional,
                    Nota = x.Nota
                })
                .ToList();

        }

        /// <summary>
        /// JSON shape of the statistics route; both values are preformatted strings and stay null
        /// when there were no numeric grades.
        /// </summary>
        private class Estatistica
        {
            public string Media { get; set; }
            public string DesvioPadrao { get; set; }
        }

        /// <summary>
        /// JSON shape of one module grade; both properties start as empty strings.
        /// </summary>
        private class ModuloNota
        {
            public string Descricao { get; set; } = "";
            public string Nota { get; set; } = "";
        }
    }
}
