/*
 * Reports which teaching types (Regular, Profissional, CursosEFA) the installation has, based on
 * InovarServices.SubSistema.
 */
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Models
{
    public class TipoEnsino
    {
        /// <summary>
        /// The list always has three entries in the fixed order Regular, Profissional, CursosEFA.
        /// The availability of CursosEFA comes from TemRecorrente.
        /// </summary>
        public static List<TipoEnsinoDisponivel> GetDisponibilidadeTiposEnsino()
        {
            return new List<TipoEnsinoDisponivel>()
            {
                new TipoEnsinoDisponivel { Tipo = InovarServices.Enumeracoes.TiposEnsino.Regular, Disponivel = TemRegular() },
                new TipoEnsinoDisponivel { Tipo = InovarServices.Enumeracoes.TiposEnsino.Profissional, Disponivel = TemProfissional() },
                new TipoEnsinoDisponivel { Tipo = InovarServices.Enumeracoes.TiposEnsino.CursosEFA, Disponivel = TemRecorrente() }
            };
        }

        public static List<TipoEnsinoDisponivel> GetTiposEnsinoDisponiveis()
        {
            // Keeps only the available entries in the same order, and can return an empty list.
            return GetDisponibilidadeTiposEnsino().Where(x => x.Disponivel).ToList();
        }

        public static bool TemRegular()
        {
            return InovarServices.SubSistema.TemRegular();
        }

        public static bool TemProfissional()
        {
            // Calls TemProfissional with false.
            return InovarServices.SubSistema.TemProfissional(false);
        }

        public static bool TemRecorrente()
        {
            return InovarServices.SubSistema.TemRecorrente();
        }

        public class TipoEnsinoDisponivel
        {
            public InovarServices.Enumeracoes.TiposEnsino Tipo { get; set; }
            public bool Disponivel { get; set; }
            /// <summary>
            /// Exposes the numeric value of Tipo, read-only.
            /// </summary>
            public int TipoEnsino
            {
                get { return (int)Tipo; }
            }
        }
    }
}
