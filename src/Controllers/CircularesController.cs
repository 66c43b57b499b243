/*
 * Serves circulars to signed-in users. One GET lists a student's circulars, two POSTs record that
 * a circular was viewed or answered with a participation choice, and another GET streams an
 * attachment. Every route first checks the school NIF with CircularesHelper.isAllowedNif and
 * answers 403 when it is not allowed. Each route then ties the request to a student of the current
 * user through AllowedStudent before calling CircularesService or FilesService. Results go back as
 * JSON or, for attachments, as a file built by RelatoriosController.BuildResponse.
 */
using Nancy;
using Nancy.ModelBinding;
using System;
using InovarServices.Circulares;
using InovarDal.AlunosOrmModel;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Faturacao;
using System.Collections.Generic;
using InovarServices.GLOBAL_;
using ConsultaAlunos.Controllers.Helpers;
using static InovarServices.UtilzadoresService;
using InovarServices.QGenerisEnum;

namespace ConsultaAlunos.Controllers
{
    public class CircularesController : SecureNancyModule
    {
        /// <summary>
        /// Both POST routes bind their body to this class; the viewed route copies only the two
        /// ids, while the participation route also copies Participa.
        /// </summary>
        private class CircularAluno
        {
            public int IDCircular { get; set; }
            public int IDAluno { get; set; }
            public bool Participa { get; set; }
        }

        public CircularesController()
        {
            var circularService = new CircularesService();
            // The school data for id 1 is read once per controller instance, and all four route
            // closures capture the NIF, so each request reuses the same value.
            var nif = new EscolaService().Get_DadosEscola(1).Nif;

            Get["api/circular/{idAluno}"] = p =>
            {
                try
                {
                    if (!CircularesHelper.isAllowedNif(nif))
                    {
                        return HttpStatusCode.Forbidden;
                    }
                    else
                    {
                        int idaluno = p.idAluno;

                        // The cast uses as, so a missing or differently typed user gives null, and
                        // the route returns null instead of throwing.
                        UserIdentity user = Context.CurrentUser as UserIdentity;
                        if (user == null)
                        {
                            return null;
                        }
                        AllowedStudent.ByIdAluno(idaluno, user);

                        UserData data = user.GetAluno(idaluno);
                        if (data == null)
                        {
                            return null;
                        }

                        // Users for whom IsOutro holds get no list; the other users are split
                        // between guardian and student audiences below.
                        if (data.IsOutro())
                        {
                            return null;
                        }
                        // A user whose data has IsEE true gets the circulars addressed to
                        // EncEducacao for this student, and any other user gets those for Alunos.
                        PublicAlvo alvo = data.IsEE ? PublicAlvo.EncEducacao : PublicAlvo.Alunos;

                        List<CircularesBunde> lc = circularService.GetCirculares(idaluno, alvo);
                        return Response.AsJson(lc, HttpStatusCode.OK);
                    }
                }
                catch (Exception)
                {
                    // Only this route catches exceptions, so any failure in the checks or the
                    // lookup becomes a 500 with no body.
                    return HttpStatusCode.InternalServerError;
                }

            };

            Post["api/circular/vista"] = rep =>
            {
                if (!CircularesHelper.isAllowedNif(nif))
                {
                    return HttpStatusCode.Forbidden;
                }
                else
                {
                    var circularaluno = this.Bind<CircularAluno>();
                    if (circularaluno == null)
                    {
                        return null;
                    }
                    // Only the student and circular ids go into the reading record; the user name
                    // is passed separately as the reader.
                    CircularLeitura reg = new CircularLeitura()
                    {
                        FK_Aluno = circularaluno.IDAluno,
                        FK_Circular = circularaluno.IDCircular
                    };
                    UserIdentity user = (UserIdentity)Context.CurrentUser;
                    AllowedStudent.ByIdAluno(circularaluno.IDAluno, user);
                    CircularesBunde ret = circularService.LeuCircular(reg, user.UserName);
                    return Response.AsJson(ret, HttpStatusCode.OK);
                }
            };

            Post["api/circular/participa"] = rep =>
            {
                if (!CircularesHelper.isAllowedNif(nif))
                {
                    return HttpStatusCode.Forbidden;
                }
                else
                {
                    var circularaluno = this.Bind<CircularAluno>();
                    if (circularaluno == null)
                    {
                        return null;
                    }
                    // This is the same record as in the viewed route, plus the Participa answer
                    // taken from the body.
                    CircularLeitura reg = new CircularLeitura()
                    {
                        FK_Aluno = circularaluno.IDAluno,
                        FK_Circular = circularaluno.IDCircular,
                        Participa = circularaluno.Participa
                    };
                    UserIdentity user = (UserIdentity)Context.CurrentUser;
                    AllowedStudent.ByIdAluno(circularaluno.IDAluno, user);
                    CircularesBunde ret = circularService.RespondeuCircular(reg, user.UserName);
                    return Response.AsJson(ret, HttpStatusCode.OK);
                }
            };

            Get["api/circular/download/{idanexo}"] = rep =>
            {
                if (!CircularesHelper.isAllowedNif(nif))
                {
                    return HttpStatusCode.Forbidden;
                }
                else
                {
                    // The id stays a string and serves both as the query parameter for the access
                    // check and as the file key.
                    string idanexo = (string)rep.idanexo;

                    // The file must be of a circular sent to a student of the user.
                    AllowedStudent.ByIdsAlunos((UserIdentity)Context.CurrentUser, BdItem.Ident,
                        "SELECT a.FK_Aluno FROM CircularAnexo x JOIN CircularAluno a ON a.FK_Circular = x.FK_Circular WHERE x.FK_Ficheiro = @p0", idanexo);
                    InovarServices.DALDTOs.Ficheiro ficheiro = FilesService.GetFile(idanexo);
                    if (ficheiro == null)
                    {
                        return HttpStatusCode.NotFound;
                    }

                    byte[] data = ficheiro.File;
                    string nome = ficheiro.Nome;
                    // A new RelatoriosController is created only to reuse its file response
                    // builder, with the stored file name.
                    return new RelatoriosController().BuildResponse(data, nome, new ConsultaAlunos.Models.CustomResponse());
                }
            };
        }
    }
}
