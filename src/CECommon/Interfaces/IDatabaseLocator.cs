using System;
using System.Collections.Generic;
using System.Xml;
using CECommon.Settings;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    /// <summary>
    /// A locator that keeps the database records it found
    /// </summary>
    public interface IDatabaseLocator
    {
        List<IAlternative> Results { get; }
    }
}
