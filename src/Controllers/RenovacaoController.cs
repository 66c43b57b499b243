/*
 * Exposes the HTTP routes of a Nancy module for renewing a basic-education enrollment. The routes
 * cover preference flags, eligibility and failed-subject checks, guardian data, fetching and
 * saving the renewal, and generating, listing and downloading the PDF submission logs. Most routes
 * taking a matricula or log id call AllowedStudent before reaching any service, and saveRenovacao
 * checks the student by aluno id instead. Each request builds fresh service objects, so handlers
 * share no state apart from Context. saveLog reads the renewal with GetRenovacao, renders a PDF
 * and stores it with SaveLogSubmissao; getLog and getAnexoLog read those stored rows back.
 */
using System;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarDal;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIMAGENS;
using InovarDal.DataAcessFactorys;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarServices;
using InovarServices.Consulta;
using InovarServices.Consulta.Administracao;
using InovarServices.EnsinoBasico;
using InovarServices.EnsinoBasico.Impressao;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using Nancy.ModelBinding;
using ConsultaAlunos.Models;
using ConsultaAlunos.Models.Reports;
using ServiceStack.Text;
using SubSonic;
using LogRenovacaoMatricula = InovarDal.DALIMAGENS.LogRenovacaoMatricula;
using RenovacaoMatricula = InovarServices.EnsinoBasico.Impressao.RenovacaoMatricula;
using AlunoService = InovarServices.EnsinoBasico.AlunoService;
using MatriculaService = InovarServices.EnsinoBasico.MatriculaService;
using TurmaService = InovarServices.EnsinoBasico.TurmaService;

namespace ConsultaAlunos.Controllers
{
	/// <summary>
	/// All routes are registered in the constructor, and the class adds one private helper that
	/// performs the renewal save.
	/// </summary>
	public class RenovacaoController : SecureNancyModule
	{
		public RenovacaoController()
		{
			// These three routes load the API preferences on every call and return a single flag,
			// with no student check.
			Get["api/renovacao/moralObrigatorio/"] = p =>
			{
				API p_api = new API();
				return p_api.Load().MostraEMRRenovacao;
			};

            Get["api/renovacao/mostraAtualizacao/"] = p =>
            {
				API p_api = new API();
                return p_api.Load().MostraAtualizacaoDadosRenovacao;
            };

            Get["api/renovacao/mostraTransferencia/"] = p =>
            {
				API p_api = new API();
                return p_api.Load().MostraTransferenciaDeEscola;
            };

			// The value returned by AllowedStudent is ignored, so the check only matters through
			// what it does itself before the service call.
			Get["api/renovacao/checkAlunoPassaDeAno/{idMatricula:int}/{idTurma:int}"] = p =>
			{
				int idMatricula = p.idMatricula;
				int idTurma = p.idTurma;
				AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, InovarServices.Enumeracoes.TiposEnsino.EnsinoBasico);

				RenovacaoServiceNew p_svcRenovacao = new RenovacaoServiceNew();
				return p_svcRenovacao.CheckAlunoPassaDeAno(idMatricula, idTurma);
			};

			Get["api/renovacao/listaDisciplinasReprovacao/{idMatricula:int}"] = p =>
			{
				int idMatricula = p.idMatricula;
				AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, TiposEnsino.EnsinoBasico);

				RenovacaoServiceNew p_svcRenovacao = new RenovacaoServiceNew();

				return p_svcRenovacao.GetDisciplinasReprovado(idMatricula);
			};
            
            Get["api/renovacao/verificaJaRenovou/{idMatricula:int}"] = p =>
            {
				int idMatricula = p.idMatricula;
				AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, TiposEnsino.EnsinoBasico);

				RenovacaoServiceNew p_svcRenovacao = new RenovacaoServiceNew();

                return p_svcRenovacao.CheckRenovacaoFeita(idMatricula);
            };
            
            Get["api/renovacao/getEncEducacaoParaRenovacao/{idMatricula:int}"] = p =>
            {
				int idMatricula = p.idMatricula;
				AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, TiposEnsino.EnsinoBasico);

                MatriculaService svcMatricula = new MatriculaService();

				return svcMatricula.DaDadosEncarregadoEducacaoPelaMatricula(idMatricula);
            };
            
			Get["api/renovacao/getEmptyRenovacao/{idMatricula:int}"] = p =>
			{
				int idMatricula = p.idMatricula;
				AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, TiposEnsino.EnsinoBasico);

                RenovacaoServiceNew svcRenovacao = new RenovacaoServiceNew();
				
				var dadosRenovacao = svcRenovacao.GetRenovacao(idMatricula);
				return dadosRenovacao;
			};

			// Bind fills a Renovacao from the request body, and a null result returns null without
			// any permission check or save. The check here uses idAluno, unlike the
			// matricula-based routes.
			Post["api/renovacao/saveRenovacao/"] = _ => 
			{
				var r = this.Bind<RenovacaoServiceNew.Renovacao>();
				if (r == null) return null;
				AllowedStudent.ByIdAluno(r.idAluno, (UserIdentity)Context.CurrentUser);

				return AnaliseStuffRenovacao(r);
			};

			// Builds the renewal PDF for one matricula, stores it as a submission log and returns
			// it as renovacao.pdf. Any exception ends in the same generic error response.
			Get["api/renovacao/saveLog/{matriculaId:int}"] = p =>
			{
				try
				{
					int matriculaId = p.matriculaId;

					#region PERMISSÔES
					AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, TiposEnsino.EnsinoBasico);
					#endregion

					RenovacaoServiceNew svc = new RenovacaoServiceNew();
					RenovacaoServiceNew.Renovacao renovacao = svc.GetRenovacao(matriculaId);

					InovarDal.DALENSINOBASICO.Matricula matricula = new InovarDal.DALENSINOBASICO.Matricula(matriculaId);

					// The school year comes from the matricula's class and is used both for the
					// questionnaire lookup and as the report's AnoLetivo.
					int anoLectivo = new TurmaService().Get_AnoLectivo(matricula.Fk_Turma).Ano;

					int numero = new AlunoService().DaNumeroPorID_Aluno(matricula.Fk_Aluno);

					// The record loaded with key 1 supplies the header and footer texts used by
					// the questionnaire branch.
					Configuracao configuracao = new Configuracao(1);

					// The code is combined with ultimaEdicao into a title such as "(ultimaEdicao -
					// codigo)", and both report branches build it the same way.
					string codigo = new RenovacaoServiceNew().GetProximoCodigo(renovacao.idRenovacao, renovacao.idMatricula, numero);

				    byte[] ficheiro;

					// With no questionnaire for this student and year, the simpler
					// EnrollmentRenewalReport is used. Otherwise the full RenovacaoMatricula print
					// runs, with consent and framing sections taken from preferences.
					if (new QRenovacaoService().GetQuestionarioParaAluno(matricula.Fk_Aluno, anoLectivo) == null)
					{

					    ficheiro = new EnrollmentRenewalReport().Get(matriculaId, "(" + renovacao.ultimaEdicao + " - " + codigo + ")");
					}
					else
					{
                        API svcAPI = new API();
					    Preferences prefs = svcAPI.Load();

                        RenovacaoMatricula impressao = new RenovacaoMatricula();
					    var input = new RenovacaoMatricula.Input();
					    // The print is restricted to this one student, although the input also
					    // carries the class id.
					    input.AlunosId.Add(matricula.Fk_Aluno);
					    input.BoletimNoTitulo = false;
					    input.Comentario = configuracao.TextoTopoBoletim;
					    input.ContentType = DownloadContentType.PDF;
					    input.Id = "RMAT";
                        input.MostraAnoSeguinte = true;
                        input.TextoRodape = configuracao.TextoRodapeBoletimMatriculas;
                        input.TituloTextoRodape = configuracao.TituloRodape;
                        input.TituloExtra = "(" + renovacao.ultimaEdicao + " - " + codigo + ")";
                        input.TurmaId = matricula.Fk_Turma;
                        input.Nivel = 0;
                        input.AnoLetivo = anoLectivo;
                        input.EProfissional = renovacao.eProfissional;
                        input.ImpressaoSemDados = false;
					    input.QuestionariosPaginaSeguinte = false;
					    input.ComConsentimentos = prefs.MostrarConsentimentos;
					    input.ComEnquadramento = prefs.MostrarEnquadramento;
					    ficheiro = impressao.Print(input, true);
					}

					#region ERRO
					// A null file returns the error response without writing a log row.
					if (ficheiro == null)
					{
						CustomResponse r = new CustomResponse();
						r.Aviso = "Não foi possível submeter a renovação de matrícula.";
						r.Status = InternalStatus.Error;

						RelatoriosController rep = new RelatoriosController();
						return rep.BuildResponse(null, "", r, Context.CurrentUser.UserName);
					}
					#endregion

					// The log is written only once a PDF exists, so every stored row has a file
					// that getAnexoLog can return.
					svc.SaveLogSubmissao(renovacao.idRenovacao, matriculaId, ficheiro);

					return new RelatoriosController().BuildResponse(ficheiro, "renovacao.pdf", new CustomResponse(), Context.CurrentUser.UserName);
				}
				catch (Exception ex)
				{
					// A failure while writing the permanent log is swallowed, so the user still
					// receives the error response.
					try
					{
						LogPermanenteFactory.Save("Inovar+AZ", ex.ToString(), "RM_Consulta_saveLog");
					}
					catch (Exception)
					{

					}

					CustomResponse r = new CustomResponse();
					r.Aviso = "Não foi possível submeter a renovação de matrícula.";
					r.Status = InternalStatus.Error;

					RelatoriosController svc = new RelatoriosController();
					return svc.BuildResponse(null, "", r, Context.CurrentUser.UserName);
				}
			};

			// Lists id, code and creation time of the stored submissions for the matricula's
			// current renewal, matching on both matricula and renewal id.
			Get["api/renovacao/getLog/{matriculaId:int}"] = p =>
			{
				int matriculaId = p.matriculaId;

				#region PERMISSÔES
				AllowedStudent.ByIdMatricula(matriculaId, (UserIdentity)Context.CurrentUser, TiposEnsino.EnsinoBasico);
				#endregion

				RenovacaoServiceNew svc = new RenovacaoServiceNew();
				RenovacaoServiceNew.Renovacao renovacao = svc.GetRenovacao(matriculaId);

				SqlQuery query = InovarDal.DALIMAGENS.DB.Select(LogRenovacaoMatricula.Columns.Pk_LogRenovacaoMatricula, LogRenovacaoMatricula.Columns.Codigo, LogRenovacaoMatricula.Columns.CreatedOn)
					.From(LogRenovacaoMatricula.Schema)
					.Where(LogRenovacaoMatricula.Columns.Fk_Matricula).IsEqualTo(renovacao.idMatricula)
					.And(LogRenovacaoMatricula.Columns.Fk_Renovacao).IsEqualTo(renovacao.idRenovacao);

				System.Data.DataTable t = query.ExecuteDataSet().Tables[0];
				// With no rows, CorregeParaAluno runs and the same query is executed once more. If
				// it is still empty, an empty list is returned.
				if (t.Rows.Count == 0)
				{
					new GeradorRenovacao().CorregeParaAluno(matriculaId);
					t = query.ExecuteDataSet().Tables[0];
				}

				var logs = new System.Collections.Generic.List<ConsultaAlunos.Models.LogRenovacaoMatricula>();
				foreach (System.Data.DataRow linha in t.Rows)
				{
					// Missing id and date values fall back to 0 and DateTime.MinValue, and the
					// date is formatted as day-month-year with time.
					var id = DataRows.Try(linha, LogRenovacaoMatricula.Columns.Pk_LogRenovacaoMatricula, 0);
					var codigo = DataRows.Try(linha, LogRenovacaoMatricula.Columns.Codigo);
					var createdOn = DataRows.Try(linha, LogRenovacaoMatricula.Columns.CreatedOn, default(DateTime));
				
					logs.Add(new ConsultaAlunos.Models.LogRenovacaoMatricula() { id = id, codigo = codigo, createdOn = createdOn.To_ddmmyyyyhhmmss() });
				}

				return logs;
			};

			Get["api/renovacao/getAnexoLog/{idLog:int}"] = p =>
			{
				int idLog = p.idLog;

				// The log row is loaded before the permission check because the matricula is only
				// known from that row.
				LogRenovacaoMatricula l = new LogRenovacaoMatricula(idLog);

				#region PERMISSÔES
				AllowedStudent.ByIdMatricula(Convert.ToInt32(l.Fk_Matricula), (UserIdentity)Context.CurrentUser, TiposEnsino.EnsinoBasico);
				#endregion

				// The download name comes from the log's creation date plus ".pdf", so two logs
				// from the same day get the same name.
				return new RelatoriosController().BuildResponse(l.Ficheiro, l.CreatedOn.To_ddmmyyyy_ZeroPadded() + ".pdf", new CustomResponse(), Context.CurrentUser.UserName);
			};
		}

		private bool AnaliseStuffRenovacao(RenovacaoServiceNew.Renovacao r)
		{
            // INICIALIZAÇÔES
			RenovacaoServiceNew svc = new RenovacaoServiceNew();
            UserIdentity userObj = (UserIdentity)Context.CurrentUser;
            string callerIP = LoginController.GetCallerIP(Context);

            // SAVE
			svc.SaveRenovacao(r, string.Format("{0}:{1}", userObj.UserName, callerIP));

			return true;
		}
	}
}
