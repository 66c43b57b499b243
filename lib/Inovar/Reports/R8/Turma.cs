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

        private static bool Flag(DataRow row, string column) => row[column] is bool b && b;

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
