using System;
using System.Collections.Generic;
using System.Xml;
using CECommon.Settings;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    public interface IMigrate
    {
        void Migrate(ConfigMigration migration);
    }
}
