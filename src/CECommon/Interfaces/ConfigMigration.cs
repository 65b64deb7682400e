using System;
using System.Collections.Generic;
using System.Xml;
using CECommon.Settings;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    /// <summary>
    /// The context of a configuration migration handed to each settings object
    /// </summary>
    public class ConfigMigration
    {
    }
}
