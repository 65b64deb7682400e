using System;
using System.Collections.Generic;
using System.Xml;
using CECommon.Settings;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    /// <summary>
    /// A locator that learns from validated values
    /// </summary>
    public interface ITrainable
    {
    }
}
