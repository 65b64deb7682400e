using System;
using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;

namespace CECommon.Structures
{
    public enum ActivityStates
    {
        None,
        ValidationComplete,
        ValidationAwaitingManual
    }
}
