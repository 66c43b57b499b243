using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.AlunosOrmModel;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InovarServices.QGenerisEnum;

namespace InovarServices.QGenerisEnum
{
    /// <summary>Whom something is meant for: the students, their guardians, or both.</summary>
    public enum PublicAlvo { Alunos = 1, EncEducacao = 2, Todos = 3 }
}

namespace InovarDal.AlunosOrmModel
{
    /// <summary>A student's reading of a circular and, where it asks, the answer whether the student takes part.</summary>
    public partial class CircularLeitura
    {
        public int FK_Circular { get; set; }
        public int FK_Aluno { get; set; }
        public bool? Participa { get; set; }
    }
}

namespace InovarServices.Circulares
{
    public partial class CircularAnexo
    {
        public string IdAnexo { get; set; }
        public string Nome { get; set; }
    }

    /// <summary>A circular as one student sees it: its text and files, whether it was read and the answer given.</summary>
    public partial class CircularesBunde
    {
        public int IDCircular { get; set; }
        public string Titulo { get; set; }
        public string Texto { get; set; }
        public DateTime Data { get; set; }
        public bool PedeParticipacao { get; set; }
        public bool Lida { get; set; }
        public DateTime? DataLeitura { get; set; }
        public bool? Participa { get; set; }
        public List<CircularAnexo> Anexos { get; set; } = new List<CircularAnexo>();
    }

    /// <summary>The school's circulars to students and guardians (Ident database).</summary>
    public partial class CircularesService
    {
        /// <summary>The circulars sent to the student for that public (or for both), newest first.</summary>
        public List<CircularesBunde> GetCirculares(int idAluno, PublicAlvo alvo) => Ler(idAluno, alvo, 0);

        /// <summary>Records the first reading; null when the circular wasn't sent to the student.</summary>
        public CircularesBunde LeuCircular(CircularLeitura reg, string utilizador)
        {
            var circular = Ler(reg.FK_Aluno, null, reg.FK_Circular).FirstOrDefault();
            if (circular != null && !circular.Lida)
            {
                Sql.Execute(BdItem.Ident, "INSERT INTO CircularLeitura (FK_Circular, FK_Aluno, Data, Utilizador) VALUES (@p0, @p1, now(), @p2)", reg.FK_Circular, reg.FK_Aluno, utilizador);
                circular = Ler(reg.FK_Aluno, null, reg.FK_Circular).FirstOrDefault();
            }
            return circular;
        }

        /// <summary>Records the answer (and the reading) of a circular that asks for one; null when the circular wasn't sent to the student.</summary>
        public CircularesBunde RespondeuCircular(CircularLeitura reg, string utilizador)
        {
            var circular = LeuCircular(reg, utilizador);
            if (circular == null || !circular.PedeParticipacao) return circular;
            Sql.Execute(BdItem.Ident, "UPDATE CircularLeitura SET Participa = @p2, DataResposta = now(), Utilizador = @p3 WHERE FK_Circular = @p0 AND FK_Aluno = @p1",
                reg.FK_Circular, reg.FK_Aluno, (object)reg.Participa ?? DBNull.Value, utilizador);
            return Ler(reg.FK_Aluno, null, reg.FK_Circular).FirstOrDefault();
        }

        private static List<CircularesBunde> Ler(int idAluno, PublicAlvo? alvo, int idCircular)
        {
            var circulares = Sql.Q(BdItem.Ident, "SELECT c.Id AS IDCircular, c.Titulo, c.Texto, c.Data, c.PedeParticipacao, l.Id IS NOT NULL AS Lida, l.Data AS DataLeitura, l.Participa " +
                "FROM Circular c JOIN CircularAluno a ON a.FK_Circular = c.Id AND a.FK_Aluno = @p0 LEFT JOIN CircularLeitura l ON l.FK_Circular = c.Id AND l.FK_Aluno = @p0 " +
                "WHERE (@p1 = 0 OR c.PublicoAlvo IN (@p1, @p2)) AND (@p3 = 0 OR c.Id = @p3) ORDER BY c.Data DESC, c.Id DESC",
                idAluno, (int?)alvo ?? 0, (int)PublicAlvo.Todos, idCircular).ToTypedList<CircularesBunde>();
            foreach (var c in circulares)
                c.Anexos = Sql.Q(BdItem.Ident, "SELECT a.FK_Ficheiro AS IdAnexo, f.Nome FROM CircularAnexo a JOIN Ficheiro f ON f.Id = a.FK_Ficheiro WHERE a.FK_Circular = @p0 ORDER BY a.Id", c.IDCircular)
                    .ToTypedList<CircularAnexo>();
            return circulares;
        }
    }

    /// <summary>Files kept in the Ident database under a text key.</summary>
    public static partial class FilesService
    {
        /// <summary>The file's content and name; null when there is none under that key.</summary>
        public static DALDTOs.Ficheiro GetFile(string id) =>
            Sql.Q(BdItem.Ident, "SELECT Id AS ID, Conteudo AS File, Nome FROM Ficheiro WHERE Id = @p0", id ?? "").ToTypedList<DALDTOs.Ficheiro>().FirstOrDefault();
    }
}
