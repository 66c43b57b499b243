/*
 * Registers read-only HTTP GET routes under api/curriculos that return curriculum data: course
 * lists per school year and grade, subject lists per course, basic-education offers, a student's
 * secondary course, and professional, vocational and CEF course lists. Each handler reads its
 * route parameters, often shifts them (the school year always by one, grade ids by fixed offsets),
 * calls a service or helper created for that request, and filters or relabels the result. The
 * handlers share no state with each other.
 */
using ConsultaAlunos.Controllers.ConsultaAlunosController;
using InovarDal.DALENSINOBASICO;
using InovarMais.Core.Extensions.Data;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.Consulta.Administracao;
using InovarServices.DALDTOs;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoSecundario;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers
{
    /// <summary>
    /// Nancy module whose routes are all registered in the constructor and return their result
    /// objects directly.
    /// </summary>
    public class CurriculoController : SecureNancyModule
    {
        public CurriculoController()
        {
            // /api/curriculos/{anoLetivo: int}/{idAno: int}
            Get["api/curriculos/{anoLetivo:int}/{idAno:int}"] = p =>
            {
                // Every handler that takes anoLetivo passes on the following year, e.g. 2023
                // becomes 2024.
                int anoLetivo = (int)p.anoLetivo + 1;
                int ano = (int)p.idAno;

                // Grades below 16 move up one, e.g. 9 becomes 10 and 13 becomes 14, while 16 and
                // above stay as they are. The branch below tests the shifted value.
                if (ano < 16) ano++;

                CurriculosServiceNovoLayout serv = new CurriculosServiceNovoLayout();

                List<DTOCursos> retorno = serv.DaListaNivelEnsinoECursos(1, true, false, true, anoLetivo);

                if (ano > 13)
                {
                    // Only courses of level 5 are kept. Route grades 13 to 15 reach this branch as
                    // 14 to 16, and grade 16 stays 16.
                    retorno.RemoveAll(x => x.FK_NivelEnsino != 5);

                    List<int> cursos = retorno.Select(x => x.Codigo_Interno).ToList();

                    // Builds a map from Codigo_Interno to DecretoLei, limited to the remaining
                    // courses whose CursoOficial flag is non-zero.
                    var cursosOficiais =
                      DB.Select(Curso.Columns.Codigo_Interno, Curso.Columns.DecretoLei)
                          .From(Tables.Curso)
                          .Where(Curso.Columns.Codigo_Interno)
                          .In(cursos)
                          .And(Curso.Columns.CursoOficial)
                          .IsNotEqualTo(0)
                          .ExecuteDataSet()
                          .Tables[0].ToDictionary(Curso.Columns.Codigo_Interno, Curso.Columns.DecretoLei);

                    retorno.ForEach(x =>
                    {
                        // An official course's DecretoLei from the database wins over the DTO's
                        // own. For example, a course named "X" whose chosen value is "Y" becomes
                        // "X (Y)". The DTOs are changed in place.
                        string dl = cursosOficiais.ContainsKey(x.Codigo_Interno) ? cursosOficiais[x.Codigo_Interno] : x.DecretoLei;
                        x.Nome += " (" + dl + ")";
                    });
                }
                else
                {
                    int[] lCursos = { 11, 12, 13 };
                    // Traced with the shifted grade: route 10 becomes 11 and route 12 becomes 13,
                    // both of which give level 4. Route 9 becomes 10, which gives level 3.
                    int idNivel = lCursos.Contains(ano)
                      ? 4
                      : 3;
                    retorno.RemoveAll(x => x.FK_NivelEnsino != idNivel);
                }

                return retorno;
            };
            // /api/curriculos/disciplinasLEIIBasico/{idCurso: int}
            Get["api/curriculos/disciplinasLEIIBasico/{idCurso:int}"] = p =>
            {
                int idCurso = (int)p.idCurso;

                // Keeps only active subjects in option group 24.
                return new InovarServices.EnsinoBasico.CurriculosService()
                .DaListaDisciplinasDoCurriculo(idCurso)
                .Where(x => x.FK_GrupoOpcaoDisciplinar == 24 && x.Activo)
                .ToList();
            };
            // /api/curriculos/OfertaEscolaBasico/{anoLetivo: int}/{idAno: int}/{transita: bool}
            Get["api/curriculos/OfertaEscolaBasico/{anoLetivo:int}/{idAno:int}/{transita:bool}"] = p =>
            {
                int anoLetivo = (int)p.anoLetivo + 1;

                // For example, route grade 9 becomes 5.
                int idAno = (int)p.idAno - 4;

                bool transita = (bool)p.transita;

                // The transita flag is passed through unchanged.
                return new RenovaMatriculaService()
                    .GetListaAreaCurricular(anoLetivo, idAno, transita);

            };
            // /api/curriculos/OfertaComplementarBasico/{anoLetivo: int}/{idAno: int}
            Get["api/curriculos/OfertaComplementarBasico/{anoLetivo:int}/{idAno:int}"] = p =>
            {
                int anoLetivo = (int)p.anoLetivo + 1;
                // One step ahead of OfertaEscolaBasico's mapping: route grade 9 becomes 6 here,
                // not 5. The service is always called with true.
                int idAno = (int)p.idAno + 1 - 4;

                return new RenovaMatriculaService()
                    .GetListaOfertaComplementar(anoLetivo, idAno, true);
            };
            // /api/curriculos/disciplinas/{idCurso: int}
            Get["api/curriculos/disciplinas/{idCurso:int}"] = p =>
            {
                int idCurso = (int)p.idCurso;

                return
                new InovarServices.EnsinoSecundario.CurriculosService()
                .DaListaDisciplinasSecundario(idCurso);
            };
            // /api/curriculos/disciplinasLeGeral/{idCurso: int}
            Get["api/curriculos/disciplinasLeGeral/{idCurso:int}"] = p =>
            {
                API api = new API();
                // The setting is loaded on every request. When it is off, the caller gets an empty
                // list instead of an error. The three routes disciplinasLeGeral,
                // disciplinasBienais and disciplinasAnuais share this pattern and differ only in
                // the fk_tipodisciplina codes they keep.
                if (!api.Load().MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario)
                {
                    return new List<DTODisciplinasSecundarioOferta>();
                }
                int idCurso = (int)p.idCurso;

                List<DTODisciplinasSecundarioOferta> retorno = new InovarServices.EnsinoSecundario.CurriculosService()
                .DaListaDisciplinasSecundarioOfertaDeEscolha(idCurso);

                int[] lIdTipoDisciplinaGeral = { 2 };

                // Keeps only offers of type 2.
                retorno.RemoveAll(x => !lIdTipoDisciplinaGeral.Contains(x.fk_tipodisciplina));

                return retorno;
            };
            // /api/curriculos/disciplinasBienais/{idCurso: int}
            Get["api/curriculos/disciplinasBienais/{idCurso:int}"] = p =>
            {
                API api = new API();
                if (!api.Load().MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario)
                {
                    return new List<DTODisciplinasSecundarioOferta>();
                }
                int idCurso = (int)p.idCurso;

                List<DTODisciplinasSecundarioOferta> retorno = new InovarServices.EnsinoSecundario.CurriculosService()
                .DaListaDisciplinasSecundarioOfertaDeEscolha(idCurso);

                int[] lIdTipoDisciplinas = { 4 };

                // Keeps only offers of type 4.
                retorno.RemoveAll(x => !lIdTipoDisciplinas.Contains(x.fk_tipodisciplina));

                return retorno;
            };
            // /api/curriculos/disciplinasAnuais/{idCurso: int}
            Get["api/curriculos/disciplinasAnuais/{idCurso:int}"] = p =>
            {
                API api = new API();
                if (!api.Load().MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario)
                {
                    return new List<DTODisciplinasSecundarioOferta>();
                }
                int idCurso = (int)p.idCurso;

                List<DTODisciplinasSecundarioOferta> retorno = new InovarServices.EnsinoSecundario.CurriculosService()
                .DaListaDisciplinasSecundarioOfertaDeEscolha(idCurso);

                int[] lIdTipoDisciplinas = { 5, 6 };

                // Keeps offers of type 5 or 6.
                retorno.RemoveAll(x => !lIdTipoDisciplinas.Contains(x.fk_tipodisciplina));

                return retorno;
            };
            // /api/curriculos/cursoHabilitacaoAlunoSecundario/{idAluno: int}/{anoLetivo: int}
            Get["api/curriculos/cursoHabilitacaoAlunoSecundario/{idAluno:int}/{anoLetivo:int}"] = p =>
            {
                int idAluno = (int)p.idAluno;
                int anoLetivo = (int)p.anoLetivo + 1;

                // Runs before any lookup, with the student id and the current user's identity. Its
                // return value is not read.
                AllowedStudent.ByIdAluno(idAluno, (UserIdentity)this.Context.CurrentUser);
                DTOCursos curso = new RenovaMatricula10anoService()
                .GetCursoSecundarioAtivoDasHabilitacoesAtivo(idAluno, anoLetivo);

                // When no active course is found through the student's habilitations, the course
                // falls back to the one on the student's matricula. That value is converted to a
                // DTOCursos with empty strings, zeros and false for the fields Curso does not
                // supply.
                if (curso == null)
                {
                    int pkMatricula = new InovarServices.EnsinoBasico.MatriculaService().GetPKMatricula(idAluno);
                    Curso curso2 = new InovarServices.EnsinoSecundario.CurriculosService().DaCursoDaMatricula(pkMatricula);

                    curso = new DTOCursos(curso2.Pk_Curso, curso2.Nome, curso2.Abreviatura, curso2.DecretoLei, curso2.Fk_NivelEnsino, "", "", false, "", 0, false, false, curso2.AnoLectivoInicio, curso2.AnoLectivoFim, 0, curso2.Codigo_Interno, false);
                }

                return curso;
            };
            // /api/curriculos/getCursosProfissional/{anoLetivo: int}
            Get["api/curriculos/getCursosProfissional/{anoLetivo:int}"] = p =>
            {
                int anoLetivo = (int)p.anoLetivo + 1;

                // The shifted year is the only input. Listing and filtering are left to
                // CurriculoHelper, as in the two routes below.
                return new CurriculoHelper().GetListaCursosProfissional(anoLetivo);
            };
            // /api/curriculos/getCursosVocacional/{anoLetivo: int}
            Get["api/curriculos/getCursosVocacional/{anoLetivo:int}"] = p =>
            {
                int anoLetivo = (int)p.anoLetivo + 1;

                return new CurriculoHelper().GetListaCursosVocacional(anoLetivo);
            };

            // /api/curriculos/getCursosCEF/{anoLetivo: int}
            Get["api/curriculos/getCursosCEF/{anoLetivo:int}"] = p =>
            {
                int anoLetivo = (int)p.anoLetivo + 1;

                return new CurriculoHelper().GetListaCursosCEF(anoLetivo);
            };

            // /api/curriculos/isensinoartisticoarticuladopelaturma/{idTurma: int}
            Get["api/curriculos/isensinoartisticoarticuladopelaturma/{idTurma:int}"] = p =>
            {
                // Despite its name, this variable holds the idTurma route value, and it is passed
                // on as a turma id.
                int anoLetivo = (int)p.idTurma;

                return CursoArtisticoHelper.EArtisticoArticuladoByIdTurma(anoLetivo);
            };
        }
    }
}
