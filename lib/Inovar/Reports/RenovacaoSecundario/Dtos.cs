/*
 * Gives DTOCursoTurma the course name that DaCursoDaTurma fills.
 */
namespace InovarServices.DALDTOs
{
    public partial class DTOCursoTurma
    {
        public string Nome { get; set; }
    }
}
