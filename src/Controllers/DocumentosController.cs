/*
 * Lists and downloads a student's documents. The listing checks the student against the current
 * user and checks that the Assiduidade menu is visible for the requested teaching type. It then
 * asks DocumentosService for the documents of that student and class, under the app item that
 * matches the type. The download binds a DocInfo, checks ownership only for documents that are not
 * class documents, and streams the file.
 */
using ConsultaAlunos.Models;
using InovarServices.Consulta;
using InovarServices.Enumeracoes;
using Nancy;
using Nancy.ModelBinding;
using System.Web;

namespace ConsultaAlunos.Controllers
{
    public class DocumentosController : SecureNancyModule
    {
        public DocumentosController()
        {
            Get["api/documentos/{idAluno:int}/{idTurma:int}/{tipoEnsino:int}"] = p =>
            {
                int idAluno = (int)p.idAluno;
                int idTurma = (int)p.idTurma;
                TiposEnsino ensino = (TiposEnsino)(int)p.tipoEnsino;
                AllowedStudent.ByIdAluno(idAluno, (UserIdentity)Context.CurrentUser);
                MenuAuthorizer.ThrowIfNotVisible(MenuAuthorizer.Item.Assiduidade, ensino);
                InovarMais.Core.Shared.AppItem item = InovarMais.Core.Shared.AppItem.InovarApp;
                // Secundario selects the secondary-school app item; every other teaching type
                // keeps InovarApp.
                if (ensino == TiposEnsino.Secundario)
                    item = InovarMais.Core.Shared.AppItem.InovarAppEnsinoSecundario;
                var docs = DocumentosService.GetDocumentosAluno(idAluno, idTurma, item);
                return Response.AsJson(docs);
            };
            Post["api/documentos/download/"] = p =>
            {
                DocumentosService.DocInfo doc = this.Bind<DocumentosService.DocInfo>();
                // As in the listing, a student's own document is only for the users of that student.
                if (!doc.DocTurma)
                    AllowedStudent.ByIdsAlunos((UserIdentity)Context.CurrentUser, InovarMais.Core.Shared.BdItem.Ident, "SELECT Fk_Aluno FROM DocumentoAluno WHERE Id = @p0", doc.Id);
                var documento = DocumentosService.GetDocumento(doc.Id, doc.DocTurma);
                // Here the current user name is also passed to the response builder, unlike in the
                // circular attachment download.
                return new RelatoriosController().BuildResponse(documento.File, documento.Nome,
                    new Models.CustomResponse(),
                    Context.CurrentUser.UserName);
            };
        }
    }
}
