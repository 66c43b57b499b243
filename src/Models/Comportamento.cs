/*
 * Plain record of dated text entries; Data is a string, not a DateTime.
 */
namespace ConsultaAlunos.Models
{
    class Comportamento
    {
        public string Data { get; set; }
        public string Descricao { get; set; }
        public string Professor { get; set; }
        public string gravidade { get;set;}
    }
}
