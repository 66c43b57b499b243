/*
 * Holds a static URL taken once from a new ConfSige instance, when the class is first used.
 */
namespace ConsultaAlunos.Models.SIGE
{
    class URLSige
    {
       public URLSige()
        {
        
        
        }

       public static string _URL = new ConfSige().URL;
    }
}
