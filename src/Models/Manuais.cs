/*
 * Holds one subject name with its list of manuals, and can flatten them into rows that repeat the
 * subject on each manual. ToFlat builds a new list with one ManuaisFlat per ManualDisc, in list
 * order, copying the five manual fields and adding Disciplina.
 */
using System.Collections.Generic;

namespace ConsultaAlunos.Models
{
    public class Manuais
    {
        public string Disciplina
        {
            get;
            set;
        }

        /// <summary>
        /// An empty ManuaisDisc gives an empty list. Because the field is public and assignable,
        /// setting it to null makes the foreach throw.
        /// </summary>
        public List<ManuaisFlat> ToFlat()
        {
            List<ManuaisFlat> lst = new List<ManuaisFlat>();
            foreach(ManualDisc md in ManuaisDisc)
            {
                lst.Add(new ManuaisFlat() { Autores = md.Autores, Disciplina = Disciplina, Editora = md.Editora,
                                            ISBN = md.ISBN, Preco = md.Preco, Titulo = md.Titulo});
            }
            return lst;
        }

        /// <summary>
        /// Initialised at construction, so ToFlat works on a fresh instance without any setup.
        /// </summary>
        public List<ManualDisc> ManuaisDisc = new List<ManualDisc>();

        public class ManualDisc
        {
            public string Autores
            {
                get; set;
            }
            public string Editora
            {
                get; set;
            }
            public string ISBN
            {
                get; set;
            }
            public decimal Preco
            {
                get; set;
            }
            public string Titulo
            {
                get; set;
            }
        }

        public class ManuaisFlat
        {
            public string Disciplina
            {
                get; set;
            }
            public string Autores
            {
                get; set;
            }
            public string Editora
            {
                get; set;
            }
            public string ISBN
            {
                get; set;
            }
            public decimal Preco
            {
                get; set;
            }
            public string Titulo
            {
                get; set;
            }
        }

    }


}
