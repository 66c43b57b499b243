/*
 * Builds a student's PDF reports and wraps them in CustomFileResponse objects. Most private report
 * methods first resolve the enrollment through MatriculaService.GetStudentDetails, then build a
 * Turma to ask whether scores or sinteses may be shown for the requested period. They then either
 * refuse with a specific warning or call a report generator for the PDF bytes. Several methods
 * check the school's NIF and, on a match, use the Telerik EB173 report instead. Every result,
 * refused or generated, passes through BuildResponse, which base64-encodes the bytes and turns a
 * null or empty result into a Warning.
 */
using InovarDal;
using InovarDal.DALIDENT;
using InovarMais.Reporting;
using InovarServices;
using InovarServices.Consulta;
using ConsultaAlunos.Models.Conf;
using InovarServices.Enumeracoes;
using InovarServices.GLOBAL_;
using Newtonsoft.Json;
using System;
using System.Data.SqlTypes;
using ConsultaAlunos.Models;
using ConsultaAlunos.Models.Reports;

namespace ConsultaAlunos.Controllers
{
    public partial class RelatoriosController : SecureNancyModule
    {
        
        /// <summary>
        /// Copies the caller's Aviso and Status, then either returns a Warning for null or empty
        /// bytes or sets rpt to the base64 text of the bytes and nomeRpt to the file name. Example:
        /// the bytes 0x01 0x02 0x03 give rpt "AQID" and keep the caller's Status, which for a fresh
        /// CustomResponse is whatever Status that object starts with.
        /// </summary>
        public CustomFileResponse BuildResponse(byte[] report, string name, CustomResponse status)
        {
            CustomFileResponse crp = new CustomFileResponse();
            crp.Aviso = status.Aviso;
            crp.Status = status.Status;
            // Callers pass null with their own warning to refuse a report; an empty report without
            // one gets the generic "no records" text.
            if (report == null || report.Length == 0)
            {
                crp.Aviso = string.IsNullOrEmpty(status.Aviso) ? "Não existem registos para imprimir." : status.Aviso;
                crp.Status = InternalStatus.Warning;
                return crp;
            }
            if (report != null)
            {
                // Base64 turns the binary PDF into text so it can travel inside the response
                // object, and the client must decode it before saving it under nomeRpt.
                crp.rpt = Convert.ToBase64String(report);
                crp.nomeRpt = name;
            }
            return crp;
        }

        /// <summary>
        /// Gives the same result as the three-argument overload for the same report, name and
        /// status. Every call in this file uses the three-argument form.
        /// </summary>
        public CustomFileResponse BuildResponse(byte[] report, string name, CustomResponse status, string userName)
        {
            CustomFileResponse crp = new CustomFileResponse();
            crp.Aviso = status.Aviso;
            crp.Status = status.Status;

            // As the other overload: an empty or null report returns Warning with the caller's
            // message, else the "no records" one.
            if (report == null || report.Length == 0)
            {
                crp.Aviso = string.IsNullOrEmpty(status.Aviso) ? "Não existem registos para imprimir." : status.Aviso;
                crp.Status = InternalStatus.Warning;
                return crp;
            }

            // This line is reached only when the report has at least one byte, so rpt is never an
            // empty string here.
            crp.rpt = Convert.ToBase64String(report);
            crp.nomeRpt = name;

            return crp;
        }

        #region Private methods

        /// <summary>
        /// CS01 is offered only for enrollments whose AnoId lies in 8 through 12 inclusive. For
        /// example, AnoId 7 or 13 gets the warning and no report is generated. Generation needs
        /// only the student and class ids from the lookup.
        /// </summary>
        private CustomFileResponse CS01(int matriculaId, TiposEnsino tipoEnsino)
        {
            MatriculaService mat = new MatriculaService();
            // The lookup runs before any check, and its result is used without a null test. The
            // method therefore relies on GetStudentDetails returning an object for this enrollment
            // and teaching type.
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            if (md.AnoId < 8 || md.AnoId > 12)
            {
                // Null bytes with a non-empty Aviso make BuildResponse return this message with
                // Warning instead of the generic no-records text.
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "O relatório está apenas disponível do 4º ao 8º ano.",
                    Status = InternalStatus.Warning
                });
            }

            byte[] report = new CS01().Get(md.AlunoId, md.TurmaId);
            // A fresh CustomResponse carries no Aviso, so an empty result from the generator
            // becomes the generic no-records warning.
            return BuildResponse(report, "CS01.pdf", new CustomResponse());
        }

        /// <summary>
        /// This is the mirror of CS01's range: any AnoId above 7 is refused, so 7 passes and 8 does
        /// not, and there is no lower bound.
        /// </summary>
        private CustomFileResponse CS02(int matriculaId, TiposEnsino tipoEnsino)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            if (md.AnoId > 7)
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "O relatório está apenas disponível do PRE ao 3º nivel.",
                    Status = InternalStatus.Warning
                });
            }

            byte[] report = new CS02().Get(md.AlunoId, md.TurmaId);
            return BuildResponse(report, "CS02.pdf", new CustomResponse());
        }

        /// <summary>
        /// The class must allow scores for the requested period before anything is printed. After
        /// that, the school's NIF decides between the EB173 Telerik report and the CS03 generator.
        /// </summary>
        private CustomFileResponse CS03(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            // Get_DadosEscola is called with the fixed argument 1 here and in every other NIF
            // check in this file, and only Nif is read from the result.
            Escola escola = new EscolaService().Get_DadosEscola(1);

            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if (!turma.CanShowScores(periodo))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir o relatório para o período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            // Nif is converted to a string to compare with the NIFs constant. On a match, the
            // EB173 report is generated and the CS03 generator is not called.
            if (escola.Nif.ToString() == NIFs.ColegioRalnetra)
            {
                // The Telerik report object is exported with ToPDF and then goes through the same
                // BuildResponse path as the byte generators.
                Telerik.Reporting.Report rpt = new InovarServices.EnsinoBasico.Impressao.EB173().Generate(periodo, md.AlunoId, md.AnoLectivo, true);
                return BuildResponse(rpt.ToPDF(), "CS03.pdf", new CustomResponse());
            }

            // The final flag tells the generator whether sinteses may be included. It is evaluated
            // separately from the score check, so scores can print without sinteses.
            byte[] report = new CS03().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, turma.CanShowSinteses(periodo));
            return BuildResponse(report, "CS03.pdf", new CustomResponse());
        }

        /// <summary>
        /// The guard depends on Conf.UsaSemestres: without semesters the period must allow
        /// intercalar scores, and with semesters it must allow regular scores. Example: with
        /// UsaSemestres false and CanShowIntercalarScores(2) false, the first clause is true and
        /// the warning is returned whatever CanShowScores(2) says.
        /// </summary>
        private CustomFileResponse CS03A(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Escola escola = new EscolaService().Get_DadosEscola(1);

            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if ((!turma.CanShowIntercalarScores(periodo) && !turma.Conf.UsaSemestres) || (!turma.CanShowScores(periodo) && turma.Conf.UsaSemestres))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir o relatório para o período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            if (escola.Nif.ToString() == NIFs.ColegioRalnetra)
            {
                Telerik.Reporting.Report rpt = new InovarServices.EnsinoBasico.Impressao.EB173().Generate(periodo, md.AlunoId, md.AnoLectivo, true);
                return BuildResponse(rpt.ToPDF(), "CS03a.pdf", new CustomResponse());
            }

            // Semester classes use GetSemestres with the regular sinteses flag, while others use
            // Get with the intercalar sinteses flag. This matches the split in the guard above.
            if (turma.Conf.UsaSemestres)
            {
                byte[] report = new AttendanceReportBuilder().GetSemestres(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, turma.CanShowSinteses(periodo));
                return BuildResponse(report, "CS03a.pdf", new CustomResponse());
            }

            byte[] report2 = new AttendanceReportBuilder().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, turma.CanShowSintesesIntercalares(periodo));
            return BuildResponse(report2, "CS03a.pdf", new CustomResponse());
        }

        /// <summary>
        /// Uses the same guard as CS03A but has no NIF branch and no school lookup, and
        /// ClassPeriodSummaryReport produces the bytes.
        /// </summary>
        private CustomFileResponse CS03C(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if ((!turma.CanShowIntercalarScores(periodo) && !turma.Conf.UsaSemestres) || (!turma.CanShowScores(periodo) && turma.Conf.UsaSemestres))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir o relatório para o período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            if (turma.Conf.UsaSemestres)
            {
                byte[] report = new ClassPeriodSummaryReport().GetSemestres(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, turma.CanShowSinteses(periodo));
                return BuildResponse(report, "CS03c.pdf", new CustomResponse());
            }

            // On this path UsaSemestres is false, so the flag evaluates to
            // CanShowSintesesIntercalares(periodo). For example, if intercalar sinteses are
            // allowed, the flag is true.
            byte[] report2 = new ClassPeriodSummaryReport().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, (turma.CanShowSintesesIntercalares(periodo) && !turma.Conf.UsaSemestres) || (turma.CanShowSinteses(periodo) && turma.Conf.UsaSemestres));
            return BuildResponse(report2, "CS03c.pdf", new CustomResponse());
        }

        /// <summary>
        /// Unlike CS03, the school lookup comes after the score check, so a refused period returns
        /// without querying school data.
        /// </summary>
        private CustomFileResponse CS04(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);

            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if (!turma.CanShowScores(periodo))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Ainda não é possível imprimir a Ficha de Avaliação.",
                    Status = InternalStatus.Warning
                });
            }


            Escola escola = new EscolaService().Get_DadosEscola(1);
            if (escola.Nif.ToString() == NIFs.ColegioRalnetra)
            {
                Telerik.Reporting.Report rpt = new InovarServices.EnsinoBasico.Impressao.EB173().Generate(periodo, md.AlunoId, md.AnoLectivo, true);
                return BuildResponse(rpt.ToPDF(), "CS04.pdf", new CustomResponse());
            }

            // The final argument tells CS04 whether sinteses for the period are included.
            byte[] report = new CS04().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, turma.CanShowSinteses(periodo));
            return BuildResponse(report, "CS04.pdf", new CustomResponse());
        }

        /// <summary>
        /// Uses the same guard and semester split as CS03A but generates the CS04a report. Its
        /// warning refers to the period's data rather than to the report.
        /// </summary>
        private CustomFileResponse CS04A(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Escola escola = new EscolaService().Get_DadosEscola(1);

            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if ((!turma.CanShowIntercalarScores(periodo) && !turma.Conf.UsaSemestres) || (!turma.CanShowScores(periodo) && turma.Conf.UsaSemestres))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir os dados do período selecionado.",
                    Status = InternalStatus.Warning
                });
            }


            if (escola.Nif.ToString() == NIFs.ColegioRalnetra)
            {
                // The fourth argument to Generate is false here and in CS04C. The EB173 branches
                // in CS03, CS03A, CS04, CS08 and CS09 pass true.
                Telerik.Reporting.Report rpt = new InovarServices.EnsinoBasico.Impressao.EB173().Generate(periodo, md.AlunoId, md.AnoLectivo, false);
                return BuildResponse(rpt.ToPDF(), "CS04a.pdf", new CustomResponse());
            }

            if (turma.Conf.UsaSemestres)
            {
                byte[] report = new CS04a().GetSemestres(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, turma.CanShowSinteses(periodo));
                return BuildResponse(report, "CS04a.pdf", new CustomResponse());
            }

            byte[] report2 = new CS04a().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, turma.CanShowSintesesIntercalares(periodo));
            return BuildResponse(report2, "CS04a.pdf", new CustomResponse());
        }

        /// <summary>
        /// Like CS04A but without a semester branch: a single Get call serves both configurations
        /// through its sinteses flag. The school data is fetched before the guard, so it is queried
        /// even when the period is refused.
        /// </summary>
        private CustomFileResponse CS04C(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            Escola escola = new EscolaService().Get_DadosEscola(1);
            if ((!turma.CanShowIntercalarScores(periodo) && !turma.Conf.UsaSemestres) || (!turma.CanShowScores(periodo) && turma.Conf.UsaSemestres))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir os dados do período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            if (escola.Nif.ToString() == NIFs.ColegioRalnetra)
            {
                Telerik.Reporting.Report rpt = new InovarServices.EnsinoBasico.Impressao.EB173().Generate(periodo, md.AlunoId, md.AnoLectivo, false);
                return BuildResponse(rpt.ToPDF(), "CS04c.pdf", new CustomResponse());
            }



            // With UsaSemestres true the flag is CanShowSinteses(periodo), and otherwise it is
            // CanShowSintesesIntercalares(periodo). Example: semesters on, sinteses allowed and
            // intercalar sinteses not allowed gives true.
            byte[] report2 = new CS04c().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, (turma.CanShowSintesesIntercalares(periodo) && !turma.Conf.UsaSemestres) || (turma.CanShowSinteses(periodo) && turma.Conf.UsaSemestres));
            return BuildResponse(report2, "CS04c.pdf", new CustomResponse());
        }

        /// <summary>
        /// Requires both scores and sinteses for the period, and returns the warning if either is
        /// blocked. There is no NIF branch.
        /// </summary>
        private CustomFileResponse CS05(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if (!turma.CanShowScores(periodo) || !turma.CanShowSinteses(periodo))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir os dados do período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            byte[] report = new GradeReportBuilder().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, turma.CanShowSinteses(periodo));
            return BuildResponse(report, "CS05.pdf", new CustomResponse());
        }


        /// <summary>
        /// Takes no period: both the checks and the generator use the fixed value 3, so scores and
        /// sinteses must both be showable for it. The output file is named CS05F.pdf rather than
        /// after the method.
        /// </summary>
        private CustomFileResponse CS05Angola(int matriculaId, TiposEnsino tipoEnsino)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if (!turma.CanShowScores(3) || !turma.CanShowSinteses(3))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir os dados do trimestre selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            byte[] report = new CS05Angola().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, turma.CanShowSinteses(3));
            return BuildResponse(report, "CS05F.pdf", new CustomResponse());
        }

        /// <summary>
        /// Without semesters, both intercalar sinteses and intercalar scores must be allowed. With
        /// semesters, both regular sinteses and regular scores must be allowed. Example:
        /// UsaSemestres true, CanShowScores true and CanShowSinteses false trips the third clause
        /// and returns the warning.
        /// </summary>
        private CustomFileResponse CS05A(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if ((!turma.CanShowSintesesIntercalares(periodo) && !turma.Conf.UsaSemestres) || (!turma.CanShowIntercalarScores(periodo) && !turma.Conf.UsaSemestres) ||
                (!turma.CanShowSinteses(periodo) && turma.Conf.UsaSemestres) || (!turma.CanShowScores(periodo) && turma.Conf.UsaSemestres))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir os dados do período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            if (turma.Conf.UsaSemestres)
            {
                // Neither CS05a call takes a sinteses flag, because the guard has already required
                // sinteses to be showable.
                byte[] reports = new CS05a().GetSemestres(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo);
                return BuildResponse(reports, "CS05a.pdf", new CustomResponse());
            }

            byte[] report = new CS05a().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo);
            return BuildResponse(report, "CS05a.pdf", new CustomResponse());
        }

        /// <summary>
        /// Checks only the intercalar permissions, whatever Conf.UsaSemestres says, and calls Get
        /// with no semester branch.
        /// </summary>
        private CustomFileResponse CS05C(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if (!turma.CanShowIntercalarScores(periodo) || !turma.CanShowSintesesIntercalares(periodo))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir os dados do período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            byte[] report = new CS05c().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo);
            return BuildResponse(report, "CS05c.pdf", new CustomResponse());
        }

        /// <summary>
        /// Only an AnoId of exactly 13 passes, and every other value receives the warning.
        /// </summary>
        private CustomFileResponse CS06(int matriculaId, TiposEnsino tipoEnsino)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);

            if (md.AnoId != 13)
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "O relatório está apenas disponível para o 9º ano.",
                    Status = InternalStatus.Warning
                });
            }


            byte[] report = new StudentDocumentPrinter().Get(md.AlunoId, md.TurmaId);
            return BuildResponse(report, "CS06.pdf", new CustomResponse());
        }

        /// <summary>
        /// Has no permission or year check: any resolved enrollment gets a CS07 report, and an
        /// empty one becomes the no-records warning.
        /// </summary>
        private CustomFileResponse CS07(int matriculaId, TiposEnsino tipoEnsino)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);

            byte[] report = new CS07().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId);
            return BuildResponse(report, "CS07.pdf", new CustomResponse());
        }

        private CustomFileResponse CS08(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Escola escola = new EscolaService().Get_DadosEscola(1);

            if (escola.Nif.ToString() == NIFs.ColegioRalnetra)
            {
                Telerik.Reporting.Report rpt = new InovarServices.EnsinoBasico.Impressao.EB173().Generate(periodo, md.AlunoId, md.AnoLectivo, true);
                return BuildResponse(rpt.ToPDF(), "CS08.pdf", new CustomResponse());
            }

            byte[] report = new CS08().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo);
            return BuildResponse(report, "CS08.pdf", new CustomResponse());
        }

        /// <summary>
        /// Uses the same guard as CS05. The NIF check comes after it, so the school is queried only
        /// once the period is allowed.
        /// </summary>
        private CustomFileResponse CS09(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if (!turma.CanShowScores(periodo) || !turma.CanShowSinteses(periodo))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir os dados do período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

        
            Escola escola = new EscolaService().Get_DadosEscola(1);
            if (escola.Nif.ToString() == NIFs.ColegioRalnetra)
            {
                Telerik.Reporting.Report rpt = new InovarServices.EnsinoBasico.Impressao.EB173().Generate(periodo, md.AlunoId, md.AnoLectivo, true);
                return BuildResponse(rpt.ToPDF(), "CS09.pdf", new CustomResponse());
            }

            // Unlike the CS10 generator, PeriodResultsReport takes no sinteses flag.
            byte[] report = new PeriodResultsReport().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo);
            return BuildResponse(report, "CS09.pdf", new CustomResponse());
        }

        /// <summary>
        /// Has the same requirements as CS05, with ClassSummaryReport as the generator.
        /// </summary>
        private CustomFileResponse CS10(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if (!turma.CanShowScores(periodo) || !turma.CanShowSinteses(periodo))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir os dados do período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            byte[] report = new ClassSummaryReport().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, turma.CanShowSinteses(periodo));
            return BuildResponse(report, "CS10.pdf", new CustomResponse());
        }

        /// <summary>
        /// Uses the same guard as CS10 and differs only in the generator and the CS10b.pdf name.
        /// </summary>
        private CustomFileResponse CS10B(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if (!turma.CanShowScores(periodo) || !turma.CanShowSinteses(periodo))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir os dados do período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            byte[] report = new PeriodResultsWithSintesesReport().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo, turma.CanShowSinteses(periodo));
            return BuildResponse(report, "CS10b.pdf", new CustomResponse());
        }

        /// <summary>
        /// Like CS07, it has no checks; the lookup only supplies ids for the generator.
        /// </summary>
        private CustomFileResponse CS11(int matriculaId, TiposEnsino tipoEnsino)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);


            byte[] report = new CS11().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId);
            return BuildResponse(report, "CS11.pdf", new CustomResponse());
        }

        /// <summary>
        /// Passes the enrollment id and the date range as given straight to
        /// StudentAttendanceReport, with no lookup or permission check.
        /// </summary>
        private CustomFileResponse CS13(int matriculaId, DateTime dataInicio, DateTime dataTermo)
        {
            byte[] report = new StudentAttendanceReport().Get(matriculaId, dataInicio, dataTermo);
            return BuildResponse(report, "CS13.pdf", new CustomResponse());
        }

        /// <summary>
        /// Passes dataSemana, the teaching type and the enrollment id straight to TimetableReport,
        /// with no enrollment lookup here.
        /// </summary>
        private CustomFileResponse CS14(int matriculaId, TiposEnsino tipoEnsino, DateTime dataSemana)
        {
            byte[] report = new TimetableReport().Get(matriculaId, tipoEnsino, dataSemana);
            return BuildResponse(report, "CS14.pdf", new CustomResponse());
        }

        /// <summary>
        /// Requires only sinteses, checking intercalar ones without semesters and regular ones with
        /// semesters. Scores are not checked.
        /// </summary>
        private CustomFileResponse CS15A(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if ((!turma.CanShowSintesesIntercalares(periodo) && !turma.Conf.UsaSemestres) || (!turma.CanShowSinteses(periodo) && turma.Conf.UsaSemestres))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir o relatório para o período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            if (turma.Conf.UsaSemestres)
            {
                byte[] report = new BasicEducationStudentReport().GetSemestres(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo);
                return BuildResponse(report, "CS15a.pdf", new CustomResponse());
            }

            byte[] report2 = new BasicEducationStudentReport().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo);
            return BuildResponse(report2, "CS15a.pdf", new CustomResponse());
        }

        /// <summary>
        /// Requires regular sinteses for the period whatever the semester setting, then picks
        /// GetSemestres or Get by Conf.UsaSemestres.
        /// </summary>
        private CustomFileResponse CS15(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);
            Turma turma = new Turma(md.TurmaId, tipoEnsino);
            if (!turma.CanShowSinteses(periodo))
            {
                return this.BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir o relatório para o período selecionado.",
                    Status = InternalStatus.Warning
                });
            }

            if (turma.Conf.UsaSemestres)
            {
                byte[] report = new CS15().GetSemestres(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo);
                return BuildResponse(report, "CS15.pdf", new CustomResponse());
            }

            byte[] report2 = new CS15().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId, periodo);
            return BuildResponse(report2, "CS15.pdf", new CustomResponse());
        }

        /// <summary>
        /// Only the enrollment id reaches EnrollmentRenewalReport, with no lookup or checks.
        /// </summary>
        private CustomFileResponse CS16(int matriculaId)
        {
            byte[] report = new EnrollmentRenewalReport().Get(matriculaId, "");
            return BuildResponse(report, "CS16.pdf", new CustomResponse());
        }

        /// <summary>
        /// Has no checks, like CS07 and CS11, and the lookup supplies the student, year and class
        /// ids.
        /// </summary>
        private CustomFileResponse CS17(int matriculaId, TiposEnsino tipoEnsino)
        {
            MatriculaService mat = new MatriculaService();
            MatriculaService.StudentDetail md = mat.GetStudentDetails(matriculaId, tipoEnsino);


            byte[] report = new CS17().Get(md.AlunoId, matriculaId, md.AnoLectivo, md.TurmaId);
            return BuildResponse(report, "CS17.pdf", new CustomResponse());
        }
        #endregion Private methods

    }
}
