using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace InovarMais.Core.Shared
{
}
