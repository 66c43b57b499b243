/*
 * Builds the list of evaluation domains and parameters (name, grade, grade description) that a
 * student's enrolment has for one discipline and period. GetParametros and
 * GetParametrosIntercalares first look up the student, then route by case: professional enrolments
 * go to GetParametrosProfissional, semester-configured classes go to GetParametrosSemestres, and
 * the rest query ProfessorService directly. That direct query is keyed by a grade-line id for
 * years 14, 15 and 16, and by enrolment, discipline and option group for other years. Rows come
 * back only when the class configuration allows publishing for that period. Each call creates its
 * own services and shares no state.
 */
using InovarDal.DataStructRegular;
using InovarDal.DALENSINOBASICO;

using InovarServices.Consulta;
using ConsultaAlunos.Models.Conf;
using InovarServices.DALDTOs;
using InovarServices.DTODominiosEParametros;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoSecundario;
using InovarServices.Enumeracoes;

using System;
using System.Collections.Generic;
using System.Linq;
using MatriculaService = InovarServices.Consulta.MatriculaService;

namespace ConsultaAlunos.Models.Avaliacao
{
    public class Parametros
    {
        /// <summary>
        /// Final-period lookup. Professional enrolments use GetParametrosProfissional with
        /// intercalar false. Any other teaching type whose class uses semesters goes to
        /// GetParametrosSemestres, which reloads the student itself.
        /// </summary>
        internal List<Package> GetParametros(int matriculaId, InovarServices.Enumeracoes.TiposEnsino tipoEnsino, int periodo, int disciplinaId, int grupoOpcaoId)
        {
            var ms = new MatriculaService();

            // The student record supplies AlunoId, TurmaId, AnoLectivo and AnoId, which every
            // later branch depends on.
            var aluno = ms.GetStudentDetails(matriculaId, tipoEnsino);

            if (tipoEnsino == InovarServices.Enumeracoes.TiposEnsino.Profissional)
            {
                return GetParametrosProfissional(matriculaId, periodo, false, disciplinaId, aluno.AlunoId, aluno.TurmaId);
            }
            else
            {
                // These are two instances of the same service type, and each branch below uses
                // only one of them.
                var ps = new InovarServices.EnsinoBasico.ProfessorService();
                var ps2 = new InovarServices.EnsinoBasico.ProfessorService();

                // The class configuration decides both the semester route and whether scores can
                // be shown for the period.
                var turma = new ConsultaAlunos.Models.Conf.Turma(aluno.TurmaId, tipoEnsino);
                if (turma.Conf.UsaSemestres)
                {
                    return GetParametrosSemestres(matriculaId, tipoEnsino, periodo, disciplinaId, grupoOpcaoId);
                }

                int anoLetivo = aluno.AnoLectivo,
                    anoId = aluno.AnoId;

                List<DTOSintesesParametrosDominiosAvaliacao> dto = new List<DTOSintesesParametrosDominiosAvaliacao>();
                // When the class cannot show scores, dto stays an empty list, so the method
                // returns an empty list rather than null.
                if (turma.CanShowScores(periodo))
                {
                    // verificar se o ano do aluno corresponde as escolas secundarias
                    if (new int[] { 14, 15, 16 }.Contains(anoId))
                    {
                        // For these years the query is keyed by the enrolment grade-line id that
                        // GetIdLinhaMatriculaNota resolves from enrolment, discipline and option
                        // group.
                        var matriculaNotaId = MatriculasNovoLayoutService.GetIdLinhaMatriculaNota(matriculaId, disciplinaId, grupoOpcaoId);

                        dto = ps2.DaListaParametrosDominiosAvaliacaoSinteses(matriculaNotaId, periodo, anoLetivo, aluno.AnoId);
                    }
                    else
                    {
                        // Other years are queried directly by enrolment, discipline and option
                        // group.
                        dto = ps.DaListaParametrosDominiosAvaliacaoSintesesPeriodo(matriculaId, disciplinaId, grupoOpcaoId, periodo, aluno.AnoLectivo, aluno.AnoId);
                    }
                }

                // Rows with a null or empty Valor_Avaliacao are dropped. Each '»' in the domain
                // name becomes a space and the result is trimmed, so "»Leitura" becomes "Leitura".
                // IdDominio is not set on this path and stays 0.
                return dto.Where(x => !string.IsNullOrEmpty(x.Valor_Avaliacao))
                    .Select(x => new Package()
                    {
                        Id = x.PK_ProfessorSinteseDominioAvaliacao,
                        Descricao = x.Nome_Dominio.Replace('»', ' ').Trim(),
                        Nota = x.Valor_Avaliacao,
                        NotaDescricao = x.Descricao_Avaliacao,
                        EDominio = x.Tipo_E_Dominio
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// Semester variant. It reads ConfigTurmaAvaliacaoSemestres for the student's class and
        /// returns data only when that configuration has an entry for the period with Publicar set;
        /// otherwise it returns an empty list.
        /// </summary>
        internal List<Package> GetParametrosSemestres(int matriculaId, InovarServices.Enumeracoes.TiposEnsino tipoEnsino, int periodo, int disciplinaId, int grupoOpcaoId)
        {
            var ms = new MatriculaService();
            var ps = new InovarServices.EnsinoBasico.ProfessorService();
            var ps2 = new InovarServices.EnsinoBasico.ProfessorService();

            var aluno = ms.GetStudentDetails(matriculaId, tipoEnsino);

            int turmaId = aluno.TurmaId,
                anoLetivo = aluno.AnoLectivo,
                anoId = aluno.AnoId;

            List<DTOSintesesParametrosDominiosAvaliacao> dto = new List<DTOSintesesParametrosDominiosAvaliacao>();
            InovarServices.IDadosExtraTurmaService dadosExtraTurma = new InovarServices.DadosExtraTurmaService();
            var configTurma = dadosExtraTurma.Get<ConfigTurmaAvaliacaoSemestres>(turmaId);
            var periodos = new List<InovarDal.IdentOrmModel.OrganizacaoPeriodo>();
            periodos.Add(configTurma.Periodos.FirstOrDefault(x => x.Id == periodo));
            var configPeriodo = configTurma.ConfigExtra.FirstOrDefault(x => x.IdPeriodo == periodo);
            // A missing config entry for the period and an unpublished period both leave dto
            // empty.
            if (configPeriodo != null && configPeriodo.Publicar)
            {
                // procurar semestre do aluno
                if (new int[] { 14, 15, 16 }.Contains(anoId))
                {
                    var matriculaNotaId = MatriculasNovoLayoutService.GetIdLinhaMatriculaNota(matriculaId, disciplinaId, grupoOpcaoId);
                    // Walks Turma, OfertaCurricular, OfertaTurno, LinhaMatricula and
                    // LinhaMatriculaNota to find the class that owns this grade line. That class's
                    // year then replaces the student's own year in the query below.
                    var turma = ((SubSonic.SqlQuery)DB.Select())
                        .From(Tables.Turma)
                        .InnerJoin(OfertaCurricular.Fk_TurmaColumn, InovarDal.DALENSINOBASICO.Turma.Pk_TurmaColumn)
                        .InnerJoin(OfertaTurno.Fk_OfertaCurricularColumn, OfertaCurricular.Pk_OfertaCurricularColumn)
                        .InnerJoin(LinhaMatricula.Fk_OfertaTurnoColumn, OfertaTurno.Pk_OfertaTurnoColumn)
                        .InnerJoin(LinhaMatriculaNota.Fk_LinhaMatriculaColumn, LinhaMatricula.Pk_LinhaMatriculaColumn)
                        .Where(LinhaMatriculaNota.Columns.Pk_LinhaMatriculaNota).IsEqualTo(matriculaNotaId)
                        .ExecuteAsCollection<InovarDal.DALENSINOBASICO.TurmaCollection>();

                    // If no class matches, anoId keeps the value taken from the student record.
                    if (turma.Any())
                    {
                        anoId = turma.First().Fk_Ano;
                    }
                    // Passes the possibly replaced anoId, whereas the else branch always passes
                    // aluno.AnoId.
                    dto = ps2.DaListaParametrosDominiosAvaliacaoSinteses(matriculaNotaId, periodo, anoLetivo, anoId);
                }
                else
                    dto = ps.DaListaParametrosDominiosAvaliacaoSintesesPeriodo(matriculaId, disciplinaId, grupoOpcaoId, periodo, aluno.AnoLectivo, aluno.AnoId);
            }

            // Same filter and projection as in GetParametros.
            return dto.Where(x => !string.IsNullOrEmpty(x.Valor_Avaliacao))
                .Select(x => new Package()
                {
                    Id = x.PK_ProfessorSinteseDominioAvaliacao,
                    Descricao = x.Nome_Dominio.Replace('»', ' ').Trim(),
                    Nota = x.Valor_Avaliacao,
                    NotaDescricao = x.Descricao_Avaliacao,
                    EDominio = x.Tipo_E_Dominio
                })
                .ToList();
        }

        /// <summary>
        /// Intermediate-period lookup. Professional enrolments use GetParametrosProfissional with
        /// intercalar true. Only Regular classes that use semesters are sent to
        /// GetParametrosSemestres.
        /// </summary>
        internal List<Package> GetParametrosIntercalares(int matriculaId, InovarServices.Enumeracoes.TiposEnsino tipoEnsino, int periodo, int disciplinaId, int grupoOpcaoId)
        {
            var ms = new MatriculaService();

            var aluno = ms.GetStudentDetails(matriculaId, tipoEnsino);

            if (tipoEnsino == TiposEnsino.Profissional)
            {
                return GetParametrosProfissional(matriculaId, periodo, true, disciplinaId, aluno.AlunoId, aluno.TurmaId);
            }

            var turma = new ConsultaAlunos.Models.Conf.Turma(aluno.TurmaId, tipoEnsino);
            if (tipoEnsino == TiposEnsino.Regular && turma.Conf.UsaSemestres)
            {
                return GetParametrosSemestres(matriculaId, tipoEnsino, periodo, disciplinaId, grupoOpcaoId);
            }

            var ps = new InovarServices.EnsinoBasico.ProfessorService();
            var ps2 = new InovarServices.EnsinoBasico.ProfessorService();

            var anoLetivo = aluno.AnoLectivo;
            var anoId = aluno.AnoId;

            var canShowScores = turma.CanShowIntercalarScores(periodo);
            // This runs whether or not scores can be shown. Item1 of its result is the grade id
            // used for years 14, 15 and 16.
            var notaIntercalarResult = new MatriculasNovoLayoutService().DaSinteseDescritivaAlunoIntercalar(matriculaId, disciplinaId, periodo, grupoOpcaoId);
            var notaId = notaIntercalarResult.Item1;

            List<DTOSintesesParametrosDominiosAvaliacao> dto = new List<DTOSintesesParametrosDominiosAvaliacao>();
            if (canShowScores)
            {
                // verificar se o ano do aluno corresponde as escolas secundarias
                if (new int[] { 14, 15, 16 }.Contains(anoId))
                {
                    // Keyed by the intermediate grade id, not by the enrolment.
                    dto = ps2.DaListaParametrosDominiosAvaliacaoSintesesIntercalares(notaId, periodo, anoLetivo, aluno.AnoId);
                }
                else
                {
                    // Other years are keyed by enrolment, discipline and option group.
                    dto = ps.DaListaParametrosDominiosAvaliacaoSintesesIntercalres(matriculaId, disciplinaId, grupoOpcaoId, periodo, aluno.AnoLectivo, aluno.AnoId);
                }
            }

            // Same filter and projection as the final-period lookup.
            return dto.Where(x => !string.IsNullOrEmpty(x.Valor_Avaliacao))
                .Select(x => new Package()
                {
                    Id = x.PK_ProfessorSinteseDominioAvaliacao,
                    Descricao = x.Nome_Dominio.Replace('»', ' ').Trim(),
                    Nota = x.Valor_Avaliacao,
                    NotaDescricao = x.Descricao_Avaliacao,
                    EDominio = x.Tipo_E_Dominio
                })
                .ToList();
        }

        /// <summary>
        /// Professional-course path. Asks ParametrosServices for domains and parameters of the
        /// given period, with intercalar choosing the intermediate set. A null or empty answer
        /// returns an empty list. Unlike the other paths, rows with an empty Nota are kept, and Id
        /// stays 0 while IdDominio is filled.
        /// </summary>
        internal List<Package> GetParametrosProfissional(int matriculaId, int periodo, bool intercalar, int disciplinaId, int alunoId, int turmaId)
        {
            var result = new List<Package>();
            var ps = new ParametrosServices();

            var pParametros = ps.DaDominiosParametrosConsulta(periodo, intercalar, turmaId, alunoId, matriculaId, disciplinaId, InovarServices.Enumeracoes.TiposEnsino.Profissional);
            if (pParametros == null || !pParametros.Any())
            {
                return result;
            }

            foreach (var item in pParametros)
            {
                var package = new Package();
                package.EDominio = item.EDominio;
                package.IdDominio = item.IdDominio;
                package.Nota = item.Nota;
                package.Descricao = package.EDominio && !string.IsNullOrWhiteSpace(item.Descricao) ? item.Descricao.Replace('»', ' ').Trim() : item.Descricao;
                package.NotaDescricao = !package.EDominio && string.IsNullOrWhiteSpace(package.Nota) ? "" : item.NotaDescricao;

                result.Add(package);
            }

            return result;
        }

        /// <summary>
        /// One output row. Id carries the synthesis row key in the non-professional paths,
        /// IdDominio is filled only on the professional path, and EDominio tells a domain row from
        /// a parameter row.
        /// </summary>
        internal class Package
        {
            public int Id { get; set; }
            public string Descricao { get; set; }
            public string Nota { get; set; }
            public string NotaDescricao { get; set; }
            public bool EDominio { get; set; }
            public int IdDominio { get; set; }
        }
    }
}
