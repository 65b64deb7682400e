/*
 * Keeps the program's field formatters in four static lists, one for each formatter kind, and
 * provides loading, saving, lookup, import and validation over them. LoadFromXml and
 * ClearCollections find the lists by reflection over the public static properties and skip those
 * whose names start with "All", so a new list property must follow that pattern to be loaded and
 * cleared. Other settings objects reach this class through static events that InitializeEvents
 * hooks once. AddItemGlobal and ReplaceItemGlobal record in Global.UpdatedStoredIds which id each
 * imported item was given here, so an item met twice resolves to the same id. All state is static
 * and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CECommon;
using System.Reflection;
using CECommon.Interfaces;
using CECommon.Settings;

namespace CEActValidation.Settings
{
    [Serializable]
    public class FieldFormattersCollection
    {
        private static object thisLock = new object();
        /// <summary>
        /// Set by the first InitializeEvents call so the handlers are attached once, even though
        /// LoadFromXml calls InitializeEvents on every load.
        /// </summary>
        private static bool eventsInitialized = false;

        /// <summary>
        /// Each list property returns the live list, not a new one, so a caller that adds to it or
        /// clears it changes the collection itself.
        /// </summary>
        private static List<FieldFormatters.FieldFormatterBase> simpleFieldFormatters = new List<FieldFormatters.FieldFormatterBase>();
        public static List<FieldFormatters.FieldFormatterBase> SimpleFieldFormatters
        {
            get
            {
                return simpleFieldFormatters;
            }
        }
        private static List<FieldFormatters.FieldFormatterBase> dateFieldFormatters = new List<FieldFormatters.FieldFormatterBase>();
        public static List<FieldFormatters.FieldFormatterBase> DateFieldFormatters
        {
            get
            {
                return dateFieldFormatters;
            }
        }
        private static List<FieldFormatters.FieldFormatterBase> scriptFieldFormatters = new List<FieldFormatters.FieldFormatterBase>();
        public static List<FieldFormatters.FieldFormatterBase> ScriptFieldFormatters
        {
            get
            {
                return scriptFieldFormatters;
            }
        }
        private static List<FieldFormatters.FieldFormatterBase> amountFieldFormatters = new List<FieldFormatters.FieldFormatterBase>();
        public static List<FieldFormatters.FieldFormatterBase> AmountFieldFormatters
        {
            get
            {
                return amountFieldFormatters;
            }
        }

        /// <summary>
        /// Builds a new list on each read, in the order simple, date, script, amount. Union also
        /// drops entries that compare equal, and adding to the result leaves the four lists
        /// unchanged.
        /// </summary>
        public static List<FieldFormatters.FieldFormatterBase> AllItems
        {
            get
            {
                return simpleFieldFormatters.Union(dateFieldFormatters).Union(scriptFieldFormatters).Union(amountFieldFormatters).ToList();
            }
        }

        public static ISettingsObject LoadSettings(Guid id, List<ISettingsObject> items)
        {
            return BaseItemsCollection.LoadSettings(id, items);
        }

        public static Guid SaveSettings(ISettingsObject item, bool bSaveAsNew, System.Collections.IList itemsList)
        {
            return BaseItemsCollection.SaveSettings<CEActValidation.Settings.FieldFormatters.FieldFormatterBase>(item, bSaveAsNew, itemsList);
        }

        /// <summary>
        /// Passes the first item with the id to ObjectCopier.Clone. First throws
        /// InvalidOperationException when no item in the list has that id.
        /// </summary>
        public static FieldFormatters.FieldFormatterBase LoadSettingsCopy(Guid id, List<FieldFormatters.FieldFormatterBase> items)
        {
            return ObjectCopier.Clone(items.First(a => a.Id == id));
        }

        public static XmlDocument SaveToXml(XmlDocument xml, XmlNode xnNodeItems)
        {
            // This property array includes AllItems as well as the four lists, unlike the filtered
            // set that LoadFromXml and ClearCollections use.
            PropertyInfo[] properties = typeof(FieldFormattersCollection).GetProperties(BindingFlags.Static | BindingFlags.Public);
            return BaseItemsCollection.SaveToXml(xml, xnNodeItems, properties);
        }

        public static void LoadFromXml(XmlNode xnMain, bool isExternalProject, Guid projectId, bool optional)
        {
            // Hooks the import events first; after the first load the flag inside makes this call
            // do nothing.
            InitializeEvents();

            PropertyInfo[] properties = typeof(FieldFormattersCollection).GetProperties(BindingFlags.Static | BindingFlags.Public);
            var masterNode = "FieldFormatters";
            foreach (PropertyInfo prop in properties.Where(p => !p.Name.StartsWith("All")))
            {
                bool typeResolved = false;
                var items = prop.GetValue(null, null) as List<FieldFormatters.FieldFormatterBase>;
                // A normal load replaces the list's content. For an external project the list is
                // kept, so formatters from linked projects accumulate, and duplicates are handled
                // item by item below.
                if (!isExternalProject)
                {
                    items.Clear();
                }
                var type = default(Type);
                //first get the outer node
                var node = xnMain.SelectSingleNode(string.Format("{0}/{1}", masterNode, prop.Name));
                if (node != null)
                {
                    if (node.ChildNodes.Count > 0)
                    {
                        // The first child decides the class for the whole list: its
                        // AssemblyQualifiedName attribute if it has any attribute, otherwise its
                        // element name. Only children whose element name equals that type's
                        // FullName are read below.
                        if (node.FirstChild.Attributes.Count > 0)
                        {
                            type = Type.GetType(node.FirstChild.Attributes["AssemblyQualifiedName"].Value);
                        }
                        else
                        {
                            type = Type.GetType(node.FirstChild.Name);
                        }
                        // An unresolved type leaves the list as it is and raises no error, because
                        // typeResolved stays false.
                        if (type != null)
                        {
                            typeResolved = true;

                            // Each item is created empty, given the project id, then filled by its
                            // own LoadFromXml, and the value that call returns is what gets
                            // stored.
                            foreach (XmlNode itemNode in xnMain.SelectNodes(string.Format("{0}/{1}/{2}", masterNode, prop.Name, type.FullName)))
                            {
                                var item = ((FieldFormatters.FieldFormatterBase)Activator.CreateInstance(type));
                                item.ProjectId = projectId;
                                var realItem = (FieldFormatters.FieldFormatterBase)item.LoadFromXml(itemNode, optional);
                                // An item with the same id from the same project is replaced,
                                // while the same id from a different project is a conflict. For
                                // example, reloading project A's formatter X replaces A's copy of
                                // X, but if linked project B already holds an item with X's id,
                                // this throws.
                                items.RemoveAll(p => p.Id == realItem.Id && p.ProjectId == realItem.ProjectId);//remove existing
                                if (items.Any(p => p.Id.Equals(realItem.Id)))
                                {
                                    throw new Exception("Conflicting field formatter ids between projects " + item.Name + ". Please make sure each linked project has unique ids for all their components");
                                }
                                items.Add(realItem);
                            }
                        }
                    }
                    // Throws when a type was resolved but the list ended up empty, for example
                    // when no child matched the type's FullName. A missing outer node, no children
                    // or an unresolved type raise nothing.
                    if (!items.Any() & typeResolved)
                    {
                        throw new Exception(masterNode + " list was not filled correctly");
                    }
                }
            }
        }

        public static List<ValidateResult> Validate(List<Guid> parentIds)
        {
            return new List<ValidateResult>();
        }

        public static FieldFormatters.FieldFormatterBase GetItem(Guid locId)
        {
            // Searches the lists in a fixed order and returns the first match, or null when no
            // list holds the id.
            FieldFormatters.FieldFormatterBase ret = SimpleFieldFormatters.FirstOrDefault(p => p.Id.Equals(locId));
            if (ret == null)
            {
                ret = DateFieldFormatters.FirstOrDefault(p => p.Id.Equals(locId));
            }
            if (ret == null)
            {
                ret = ScriptFieldFormatters.FirstOrDefault(p => p.Id.Equals(locId));
            }
            if (ret == null)
            {
                ret = AmountFieldFormatters.FirstOrDefault(p => p.Id.Equals(locId));
            }

            return ret;
        }

        /// <summary>
        /// Imports a formatter from another settings object. If its id is already a key or a value
        /// in Global.UpdatedStoredIds, the item was imported before, so it only takes the mapped id
        /// and is not added again. Otherwise it gets a fresh id and goes into the list for its
        /// type; an unknown type throws.
        /// </summary>
        public static void AddItemGlobal(FieldFormatters.FieldFormatterBase item, bool duplicateIfExists)
        {
            if (item != null)
            {
                if (Global.UpdatedStoredIds.Any(p => p.Key == item.Id || p.Value == item.Id))
                {
                    item.Id = Global.UpdatedStoredIds.First(p => p.Key == item.Id || p.Value == item.Id).Value;
                }
                else
                {
                    List<Settings.FieldFormatters.FieldFormatterBase> items = null;
                    switch (item.FieldFormatterType)
                    {
                        case (FieldFormatterTypes.SimpleFormatter):
                            items = SimpleFieldFormatters;
                            break;
                        case (FieldFormatterTypes.DateFormatter):
                            items = DateFieldFormatters;
                            break;
                        case (FieldFormatterTypes.ScriptFormatter):
                            items = ScriptFieldFormatters;
                            break;
                        case (FieldFormatterTypes.AmountFormatter):
                            items = AmountFieldFormatters;
                            break;
                        default:
                            throw (new Exception("Unhandled field formatter type: " + item.FieldFormatterType.ToString()));
                    }
                    var oldId = item.Id;
                    item.Id = Guid.NewGuid();
                    // On a name clash, compared without regard to case, duplicateIfExists adds the
                    // item under a numbered name. Otherwise the item takes the existing
                    // formatter's id and is neither added nor mapped.
                    if (items.Any(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        if (duplicateIfExists)
                        {
                            //check to make sure the name doesn't already exist, if so, rename it
                            int count = 1;
                            var name = item.Name;
                            // Appends 1, 2 and so on to the original name until the name is
                            // unused. With "Date" and "Date1" present, the loop tries "Date1" and
                            // then "Date2", and keeps "Date2".
                            while (items.Any(p => p.Name.ToLower().Equals(name.ToLower())))
                            {
                                name = item.Name + (count++).ToString();
                            }
                            item.Name = name;
                            items.Add(item);
                            // oldId cannot already be a key here, because the first branch catches
                            // any id found as a key, so this Add never meets a duplicate key.
                            Global.UpdatedStoredIds.Add(oldId, item.Id);
                        }
                        else
                        {
                            item.Id = items.First(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)).Id;
                            //skip it
                        }
                    }
                    else
                    {
                        items.Add(item);
                        Global.UpdatedStoredIds.Add(oldId, item.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Works like AddItemGlobal, except that a formatter with the same name in the target list
        /// is removed and replaced by the incoming item, not kept or duplicated. The removed item's
        /// id is mapped to the new id so references to it follow.
        /// </summary>
        public static void ReplaceItemGlobal(FieldFormatters.FieldFormatterBase item)
        {
            if (item != null)
            {
                if (Global.UpdatedStoredIds.Any(p => p.Key == item.Id || p.Value == item.Id))
                {
                    item.Id = Global.UpdatedStoredIds.First(p => p.Key == item.Id || p.Value == item.Id).Value;
                }
                else
                {
                    List<Settings.FieldFormatters.FieldFormatterBase> items = null;
                    switch (item.FieldFormatterType)
                    {
                        case (FieldFormatterTypes.SimpleFormatter):
                            items = SimpleFieldFormatters;
                            break;
                        case (FieldFormatterTypes.DateFormatter):
                            items = DateFieldFormatters;
                            break;
                        case (FieldFormatterTypes.ScriptFormatter):
                            items = ScriptFieldFormatters;
                            break;
                        case (FieldFormatterTypes.AmountFormatter):
                            items = AmountFieldFormatters;
                            break;
                        default:
                            throw (new Exception("Unhandled field formatter type: " + item.FieldFormatterType.ToString()));
                    }

                    var oldId = item.Id;
                    item.Id = Guid.NewGuid();
                    // The name match ignores case, and at most one existing item is removed: the
                    // first one found.
                    var toRemove = items.FirstOrDefault(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
                    if (toRemove != null)
                    {
                        Global.UpdatedStoredIds.Add(toRemove.Id, item.Id);
                        items.Remove(toRemove);
                    }
                    items.Add(item);
                    // Skipped when oldId equals the removed item's id, which was already mapped
                    // above. For example, an incoming item whose id and name both match an
                    // existing one gets a single map entry.
                    if (!Global.UpdatedStoredIds.ContainsKey(oldId))
                    {
                        Global.UpdatedStoredIds.Add(oldId, item.Id);
                    }
                }
            }
        }

        #region Import/Export Functions

        /// <summary>
        /// Subscribes this class's handlers to static events on the extraction field, locator and
        /// database locator types and on the script project collections, so code raising those
        /// events reaches the lookups and imports below.
        /// </summary>
        public static void InitializeEvents()
        {
            if (!eventsInitialized)
            {
                eventsInitialized = true;
                CEActExtraction.Settings.Patterns.PatternTypes.PatternTypeField.GetFieldFormatter += GetFieldFormatter;
                CEActExtraction.Settings.Patterns.PatternTypes.PatternTypeField.FormatterAddItemGlobal += FormatterAddItemGlobal;
                CEActExtraction.Settings.Patterns.PatternTypes.PatternTypeField.FormatterReplaceItemGlobal += FormatterReplaceItemGlobal;

                CEActExtraction.Settings.ExtractionTypes.BaseLocator.GetFieldFormatter += GetFieldFormatter;
                CEActExtraction.Settings.ExtractionTypes.BaseLocator.FormatterAddItemGlobal += FormatterAddItemGlobal;
                CEActExtraction.Settings.ExtractionTypes.BaseLocator.FormatterReplaceItemGlobal += FormatterReplaceItemGlobal;

                CEActExtraction.Settings.DatabaseLocatorField.GetFieldFormatter += GetFieldFormatter;
                CEActExtraction.Settings.DatabaseLocatorField.FormatterAddItemGlobal += FormatterAddItemGlobal;
                CEActExtraction.Settings.DatabaseLocatorField.FormatterReplaceItemGlobal += FormatterReplaceItemGlobal;

                CEScriptObjects.SCProjectCollections.GetFormatterCollection += SCProjectCollections_GetFieldFormatterCollection;
                CEScriptObjects.SCProjectCollections.GetFormatterByNameEvent += SCProjectCollections_GetFormatterByName;
            }
        }

        private static IFieldFormatter SCProjectCollections_GetFormatterByName(string name)
        {
            // Returns the first name match in AllItems, comparing with the invariant culture and
            // ignoring case, or null when nothing matches.
            return AllItems.FirstOrDefault(p => p.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        private static List<IFieldFormatter> SCProjectCollections_GetFieldFormatterCollection()
        {
            return AllItems.Select(p => (IFieldFormatter)p).ToList();
        }

        private static void FormatterReplaceItemGlobal(IFieldFormatter formatter)
        {
            // An argument that is not a FieldFormatterBase becomes null through the as cast, and
            // ReplaceItemGlobal's null check then ignores it.
            ReplaceItemGlobal(formatter as FieldFormatters.FieldFormatterBase);
        }

        private static void FormatterAddItemGlobal(IFieldFormatter formatter, bool duplicateIfExists)
        {
            // The same cast rule applies: a foreign IFieldFormatter is passed on as null and
            // ignored.
            AddItemGlobal(formatter as FieldFormatters.FieldFormatterBase, duplicateIfExists);
        }

        /// <summary>
        /// Returns null when no formatter has the id.
        /// </summary>
        private static IFieldFormatter GetFieldFormatter(Guid id)
        {
            return AllItems.FirstOrDefault(p => p.Id.Equals(id));
        }

        /// <summary>
        /// Only date formatters hold ids to rewrite; the null-conditional call skips every other
        /// kind.
        /// </summary>
        public static void ReplaceIdGlobal(Guid oldId, Guid newId)
        {
            foreach (var item in AllItems)
            {
                (item as FieldFormatters.FieldFormatterDate)?.ReplaceDictionaryId(oldId, newId);
            }
        }

        #endregion

        /// <summary>
        /// Collects each formatter's own Validate results and stamps every result with the
        /// formatter's id, class name and name and the FieldFormatter object type, so results from
        /// all formatters can be told apart in one list.
        /// </summary>
        public static IEnumerable<ValidateResult> ValidateAllItems()
        {
            List<ValidateResult> ret = new List<ValidateResult>();

            foreach (var item in AllItems)
            {
                var validateResults = item.Validate();
                foreach (var validateResult in validateResults)
                {
                    validateResult.ObjectId = item.Id;
                    validateResult.ObjectTypeString = item.GetType().Name.ToString();
                    validateResult.ObjectName = item.Name;
                    validateResult.ObjectType = ValidateResult.ObjectTypes.FieldFormatter;
                    ret.Add(validateResult);
                }
            }

            return ret;
        }

        /// <summary>
        /// Empties the four lists found by the same reflection filter as LoadFromXml; AllItems is
        /// skipped because its value is a new list on every read.
        /// </summary>
        public static void ClearCollections()
        {
            //clear any loaded settings
            foreach (PropertyInfo prop in typeof(FieldFormattersCollection).GetProperties(BindingFlags.Static | BindingFlags.Public).Where(p => !p.Name.StartsWith("All")))
            {
                (prop.GetValue(null) as List<FieldFormatters.FieldFormatterBase>).Clear();
            }
        }

    }
}
