/*
 * Registers the module's HTTP routes. Each GET handler reads its typed route segments from Nancy's
 * dynamic parameter bag, runs an access check for the current user, and then passes the values to
 * a report or request method on the same module. The check is always called before the method that
 * builds the result, so anything the check does to refuse access happens before any report work.
 * Most routes identify the student by enrolment id and teaching type; some use a fixed Basico
 * teaching type, extra ids or dates instead. The one POST route binds a request body and chooses
 * between two Requerimento overloads according to the request type.
 */
using InovarDal;
using InovarServices;
using InovarServices.Enumeracoes;
using InovarServices.GestaoMatricula;
using InovarServices.EnsinoSecundario;
using Nancy.ModelBinding;
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using ConsultaAlunos.Extensions;
using ConsultaAlunos.Models.Reports;
using System.Data.SqlClient;
using ConsultaAlunos.Models;
using i9.API.Responses;
using i9.API.SearchCriteria;

namespace ConsultaAlunos.Controllers
{
    public partial class RelatoriosController : SecureNancyModule
    {
        /// <summary>
        /// Nancy modules declare their routes in the constructor, so each path below is registered
        /// once for each module instance, after the base constructor has run.
        /// </summary>
        public RelatoriosController() : base()
        {
            // The :int constraints let Nancy match this route only when both segments parse as
            // integers; otherwise the request falls through to another route or gets a not-found
            // response. Casting the integer to TiposEnsino does not validate it, so a number
            // outside the enum's defined members still reaches the check and the report as an enum
            // value.
            Get["api/relatorios/CS01/{matriculaId:int}/{tipoEnsino:int}"] = (p => {
                // The explicit int cast converts the captured segment value. For example,
                // /api/relatorios/CS01/1532/2 gives idMatricula 1532 and tipoEnsino
                // (TiposEnsino)2.
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;

                // The check gets the enrolment, the authenticated user and the teaching type. Its
                // return value, if any, is ignored, so it can affect the request only by throwing
                // or through side effects. It has to stay before the report call for that to stop
                // the report.
                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                // The report is built from the same values the check saw, so changing one argument
                // here without changing the check would build a report for data that was never
                // checked.
                return this.CS01(idMatricula, tipoEnsino);
            });

            Get["api/relatorios/CS02/{matriculaId:int}/{tipoEnsino:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS02(idMatricula, tipoEnsino);
            };

            // Period-based reports add a third integer segment. Nothing here tests its range, so
            // for example periodo 3 reaches CS03 unchanged as 3.
            Get["api/relatorios/CS03/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;

                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS03(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS03A/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;

                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS03A(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS03C/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS03C(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS04/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS04(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS04A/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS04A(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS04C/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS04C(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS05/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS05(idMatricula, tipoEnsino, periodo);
            };

            // Unlike the other CS05 routes, this one has no period segment, so only the enrolment
            // and teaching type reach CS05Angola.
            Get["api/relatorios/CS05Angola/{matriculaId:int}/{tipoEnsino:int}"] = p =>
            {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS05Angola(idMatricula, tipoEnsino);
            };

            Get["api/relatorios/CS05A/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS05A(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS05C/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS05C(idMatricula, tipoEnsino, periodo);
            };

            // Same two-segment pattern as CS01: parse, check, then build.
            Get["api/relatorios/CS06/{matriculaId:int}/{tipoEnsino:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS06(idMatricula, tipoEnsino);
            };

            Get["api/relatorios/CS07/{matriculaId:int}/{tipoEnsino:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS07(idMatricula, tipoEnsino);
            };

            Get["api/relatorios/CS08/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS08(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS08A/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS04A(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS09/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS09(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS09A/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS05A(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS10/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS10(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS10B/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS10B(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS11/{matriculaId:int}/{tipoEnsino:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS11(idMatricula, tipoEnsino);
            };

            // CS13 takes a date window instead of a teaching type. Both date segments must satisfy
            // Nancy's datetime constraint or the route does not match, and they are forwarded in
            // start-then-end order.
            Get["api/relatorios/CS13/{matriculaId:int}/{dataInicio:datetime}/{dataTermo:datetime}"] = (p => {
                var idMatricula = (int)p.matriculaId;
                var dataInicio = (DateTime)p.dataInicio;
                var dataTermo = (DateTime)p.dataTermo;

                // No teaching type comes with this request, so the check is run with
                // TiposEnsino.Basico fixed.
                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, TiposEnsino.Basico);

                return this.CS13(idMatricula, dataInicio, dataTermo);
            });

            // CS14 takes a single date next to the teaching type, converted through the datetime
            // constraint like the CS13 dates.
            Get["api/relatorios/CS14/{matriculaId:int}/{tipoEnsino:int}/{dataSemana:datetime}"] = p =>
            {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var dataSemana = (DateTime)p.dataSemana;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS14(idMatricula, tipoEnsino, dataSemana);
            };

            Get["api/relatorios/CS15/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p =>
            {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS15(idMatricula, tipoEnsino, periodo);
            };

            Get["api/relatorios/CS15A/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] = p =>
            {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS15A(idMatricula, tipoEnsino, periodo);
            };

            // CS16 is keyed by enrolment alone, so as in CS13 the check uses the fixed Basico
            // teaching type.
            Get["api/relatorios/CS16/{matriculaId:int}"] = p => {
                var idMatricula = (int)p.matriculaId;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, TiposEnsino.Basico);

                return this.CS16(idMatricula);
            };

            Get["api/relatorios/CS17/{matriculaId:int}/{tipoEnsino:int}"] = p => {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS17(idMatricula, tipoEnsino);
            };

            // CS18 is keyed by a school year and a year id rather than by a student. The handler
            // only converts the two segments and calls the generator.
            Get["api/relatorios/CS18/{anoLetivo:int}/{idAno:int}"] = p =>
            {
                var anoLetivo = (int)p.anoLetivo;
                var idAno = (int)p.idAno;

                return this.CS18(anoLetivo, idAno);
            };

            // CS19 takes a single integer, passed to the generator unchanged.
            Get["api/relatorios/CS19/{roteiro:int}"] = p =>
            {
                var roteiro = (int)p.roteiro;

                return this.CS19(roteiro);
            };

            // This path has an extra literal segment after s08, so it cannot collide with
            // api/s08/{idRequerimento:int}, which has one segment fewer.
            Get["api/s08/disciplinas/{idMatricula:int}"] = (p =>
            {
                var idMatricula = (int)p.idMatricula;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, TiposEnsino.Basico);

                return this.DisciplinasAnulacaoMatriculaDisciplinas(idMatricula);
            });

            // Requests are listed by enrolment after the same Basico-typed check used by the other
            // enrolment-only routes.
            Get["api/pedidosconsulta/{idMatricula:int}"] = (p =>
            {
                var idMatricula = (int)p.idMatricula;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, TiposEnsino.Basico);

                return this.GetPedidosConsulta(idMatricula);
            });

            // Looks up an existing s08 request by its integer id and returns what
            // AnulacaoMatriculaDisciplinasWithValue yields for it.
            Get["api/s08/{idRequerimento:int}"] = (p =>
            {
                var idRequerimento = (int)p.idRequerimento;

                return this.AnulacaoMatriculaDisciplinasWithValue(idRequerimento);
            });

            // This is the only POST route. Its input comes from the request through model binding
            // rather than from route segments.
            Post["api/relatorios/eb020"] = (p =>
            {
                var pedidoConsulta = this.Bind<PedidoConsulta>();

                // If binding gives null, the handler returns null before any check or generation
                // runs.
                if (pedidoConsulta == null) return null;

                // Access is checked by the student id carried in the bound body, using the
                // ByIdAluno form of the check rather than the enrolment form.
                AllowedStudent.ByIdAluno(pedidoConsulta.IdAluno, (UserIdentity)Context.CurrentUser);

                // TipoRequerimento is compared with the value GetValueFromEnum gives for
                // DisciplinasESolicitacoesParaExcluir. Only that type takes the discipline-table
                // branch; every other value falls through to the general Requerimento call below.
                if (pedidoConsulta.TipoRequerimento == PedidosConsultaService.GetValueFromEnum(Tipo.DisciplinasESolicitacoesParaExcluir))
                {
                    // Disciplinas carries a JSON array held in a string field, and it is
                    // deserialized into Dados items. For example, a two-element array gives a list
                    // of two.
                    var disciplinas = JsonConvert.DeserializeObject<List<Dados>>(pedidoConsulta.Disciplinas);

                    // An empty array ends the request with null, so this branch never calls
                    // Requerimento without at least one discipline.
                    if (!disciplinas.Any()) return null;

                    // CreateDataTable, an extension method on the list, turns the items into a
                    // DataTable, which is the first argument of the table-taking overload.
                    var dataTable = disciplinas.CreateDataTable();

                    // This overload takes no teaching type, so the body's TipoEnsino is read only
                    // on the other branch.
                    return this.Requerimento(
                        dataTable,
                        pedidoConsulta.IncluirMotivo,
                        pedidoConsulta.IdMatricula,
                        pedidoConsulta.IdAluno,
                        pedidoConsulta.User,
                        pedidoConsulta.TextoMotivo
                    );
                }

                // The numeric TipoEnsino from the body is cast without validation, as in the GET
                // routes.
                var tipoEnsino = (InovarServices.Enumeracoes.TiposEnsino)pedidoConsulta.TipoEnsino;

                // Unlike the table branch, this overload also receives the teaching type and the
                // raw TipoRequerimento value.
                return this.Requerimento(
                        pedidoConsulta.IncluirMotivo,
                        pedidoConsulta.IdMatricula,
                        pedidoConsulta.IdAluno,
                        tipoEnsino,
                        pedidoConsulta.User,
                        pedidoConsulta.TextoMotivo,
                        pedidoConsulta.TipoRequerimento
                );
            });

            // Returns what RequerimentoWithValue gives for an existing eb020 request id.
            Get["api/eb020/{idRequerimento:int}"] = (p =>
            {
                var idRequerimento = (int)p.idRequerimento;

                return this.RequerimentoWithValue(idRequerimento);
            });

            // The id route above constrains its segment to int, so the literal tiposRequerimento
            // cannot be taken as an id and reaches this handler. It uses no parameters and returns
            // GetRequerimentos' result.
            Get["api/eb020/tiposRequerimento"] = (p =>
            {
                return this.GetRequerimentos();
            });

            // CS22 follows the period-based pattern: enrolment, teaching type and period are
            // parsed, checked, then forwarded.
            Get["api/relatorios/CS22/{matriculaId:int}/{tipoEnsino:int}/{periodo:int}"] =p =>
            {
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var periodo = (int)p.periodo;

                AllowedStudent.ByIdMatricula(idMatricula, (UserIdentity)Context.CurrentUser, tipoEnsino);

                return this.CS22(idMatricula, tipoEnsino, periodo);
            };

            // CS23 takes both a student id and an enrolment id. It uses the check overload that
            // receives both, plus the teaching type.
            Get["api/relatorios/CS23/{alunoId:int}/{matriculaId:int}/{tipoEnsino:int}/{anoLetivo:int}/{idAno:int}"] =p =>
            {
                var alunoId = (int)p.alunoId;
                var idMatricula = (int)p.matriculaId;
                var tipoEnsino = (TiposEnsino)p.tipoEnsino;
                var anoLetivo = (int)p.anoLetivo;
                var idAno = (int)p.idAno;

                AllowedStudent.ByIdMatricula(idMatricula,alunoId, (UserIdentity)Context.CurrentUser, tipoEnsino);

                // The school year and year id are forwarded to CS23 as parsed, after the argument
                // order alunoId, idMatricula, tipoEnsino that the route also uses.
                return this.CS23(alunoId,idMatricula,tipoEnsino,anoLetivo, idAno);
            };
        }
    }
}
