using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Linq;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace InovarServices.Consulta
{
    /// <summary>Documents the school makes available to a student, or to the student's whole class, from one of its apps (Ident database).</summary>
    public static partial class DocumentosService
    {
        public partial class DocInfo
        {
            public int Id { get; set; }
            /// <summary>True for a document of the class, false for one of the student.</summary>
            public bool DocTurma { get; set; }
            public string Nome { get; set; }
            public string Descricao { get; set; }
            public DateTime Data { get; set; }
        }

        /// <summary>The student's and the class's documents from that app, newest first.</summary>
        public static List<DocInfo> GetDocumentosAluno(int idAluno, int idTurma, AppItem app) =>
            Sql.Q(BdItem.Ident, "SELECT Id, false AS DocTurma, Nome, Descricao, Data FROM DocumentoAluno WHERE Fk_Aluno = @p0 AND Aplicacao = @p2 " +
                "UNION ALL SELECT Id, true, Nome, Descricao, Data FROM DocumentoTurma WHERE Fk_Turma = @p1 AND Aplicacao = @p2 ORDER BY Data DESC, Id DESC",
                idAluno, idTurma, (int)app).ToTypedList<DocInfo>();

        /// <summary>The document's content and name; an empty one when there is none.</summary>
        public static DALDTOs.Ficheiro GetDocumento(int id, bool docTurma) =>
            Sql.Q(BdItem.Ident, "SELECT Ficheiro AS File, Nome FROM " + (docTurma ? "DocumentoTurma" : "DocumentoAluno") + " WHERE Id = @p0", id)
                .ToTypedList<DALDTOs.Ficheiro>().FirstOrDefault() ?? new DALDTOs.Ficheiro();
    }
}
