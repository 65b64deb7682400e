using System;
using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;

namespace CEActExtraction.Settings
{
    /// <summary>
    /// The project's locators
    /// </summary>
    public static class LocatorsCollection
    {
        public static List<ILocator> AllItems { get; } = new List<ILocator>();

        /// <summary>
        /// The locators that keep database records
        /// </summary>
        public static List<ILocator> DatabaseLocators => AllItems.Where(p => p is IDatabaseLocator).ToList();

        /// <summary>
        /// The locator with the id, or null
        /// </summary>
        public static ILocator GetItem(Guid id)
        {
            return AllItems.FirstOrDefault(p => p.Id == id);
        }
    }
}
