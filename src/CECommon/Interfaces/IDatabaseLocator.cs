using System.Collections.Generic;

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
