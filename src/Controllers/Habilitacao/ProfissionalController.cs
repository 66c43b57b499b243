/*
 * Serves professional-course habilitações in the older model through two GET routes: one lists the
 * student's courses, the other returns the full record for one course. Course keys from the data
 * layer are '#'-separated, and '#' would start a URL fragment. GetCursos therefore swaps it for
 * '-', and TrataCursoId rebuilds the key from the route. GetHabilitacao uses GetUltimaMatricula to
 * pick the class and enrolment, then reads subjects, modules and final results from several
 * InovarProfissionalDAL services into one Habilitacao. Both routes run the menu check for the
 * Profissional type and the student access check before reading data.
 */
using InovarMais.Core.Extensions;
using InovarProfissionalDAL.DAL;
using InovarProfissionalDAL.DALDTOs;
using Nancy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Controllers.Habilitacao
{
    public class ProfissionalController : SecureNancyModule
    {
        public ProfissionalController() : base()
        {
            // Obtém lista de cursos de ensino profissional de alunos com habilitações em modelo antigo.
            Get["api/habilitacao/profissional/cursos/{alunoId:int}"] = p =>
            {
                int alunoId = (int)p.alunoId;
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, InovarServices.Enumeracoes.TiposEnsino.Profissional);
                AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);
                return Response.AsJson(GetCursos(alunoId), Nancy.HttpStatusCode.OK);
            };


            // Obtém habilitações de alunos com curso de ensino profissional, em modelo antigo.
            Get["api/habilitacao/profissional/{alunoId:int}/{cursoId}"] = p =>
            {
                int alunoId = (int)p.alunoId;
                // The id arrives in the '-'-joined form produced by GetCursos and is turned back
                // into the data-layer key before the checks run.
                String cursoId = TrataCursoId((string)p.cursoId);
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Habilitacoes, InovarServices.Enumeracoes.TiposEnsino.Profissional);
                AllowedStudent.ByIdAluno(alunoId, (UserIdentity)Context.CurrentUser);
                return Response.AsJson(GetHabilitacao(alunoId, cursoId), Nancy.HttpStatusCode.OK);
            };
        }

        private List<Curso> GetCursos(int alunoId)
        {
            InovarProfissionalDAL.DAL.CursoService _curso = new InovarProfissionalDAL.DAL.CursoService();

            // Id is the data-layer key with every '#' replaced by '-'. The client sends it back as
            // {cursoId}, and TrataCursoId restores the key that GetUltimaMatricula matches
            // against.
            var lstRetorno = _curso
                .DaListaCursosDoAluno(alunoId)
                .Select(x => new Curso
                {
                    Id = x.Key.Replace("#", "-"),
                    Nome = x.Value
                });

            return lstRetorno.ToList();
        }

        /// <summary>
        /// The first eight '-'-separated parts are joined with '#'. Everything after them is
        /// rejoined with '-' and appended after one more '#', so hyphens inside the ninth field
        /// survive. Example: "a-b-c-d-e-f-g-h-x-y" gives "a#b#c#d#e#f#g#h#x-y".
        /// </summary>
        private String TrataCursoId(string cursoId)
        {
            string[] resultArray = cursoId.Split('-');
            string part1 = string.Join("#", resultArray.Take(8));
            string part2 = string.Join("-", resultArray.Skip(8));
            return string.Format("{0}#{1}", part1, part2);
        }

        private Habilitacao GetHabilitacao(int alunoId, string cursoId)
        {
            InovarProfissionalDAL.DAL.HabilitacaoService _habilitacaoServico = new InovarProfissionalDAL.DAL.HabilitacaoService();
            InovarProfissionalDAL.DAL.MatriculaService _matriculaServico = new InovarProfissionalDAL.DAL.MatriculaService();
            InovarProfissionalDAL.DAL.ModuloService _moduloServico = new InovarProfissionalDAL.DAL.ModuloService();

            // When the course key is not among the student's courses, this is a Matricula with all
            // ids 0, and the queries below run with class 0 and enrolment 0.
            Matricula matricula = GetUltimaMatricula(alunoId, cursoId);

            List<DTODisciplinasHabilitacoes> disciplinasFrequentadas = _habilitacaoServico.DaListaDisciplinasHabilitacoes(matricula.TurmaId, alunoId,
                1, "", "");

            InovarProfissionalDAL.DAL.Habilitacao _habilitacoes = new InovarProfissionalDAL.DAL.Habilitacao(InovarProfissionalDAL.DAL.Habilitacao.Columns.Fk_Matricula, matricula.MatriculaId);
            InovarProfissionalDAL.DAL.Configuracao conf = new InovarProfissionalDAL.DAL.Configuracao(InovarProfissionalDAL.DAL.Configuracao.Columns.Fk_Escola, 1);

            // Class configuration for the chosen class. Its CanShowScores decides, per module
            // date, whether grade and date are sent.
            ConsultaAlunos.Models.Conf.Turma ct = new ConsultaAlunos.Models.Conf.Turma(matricula.TurmaId, InovarServices.Enumeracoes.TiposEnsino.Profissional);

            // Subject id 323 is excluded. Each remaining subject triggers its own module query,
            // and each module a DaAnoDoModulo call, so the number of service calls grows with
            // subjects times modules.
            var lstDisciplinas = disciplinasFrequentadas
                .Where(x => x.Pk_Disciplina != 323)
                .Select(x => new Disciplina
                {
                    NomeDisciplina = x.NomeExtenso,
                    ClassFinal = x.ClassificacaoFinal.ToString(),
                    Modulos = _matriculaServico.DaModulosMatriculaDisciplinaDosAnosTurmas(
                            x.PK_LinhaMatricula,
                            x.Pk_OfertaCurricular,
                            alunoId,
                            x.Pk_Disciplina,
                            true,
                            conf.AnoCurricular123)
                        .Select(y =>
                        {
                            // When scores cannot be shown for this date, Data and Nota are sent as
                            // empty strings, while the module name, year and equivalence flag are
                            // still sent.
                            bool canShow = ct.CanShowScores(y.DataNota);
                            return new Modulo
                            {
                                Ano = _moduloServico.DaAnoDoModulo(y.Pk_LinhaMatriculaModulo, conf.AnoCurricular123),
                                Data = canShow ? y.DataNota : "",
                                NomeModulo = y.NomeModulo,
                                Nota = canShow ? y.Nota.ToString() : "",
                                NotaEquivalencia = y.Nota_PorEquivalencia
                            };
                        }).ToList()
                })
                .ToList();

			int anoLetivoParaPortaria235 = new InovarProfissionalDAL.DAL.CursoServiceNew().GetAnoLetivoParaPortaria235("", false);
			// MostraDL139 is true only when the initial year of the course offer found through
			// this enrolment is earlier than the school year returned on the line above.
			bool mostraDL139 = new TurmaWebService().GetAnoInicialCursoDaOferta_PelaOfertaOuMatriculaIDTurma(0, matricula.MatriculaId, 0) < anoLetivoParaPortaria235;
			
			// Results are sent as text. AnoLectivoConclusao becomes a range when the stored value
			// is an integer, e.g. "2019" gives "2019/2020"; otherwise the second part is empty and
			// the text ends in "/". A DataCartaCurso with year 1900 or earlier is sent as an empty
			// string, otherwise formatted with To_ddmmyyyy_ZeroPadded.
			Habilitacao result = new Habilitacao {
                CursoId = cursoId,
                PAP = (_habilitacoes.Pap).ToString(),
                FCT = (_habilitacoes.Fct).ToString(),
                MCD = (_habilitacoes.Mcd).ToString(),
                MCD_DL139 = (_habilitacoes.Mcd_DecLei139).ToString(),
                MediaCurso = (_habilitacoes.MediaCurso).ToEmptyIfZero(""),
                MediaCurso_DL139 = (_habilitacoes.MediaCurso_DecLei139).ToEmptyIfZero(""),
                AnoLectivoConclusao = string.Join("/", _habilitacoes.AnoLectivoConclusao,
                    _habilitacoes.AnoLectivoConclusao.IsInteger() ? ((Convert.ToInt32(_habilitacoes.AnoLectivoConclusao) + 1)).ToString() : ""),
                DataCartaCurso = _habilitacoes.DataCartaCurso.Year <= 1900 ? "" : _habilitacoes.DataCartaCurso.To_ddmmyyyy_ZeroPadded(),
                MediaCursoPontos = (_habilitacoes.MediaAcessoES).ToEmptyIfZero(""),
                MediaCursoPontos_DL139 = (_habilitacoes.MediaAcessoES_DecLei139).ToEmptyIfZero(""),
                Livro = _habilitacoes.TermoLivro,
                Folha = _habilitacoes.TermoFolha,
				Disciplinas = lstDisciplinas,
				MostraDL139 = mostraDL139
			};

			return result;
		}


		/// <summary>
		/// Split on '#', the course key carries three class/school-year pairs at positions 1/2, 3/4
		/// and 5/6. A class whose year equals the active school year wins, checked from the first
		/// pair to the third. Failing that, the first class with an enrolment wins, checked from
		/// the third pair back to the first. Example: years 2021, 2022, 2023 at positions 2, 4, 6
		/// with active year 2022 pick the class at position 3.
		/// </summary>
		private Matricula GetUltimaMatricula(int alunoId, String cursoId)
        {
            InovarProfissionalDAL.DAL.CursoService _curso = new InovarProfissionalDAL.DAL.CursoService();
            InovarProfissionalDAL.DAL.AnoLectivoService _anoLectivo = new InovarProfissionalDAL.DAL.AnoLectivoService();
            InovarProfissionalDAL.DAL.MatriculaService _matriculaServico = new InovarProfissionalDAL.DAL.MatriculaService();

            // FirstOrDefault over key/value pairs yields a default pair with a null Key when
            // nothing matches, and that is the case the check below catches.
            KeyValuePair<string, string> curso = _curso
                .DaListaCursosDoAluno(alunoId)
                .FirstOrDefault(x => x.Key == cursoId);

            if (Object.Equals(curso, null) || curso.Key == null)
            {
                // No matching course: every field stays 0, and GetHabilitacao carries on with
                // those values.
                return new Matricula();
            }

            InovarProfissionalDAL.DAL.AnoLectivo _obAnoLectivoAtivo = new InovarProfissionalDAL.DAL.AnoLectivo(_anoLectivo.DaPKAnoLectivoActivo(1));
            int _anoLectivoAtual = _obAnoLectivoAtivo.Ano;

            // Positions 1 to 6 go through Convert.ToInt32, so a key with fewer than seven parts,
            // or with non-numeric text at those positions, throws here.
            string[] _partesCurso = curso.Key.Split('#');
            // Stays 0 if no pair matches the active year and no enrolment check succeeds.
            int _turma = 0;

            // Descobre que turma matrícula frequenta.
            if (Convert.ToInt32(_partesCurso[2]) == _anoLectivoAtual)
            {
                _turma = Convert.ToInt32(_partesCurso[1]);
            }
            else if (Convert.ToInt32(_partesCurso[4]) == _anoLectivoAtual)
            {
                _turma = Convert.ToInt32(_partesCurso[3]);
            }
            else if (Convert.ToInt32(_partesCurso[6]) == _anoLectivoAtual)
            {
                _turma = Convert.ToInt32(_partesCurso[5]);
            }
            else if (_matriculaServico.VerificaAlunoMatriculado(alunoId, Convert.ToInt32(_partesCurso[5])))
            {
                _turma = Convert.ToInt32(_partesCurso[5]);
            }
            else if (_matriculaServico.VerificaAlunoMatriculado(alunoId, Convert.ToInt32(_partesCurso[3])))
            {
                _turma = Convert.ToInt32(_partesCurso[3]);
            }
            else if (_matriculaServico.VerificaAlunoMatriculado(alunoId, Convert.ToInt32(_partesCurso[1])))
            {
                _turma = Convert.ToInt32(_partesCurso[1]);
            }

            int _matriculaAluno = _matriculaServico.DaIDMatriculaAluno(alunoId, _turma, "");

            // Se não se matrícula descoberta, então Temos um aluno inactivo.
            // Tenta última turma frequentada. 
            if (_matriculaAluno == 0)
            {
                // Classes are retried from the third pair back to the first, and the first with a
                // non-zero enrolment id is taken. If none has one, _turma keeps its earlier value
                // and the id below stays 0.
                if (_matriculaServico.DaIDMatriculaAluno(alunoId, Convert.ToInt32(_partesCurso[5]), "") != 0)
                {
                    _turma = Convert.ToInt32(_partesCurso[5]);
                }
                else if (_matriculaServico.DaIDMatriculaAluno(alunoId, Convert.ToInt32(_partesCurso[3]), "") != 0)
                {
                    _turma = Convert.ToInt32(_partesCurso[3]);
                }
                else if (_matriculaServico.DaIDMatriculaAluno(alunoId, Convert.ToInt32(_partesCurso[1]), "") != 0)
                {
                    _turma = Convert.ToInt32(_partesCurso[1]);
                }

                _matriculaAluno = _matriculaServico.DaIDMatriculaAluno(alunoId, _turma, "");
            }

            // AnoLectivo is the active school year, not necessarily the year of the chosen class.
            return new Matricula
            {
                AnoLectivo = _anoLectivoAtual,
                MatriculaId = _matriculaAluno,
                TurmaId = _turma
            };
        }

        /// <summary>
        /// Id holds the key in its URL form, with '-' in place of '#'.
        /// </summary>
        private class Curso
        {
            public string Id { get; set; }
            public string Nome { get; set; }
        }
        /// <summary>
        /// JSON response for one course. Each _DL139 value is filled next to its plain counterpart,
        /// and MostraDL139 is a separate flag computed from the course offer's start year.
        /// </summary>
        private class Habilitacao
        {
            public string CursoId { get; set; }
            public string MCD { get; set; }
            public string MCD_DL139 { get; set; }
            public string FCT { get; set; }
            public string PAP { get; set; }
            public string MediaCurso { get; set; }
            public string MediaCurso_DL139 { get; set; }
            public string MediaCursoPontos { get; set; }
            public string MediaCursoPontos_DL139 { get; set; }
            public string AnoLectivoConclusao { get; set; }
            public string DataCartaCurso { get; set; }
            public string Livro { get; set; }
            public string Folha { get; set; }
            public List<Disciplina> Disciplinas { get; set; }
			public bool MostraDL139 { get; set; }
		}
		/// <summary>
		/// One subject with its final classification as text and its modules.
		/// </summary>
		private class Disciplina
        {
            public string NomeDisciplina { get; set; }
            public string ClassFinal { get; set; }
            public List<Modulo> Modulos { get; set; }
        }
        /// <summary>
        /// Nota and Data are empty strings when the class configuration withholds scores for the
        /// module's date.
        /// </summary>
        private class Modulo
        {
            public string NomeModulo { get; set; }
            public string Ano { get; set; }
            public string Nota { get; set; }
            public string Data { get; set; }
            public bool NotaEquivalencia { get; set; }
        }

        /// <summary>
        /// Result of GetUltimaMatricula, not sent to the client. Zero ids mean no course or
        /// enrolment was found.
        /// </summary>
        private class Matricula
        {
            public int MatriculaId { get; set; }
            public int TurmaId { get; set; }
            public int AnoLectivo { get; set; }
        }
    }
}
