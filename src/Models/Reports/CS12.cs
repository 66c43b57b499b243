/*
 * Empty public class with only a parameterless constructor.
 */
namespace ConsultaAlunos.Models.Reports
{
    public class CS12
    {
        public CS12()
        {

        }
    }
}
