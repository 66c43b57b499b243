using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using InovarMais.Core.Shared;

namespace InovarServices.Angola
{


    /// <summary>The note entered on an Angolan student's record.</summary>
    public enum Averbamento
    {
        [Description("")] SemAverbamento = 0,
        [Description("Transita")] Transita = 1,
        [Description("Não Transita")] NaoTransita = 2,
    }

    /// <summary>Angola's rule: the student moves on when every subject's grade reaches half the scale.</summary>
    public partial class CalculoDeAverbamentosAngola
    {
    }
}

namespace InovarServices.EnsinoBasico.Impressao
{
    /// <summary>The term assessment by subject (EB003 print), columns named as its lines read them.</summary>
    public partial class EB003
    {
    }
}
