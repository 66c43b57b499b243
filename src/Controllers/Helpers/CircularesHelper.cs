/*
 * Keeps a fixed static list of NIF strings and answers whether a given NIF is in it; both static
 * members read the same shared list.
 */
using System.Collections.Generic;

namespace ConsultaAlunos.Controllers.Helpers
{
    public class CircularesHelper
    {
        public static List<string> AllowedNifsCirculares()
        {
            return _allowedNifsCirculares;
        }

        static List<string> _allowedNifsCirculares = new List<string>() { "500000000" };

        public CircularesHelper()
        {
        }
        public static bool isAllowedNif(string nif)
        {
          return  _allowedNifsCirculares.Contains(nif);
        }
    }
}
