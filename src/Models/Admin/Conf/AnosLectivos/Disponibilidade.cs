/*
 * Pairs a school year with an availability flag; Extenso turns an AnoLectivo of 2023 into
 * "2023/2024".
 */
namespace ConsultaAlunos.Models.Admin.Conf.AnosLectivos
{
    public class Disponibilidade
    {
        public int AnoLectivo { get; set; }
        public bool Disponivel { get; set; }

        public string Extenso
        {
            get { return string.Join("/", AnoLectivo, AnoLectivo+1); }
        }
    }
}
