/*
 * Plain data holder for one subject and component. It has three sets of fields suffixed 1, 2 and
 * 3, and each set has three string values and two integer counts. Set 3 adds three more string
 * values before its counts.
 */
namespace ConsultaAlunos.Models.Angola
{
    public class DisciplinaAvaliar
    {
        public string Disciplina { get; set; }
        public string Componente { get; set; }

        public string MAC1 { get; set; }
        public string CPP1 { get; set; }
        public string CT1 { get; set; }
        public int FJ1 { get; set; }
        public int FI1 { get; set; }

        public string MAC2 { get; set; }
        public string CPP2 { get; set; }
        public string CT2 { get; set; }
        public int FJ2 { get; set; }
        public int FI2 { get; set; }

        public string MAC3 { get; set; }
        public string CPP3 { get; set; }
        public string CT3 { get; set; }
        public string CAP3 { get; set; }
        public string CPE3 { get; set; }
        public string CF3 { get; set; }

        public int FJ3 { get; set; }
        public int FI3 { get; set; }
	}
}
