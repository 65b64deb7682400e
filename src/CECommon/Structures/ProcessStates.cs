using System;
using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;

namespace CECommon.Structures
{
    public enum ProcessStates
    {
        None,
        Running,
        ProcessedCompletedExternal
    }
}
