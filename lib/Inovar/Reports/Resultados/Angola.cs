/*
 * Lists the notes an Angolan student's record can carry; each Description attribute holds its
 * text, and SemAverbamento, value 0, has empty text.
 */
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
}
