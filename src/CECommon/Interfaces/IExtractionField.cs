using System;
using System.Collections.Generic;
using System.Xml;
using CECommon.Settings;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    /// <summary>
    /// The definition of an extracted field
    /// </summary>
    public interface IExtractionField
    {
        string Name { get; }
        ILocator Locator { get; }
    }
}
