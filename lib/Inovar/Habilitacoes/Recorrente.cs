/*
 * Builds, for one student of the recurrent database, a list of course records, each holding its
 * subjects and each subject its modules. DaListaHabilitacoesDoAluno reads the records first. For
 * each record it then reads all of that record's modules at once and groups them by subject row.
 * Last it reads the subjects and attaches each subject's group. Missing text becomes an empty
 * string, a missing date 1900-01-01 and a missing average 0.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using RecorrenteService.DALDTOs;

namespace RecorrenteService.DALDTOs
{
    public partial class DTOModuloHabilitacao
    {
        public string NomeModulo { get; set; }
        public int Nota { get; set; }
        /// <summary>
        /// Holds 1900-01-01 when the row has no date, through the Data helper in
        /// DaListaHabilitacoesDoAluno.
        /// </summary>
        public DateTime DataNota { get; set; }
        public bool NotaEquivalencia { get; set; }
        /// <summary>Approved by an administrative decision.</summary>
        public bool AprovacaoAdm { get; set; }
    }

    public partial class DTODisciplinaHabilitacao
    {
        public int Ordem { get; set; }
        public string NomeDisciplina { get; set; }
        /// <summary>1 general, 2 specific training.</summary>
        public int FK_Componente { get; set; }
        public int ClassificacaoFinal { get; set; }
        /// <summary>
        /// Starts as an empty list, so a subject without modules has an empty list rather than
        /// null.
        /// </summary>
        public List<DTOModuloHabilitacao> ListaModulos { get; set; } = new List<DTOModuloHabilitacao>();
    }

    /// <summary>A recurrent-education course record of the student.</summary>
    public partial class DTOHabilitacaoDoAluno
    {
        public int FK_Curso { get; set; }
        public string NomeCurso { get; set; }
        public string AnoLectivoConclusao { get; set; }
        public DateTime DataCartaCurso { get; set; }
        public string TermoLivro { get; set; }
        public string TermoFolha { get; set; }
        /// <summary>
        /// Set to 0 when the column is null, so a missing average reads the same as a stored 0.
        /// </summary>
        public double MediaCurso { get; set; }
        public double MediaAcessoES { get; set; }
        public List<DTODisciplinaHabilitacao> ListaDisciplinasHabilitacao { get; set; } = new List<DTODisciplinaHabilitacao>();
    }
}

namespace RecorrenteService.Services
{
    /// <summary>The recurrent database's course records (Habilitacao), their subjects and the subjects' modules.</summary>
    public partial class HabilitacoesServiceNew
    {
        public List<DTOHabilitacaoDoAluno> DaListaHabilitacoesDoAluno(int alunoId)
        {
            // Any value that is not a DateTime, such as DBNull, becomes 1900-01-01; the vocational
            // records use the same fallback date.
            DateTime Data(object v) => v is DateTime d ? d : new DateTime(1900, 1, 1);
            var lista = new List<DTOHabilitacaoDoAluno>();
            // Records come ordered by school year of conclusion and then by course name, with
            // alunoId bound to @p0.
            foreach (DataRow h in Sql.Q(BdItem.recorrentes,
                "SELECT h.*, c.Designacao FROM Habilitacao h JOIN Curso c ON c.Pk_Curso = h.Fk_Curso WHERE h.Fk_Aluno = @p0 ORDER BY h.AnoLectivoConclusao, c.Designacao", alunoId).Rows)
            {
                // One query reads every module of the record, joined through its subject row and
                // ordered by grade date then key. ToLookup keeps that order inside each group and
                // keys it by Fk_HabilitacaoDisciplina, so each subject below takes its modules by
                // its own Pk_HabilitacaoDisciplina.
                var modulos = Sql.Q(BdItem.recorrentes,
                    "SELECT m.* FROM HabilitacaoModulo m JOIN HabilitacaoDisciplina d ON d.Pk_HabilitacaoDisciplina = m.Fk_HabilitacaoDisciplina " +
                    "WHERE d.Fk_Habilitacao = @p0 ORDER BY m.DataNota, m.Pk_HabilitacaoModulo", h["Pk_Habilitacao"]).Rows.Cast<DataRow>().ToLookup(m => Convert.ToInt32(m["Fk_HabilitacaoDisciplina"]));
                // A lookup gives an empty sequence for a key it lacks, so a subject without
                // modules gets an empty ListaModulos. Ordem, Fk_Componente, ClassificacaoFinal and
                // Nota go through Convert.ToInt32, which throws on DBNull. NotaEquivalencia and
                // AprovacaoAdm are cast straight to bool. These columns must therefore hold
                // values.
                lista.Add(new DTOHabilitacaoDoAluno
                {
                    FK_Curso = Convert.ToInt32(h["Fk_Curso"]),
                    NomeCurso = h["Designacao"] as string ?? "",
                    AnoLectivoConclusao = h["AnoLectivoConclusao"] as string ?? "",
                    DataCartaCurso = Data(h["DataCartaCurso"]),
                    TermoLivro = h["TermoLivro"] as string ?? "",
                    TermoFolha = h["TermoFolha"] as string ?? "",
                    MediaCurso = h["MediaCurso"] is DBNull ? 0 : Convert.ToDouble(h["MediaCurso"]),
                    MediaAcessoES = h["MediaAcessoES"] is DBNull ? 0 : Convert.ToDouble(h["MediaAcessoES"]),
                    ListaDisciplinasHabilitacao = Sql.Q(BdItem.recorrentes,
                        "SELECT hd.*, d.Designacao, d.Ordem FROM HabilitacaoDisciplina hd JOIN Disciplina d ON d.Pk_Disciplina = hd.Fk_Disciplina WHERE hd.Fk_Habilitacao = @p0",
                        h["Pk_Habilitacao"]).Rows.Cast<DataRow>().Select(d => new DTODisciplinaHabilitacao
                        {
                            Ordem = Convert.ToInt32(d["Ordem"]),
                            NomeDisciplina = d["Designacao"] as string ?? "",
                            FK_Componente = Convert.ToInt32(d["Fk_Componente"]),
                            ClassificacaoFinal = Convert.ToInt32(d["ClassificacaoFinal"]),
                            ListaModulos = modulos[Convert.ToInt32(d["Pk_HabilitacaoDisciplina"])].Select(m => new DTOModuloHabilitacao
                            {
                                NomeModulo = m["Designacao"] as string ?? "",
                                Nota = Convert.ToInt32(m["Nota"]),
                                DataNota = Data(m["DataNota"]),
                                NotaEquivalencia = (bool)m["NotaEquivalencia"],
                                AprovacaoAdm = (bool)m["AprovacaoAdm"],
                            }).ToList(),
                        }).ToList(),
                });
            }
            // Empty when the student has no record.
            return lista;
        }
    }
}
