/*
 * Turns request parameters into downloadable PDF reports by building a report object with a report
 * class and handing it to BuildResponse, together with a fixed file name and a fresh
 * CustomResponse. A few helpers instead return lists of disciplines, requests or stored queries.
 * Both Requerimento overloads use the school record fetched with key 1 for the printed name and
 * locality, the fixed signatory title "Diretor(a)", and the current time written out in words.
 * CS22 first checks that the chosen period may be printed and otherwise answers with a warning and
 * no report. PedidoConsulta carries the fields of a request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using ConsultaAlunos.Models;
using ConsultaAlunos.Models.Reports;
using ConsultaAlunos.Models.Reports.CS29Models;
using InovarServices.Classes;
using InovarServices.Consulta;
using InovarServices.Consulta.Reports.EnsinoSecundario.EB020;
using InovarServices.Enumeracoes;
using InovarServices.Utils;
using InovarServices.GLOBAL_;
using InovarServices.Records;
using Telerik.Reporting;
using ConsultaAlunos.Models.Conf;
using InovarServices.Consulta.Reports;
using InovarServices.Dal;
using Nancy;
using Nancy.Json;
using Nancy.ModelBinding;
using Nancy.Security;
using InovarDal;
using InovarMais.Cache;
using InovarMais.Cache.Enumeracoes;
using Nancy.Extensions;
using InovarServices.Security;
using InovarServices.Exames;
using InovarServices;
using System.Linq.Expressions;
using Utils;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using Utils.Jwt;
using InovarDal.Tipos.EnsinoSecundario.PedidosConsulta;
using InovarServices.EnsinoSecundario;
using static InovarServices.EnsinoSecundario.Impressao.EB020;
using MatriculaService = InovarServices.Consulta.MatriculaService;

namespace ConsultaAlunos.Controllers
{
    public partial class RelatoriosController : SecureNancyModule
    {
        /// <summary>
        /// Lists the school year for the given year and idAno as CS18.pdf.
        /// </summary>
        private CustomFileResponse CS18(int anoLetivo, int idAno)
        {
            var rep = new SchoolYearListReport().Get(anoLetivo, idAno);

            return BuildResponse(rep, "CS18.pdf", new CustomResponse());
        }

        private CustomFileResponse CS19(int idRoteiro)
        {
            var rep = new RoadmapReport().Get(idRoteiro);

            return BuildResponse(rep, "CS19.pdf", new CustomResponse());
        }

        /// <summary>
        /// Takes the chosen disciplines from the DataTable and saves the result as CS21.pdf, the
        /// same name used for the stored version in AnulacaoMatriculaDisciplinasWithValue.
        /// </summary>
        private CustomFileResponse Requerimento(DataTable dt, bool incluirMotivo, int fkMatricula, int fkAluno,
            string user, string textoMotivo)
        {
            var ds = new EscolaService();
            var dadosEscola = ds.TryGetDadosEscola(1);

            // DateTime.Now is read once, so the date in words and the raw timestamp given to the
            // report share the same instant.
            var dtNow = DateTime.Now;
            var dataActual = Utils.Utils.ConstroiDataExtenso(dtNow, false);


            var rep = new RequestDisciplinesReport().Get(dt, incluirMotivo, fkMatricula, fkAluno, dadosEscola.NomeImpressao, "Diretor(a)", dadosEscola.LocalidadeImpressao,
                dataActual, user, dtNow, textoMotivo);

            return BuildResponse(rep, "CS21.pdf", new CustomResponse());
        }

        /// <summary>
        /// Rebuilds the CS21 document from a saved request id instead of from live form data.
        /// </summary>
        private CustomFileResponse AnulacaoMatriculaDisciplinasWithValue(int idRequerimento)
        {
           
            var rep = new RequestDisciplinesReport().GetWithValues(idRequerimento);

            return BuildResponse(rep, "CS21.pdf", new CustomResponse());
        }

        /// <summary>
        /// Gives the disciplines of one enrolment, as read by RequestDisciplinesReport.
        /// </summary>
        private List<Dados> DisciplinasAnulacaoMatriculaDisciplinas(int idMatricula)
        {
            return new RequestDisciplinesReport().GetDisciplinas(idMatricula);
        }

        /// <summary>
        /// Unlike the DataTable overload, this one looks up the student to get the class id. It
        /// also takes the request type as a number, and its output is CS20.pdf.
        /// </summary>
        private CustomFileResponse Requerimento(bool incluirMotivo, int fkMatricula, int fkAluno, TiposEnsino tipoEnsino,
            string user, string textoMotivo, int tipoReq)
        {

            var ds = new EscolaService();
            var dadosEscola = ds.TryGetDadosEscola(1);
         
            var service = new MatriculaService();
            var student = service.GetStudentDetails(fkMatricula, tipoEnsino);

            var dtNow = DateTime.Now;
            var dataActual = Utils.Utils.ConstroiDataExtenso(dtNow, false);
            // Turns the numeric request type into the enum that RequerimentoReport.Get expects.
            var tiporeq = PedidosConsultaService.GetEnumFromValue(tipoReq);


            var rep = new RequerimentoReport().Get(incluirMotivo, fkMatricula, fkAluno, student.TurmaId, dadosEscola.NomeImpressao, "Diretor(a)", dadosEscola.LocalidadeImpressao,
                dataActual, user, dtNow, textoMotivo, tiporeq, tipoEnsino);

            return BuildResponse(rep, "CS20.pdf", new CustomResponse());
        }

        /// <summary>
        /// Rebuilds CS20 from a stored request id.
        /// </summary>
        private CustomFileResponse RequerimentoWithValue(int idRequerimento)
        {
            var rep = new RequerimentoReport().GetWithValues(idRequerimento);

            return BuildResponse(rep, "CS20.pdf", new CustomResponse());
        }

        /// <summary>
        /// Passes straight through to PedidosConsultaService for one enrolment.
        /// </summary>
        private List<InovarDal.ImagensOrmModel.PedidosConsulta> GetPedidosConsulta(int idMatricula)
        {
            return PedidosConsultaService.GetPedidosConsulta(idMatricula);
        }

        private List<Requerimento> GetRequerimentos()
        {
            return new RequerimentoReport().GetRequerimentos();
        }

        /// <summary>
        /// The class is built from the student's current TurmaId, so the period check uses that
        /// class's rules.
        /// </summary>
        private CustomFileResponse CS22(int matriculaId, TiposEnsino tipoEnsino, int periodo)
        {
            var service = new MatriculaService();
            var student = service.GetStudentDetails(matriculaId, tipoEnsino);

            var turma = new Turma(student.TurmaId, tipoEnsino);

            // If the period is not allowed, a null report with an empty file name is returned, and
            // the caller gets only the warning text with Warning status.
            if (!turma.CanShowIntercalarSintesesNotas(periodo))
            {
                return BuildResponse(null, "", new CustomResponse()
                {
                    Aviso = "Não é possivel imprimir os dados do período selecionado.",
                    Status = InternalStatus.Warning
                });
            }


            // The student id and school year come from the looked-up details, not from the
            // parameters, so only matriculaId and periodo are given by the caller.
            var rep = new IntercalarPeriodReport().Get(student.AlunoId, matriculaId, student.AnoLectivo, student.TurmaId, periodo);
            return BuildResponse(rep, "CS22.pdf", new CustomResponse());
        }

        /// <summary>
        /// Passes the identity data straight to StudentIdentityReport and saves the result as
        /// CS23.pdf.
        /// </summary>
        private CustomFileResponse CS23(int alunoId, int matriculaId, TiposEnsino tipoEnsino, int anoLetivo,
            int idAno)
        {
            var rep = new StudentIdentityReport().Get(alunoId, matriculaId, tipoEnsino, anoLetivo, idAno);
            return BuildResponse(rep, "CS23.pdf", new CustomResponse());
        }
    }


    /// <summary>
    /// Holds the fields of a request. TipoEnsino and TipoRequerimento are plain ints here, and
    /// Disciplinas is one string, not a list.
    /// </summary>
    public class PedidoConsulta
    {
        public bool IncluirMotivo { get; set; }
        public int IdMatricula { get; set; }
        public int IdAluno { get; set; }
        public int TipoEnsino { get; set; }
        public int TipoRequerimento { get; set; }
        public string User { get; set; }
        public string TextoMotivo { get; set; }
        public String Disciplinas { get; set; }
    }
}
