using Sql = InovarMais.Core.SQL;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using InovarDal.DataStructRegular;
using InovarDal.IdentOrmModel;
using InovarServices.Enumeracoes;

namespace InovarServices.Consulta.Conf
{
    /// <summary>
    /// What a class may show on the portal for each period: marks, intercalar marks and syntheses. The school
    /// year (AnoLectivo) publishes marks per term; a class's own ConfigTurmaAvaliacao replaces those flags; a
    /// class organised in semesters (ConfigTurmaAvaliacaoSemestres, in a school year that uses them) answers per
    /// period id instead of per term. Recurrent-teaching classes publish every term's marks and no syntheses.
    /// </summary>
    public partial class Turma
    {
        public Configuracao Conf { get; private set; } = new Configuracao();

        public Turma(int turmaId, TiposEnsino tipoEnsino = TiposEnsino.Regular)
        {
            if (tipoEnsino == TiposEnsino.Recorrente)
            {
                Conf.PublicarNotas1P = Conf.PublicarNotas2P = Conf.PublicarNotas3P = true;
                Conf.PublicarNotasIntercalares1P = Conf.PublicarNotasIntercalares2P = Conf.PublicarNotasIntercalares3P = true;
                return;
            }

            var rows = Sql.Q(BasesDados.De(tipoEnsino),
                "SELECT a.* FROM Turma t JOIN AnoLectivo a ON a.Ano = t.AnoLectivo WHERE t.Pk_Turma = @p0", turmaId);
            var usaSemestresAno = false;
            if (rows.Rows.Count > 0)
            {
                var row = rows.Rows[0];
                Conf.PublicarNotas1P = Conf.PublicarNotasIntercalares1P = Flag(row, "PublicarNotas1P");
                Conf.PublicarNotas2P = Conf.PublicarNotasIntercalares2P = Flag(row, "PublicarNotas2P");
                Conf.PublicarNotas3P = Conf.PublicarNotasIntercalares3P = Flag(row, "PublicarNotas3P");
                usaSemestresAno = Flag(row, "UsaSemestres");
                DateTime Data(string column) => row.Table.Columns.Contains(column) && row[column] is DateTime d ? d : new DateTime(1900, 1, 1);
                Conf.Inicio1P = Data("P1DataInicio"); Conf.Inicio2P = Data("P2DataInicio"); Conf.Inicio3P = Data("P3DataInicio");
                Conf.Fim1P = Data("P1DataFim"); Conf.Fim2P = Data("P2DataFim"); Conf.Fim3P = Data("P3DataFim");
                Conf.Intercalar1P = Data("P1Intercalar"); Conf.Intercalar2P = Data("P2Intercalar"); Conf.Intercalar3P = Data("P3Intercalar");
            }

            IDadosExtraTurmaService extra = tipoEnsino == TiposEnsino.Profissional ? new DadosExtraTurmaProfissionalService() : new DadosExtraTurmaService();
            var semestres = usaSemestresAno ? extra.Get<ConfigTurmaAvaliacaoSemestres>(turmaId) : null;
            if (semestres != null && semestres.IdOrganizacao > 0)
            {
                Conf.UsaSemestres = true;
                Conf.ConfigSemestres = new Dictionary<OrganizacaoPeriodo, ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos>();
                foreach (var periodo in semestres.Periodos)
                    Conf.ConfigSemestres[periodo] = semestres.ConfigExtra.FirstOrDefault(x => x.IdPeriodo == periodo.Id);
                return;
            }

            var av = extra.Get<ConfigTurmaAvaliacao>(turmaId);
            if (av != null)
            {
                Conf.PublicarNotas1P = av.Publicar1P; Conf.PublicarNotas2P = av.Publicar2P; Conf.PublicarNotas3P = av.Publicar3P;
                Conf.PublicarNotasIntercalares1P = av.Publicar1PIntercalar; Conf.PublicarNotasIntercalares2P = av.Publicar2PIntercalar; Conf.PublicarNotasIntercalares3P = av.Publicar3PIntercalar;
                Conf.PublicarSinteses1P = av.PublicarSinteses1P; Conf.PublicarSinteses2P = av.PublicarSinteses2P; Conf.PublicarSinteses3P = av.PublicarSinteses3P;
                Conf.PublicarSintesesIntercalares1P = av.PublicarSintesesIntercalares1P; Conf.PublicarSintesesIntercalares2P = av.PublicarSintesesIntercalares2P;
                Conf.PublicarSintesesIntercalares3P = av.PublicarSintesesIntercalares3P;
            }
        }

        /// <summary>Final marks of the period (a term 1-3, or a period id under semesters).</summary>
        public bool CanShowScores(int periodo) => Conf.UsaSemestres ? Semestre(periodo)?.Publicar == true : Termo(periodo, Conf.PublicarNotas1P, Conf.PublicarNotas2P, Conf.PublicarNotas3P);

        /// <summary>Final syntheses of the period.</summary>
        public bool CanShowSinteses(int periodo) => Conf.UsaSemestres ? Semestre(periodo)?.PublicarSinteses == true : Termo(periodo, Conf.PublicarSinteses1P, Conf.PublicarSinteses2P, Conf.PublicarSinteses3P);

        /// <summary>Intercalar marks of the period; under semesters they follow the period's marks.</summary>
        public bool CanShowIntercalarScores(int periodo) => Conf.UsaSemestres ? Semestre(periodo)?.Publicar == true
            : Termo(periodo, Conf.PublicarNotasIntercalares1P, Conf.PublicarNotasIntercalares2P, Conf.PublicarNotasIntercalares3P);

        /// <summary>Intercalar syntheses of the period; under semesters they follow the period's syntheses.</summary>
        public bool CanShowSintesesIntercalares(int periodo) => Conf.UsaSemestres ? Semestre(periodo)?.PublicarSinteses == true
            : Termo(periodo, Conf.PublicarSintesesIntercalares1P, Conf.PublicarSintesesIntercalares2P, Conf.PublicarSintesesIntercalares3P);

        /// <summary>Both the intercalar marks and the intercalar syntheses of the period.</summary>
        public bool CanShowIntercalarSintesesNotas(int periodo) => CanShowIntercalarScores(periodo) && CanShowSintesesIntercalares(periodo);

        private ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos Semestre(int periodo) => Conf.ConfigSemestres.FirstOrDefault(x => x.Key.Id == periodo).Value;

        private static bool Termo(int periodo, bool p1, bool p2, bool p3) => periodo == 1 ? p1 : periodo == 2 ? p2 : periodo == 3 && p3;

        private static bool Flag(DataRow row, string column) => row.Table.Columns.Contains(column) && row[column] is bool b && b;

        /// <summary>The class's publication flags per term and, under semesters, per period of its organisation.</summary>
        public partial class Configuracao
        {
            public bool PublicarNotas1P { get; set; }
            public bool PublicarNotas2P { get; set; }
            public bool PublicarNotas3P { get; set; }
            public bool PublicarNotasIntercalares1P { get; set; }
            public bool PublicarNotasIntercalares2P { get; set; }
            public bool PublicarNotasIntercalares3P { get; set; }
            public bool PublicarSinteses1P { get; set; }
            public bool PublicarSinteses2P { get; set; }
            public bool PublicarSinteses3P { get; set; }
            public bool PublicarSintesesIntercalares1P { get; set; }
            public bool PublicarSintesesIntercalares2P { get; set; }
            public bool PublicarSintesesIntercalares3P { get; set; }
            public bool UsaSemestres { get; set; }
            public Dictionary<OrganizacaoPeriodo, ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos> ConfigSemestres { get; set; }
                = new Dictionary<OrganizacaoPeriodo, ConfigTurmaAvaliacaoSemestres.ConfigComplementarPeriodos>();
        }
    }
}

namespace InovarDal.DataStructRegular
{
    /// <summary>A class's own publication flags per term (DadosExtraTurma of kind ConfigTurmaAvaliacao).</summary>
    public partial class ConfigTurmaAvaliacao
    {
        public bool Publicar1PIntercalar { get; set; }
        public bool Publicar2PIntercalar { get; set; }
        public bool Publicar3PIntercalar { get; set; }
        public bool PublicarSintesesIntercalares1P { get; set; }
        public bool PublicarSintesesIntercalares2P { get; set; }
        public bool PublicarSintesesIntercalares3P { get; set; }
    }
}
