/*
 * Keeps every validation rule in eight static per-type lists that the whole process shares.
 * LoadFromXml fills those lists from a "ValidationRules" XML section. It finds the lists by
 * reflection over the class's public static properties and skips the properties whose names start
 * with "All"; ClearCollections walks the lists the same way. AddItemGlobal and ReplaceItemGlobal
 * merge rules from other components. They give each incoming rule a new id and record the
 * old-to-new pair in Global.UpdatedStoredIds, so a later call for the same rule reuses that id
 * instead of adding the rule again. InitializeEvents, which LoadFromXml calls first, connects
 * these methods to static events on pattern, locator, database, project and API types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CEActValidation.Settings.ValidationRules;
using System.Data.SqlTypes;
using CEActExtraction.Settings.Patterns.PatternTypes;
using CEActExtraction.Settings.ExtractionTypes;
using CEActExtraction.Settings;
using CEScriptObjects;
using CECommon.Structures;

namespace CEActValidation.Settings
{
    [Serializable]
    public class ValidationRulesCollection
    {
        static object thisLock = new object();
        /// <summary>
        /// Set by the first InitializeEvents call so the event handlers are subscribed once;
        /// without it every LoadFromXml call would add another copy of each handler.
        /// </summary>
        static bool eventsInitialized = false;
        /// <summary>
        /// Each list holds the rules of one ValidationRuleTypes value, and each property name is
        /// also the XML element name that LoadFromXml reads it from, so renaming a property changes
        /// where its rules are loaded from.
        /// </summary>
        static List<ValidationRuleBase> regexValidationRules = new List<ValidationRuleBase>();
        static List<ValidationRuleBase> listValidationRules = new List<ValidationRuleBase>();
        static List<ValidationRuleBase> lookupValidationRules = new List<ValidationRuleBase>();
        static List<ValidationRuleBase> simpleValidationRules = new List<ValidationRuleBase>();
        static List<ValidationRuleBase> dateValidationRules = new List<ValidationRuleBase>();
        static List<ValidationRuleBase> functionValidationRules = new List<ValidationRuleBase>();
        static List<ValidationRuleBase> scriptValidationRules = new List<ValidationRuleBase>();
        static List<ValidationRuleBase> invoiceValidationRules = new List<ValidationRuleBase>();

        /// <summary>
        /// Gets the regex validation rules.
        /// </summary>
        /// <value>
        /// The regex validation rules.
        /// </value>
        public static List<ValidationRuleBase> RegexValidationRules
        {
            get
            {
                return regexValidationRules;
            }
        }

        /// <summary>
        /// Gets the list validation rules.
        /// </summary>
        /// <value>
        /// The list validation rules.
        /// </value>
        public static List<ValidationRuleBase> ListValidationRules
        {
            get
            {
                return listValidationRules;
            }
        }

        /// <summary>
        /// Gets the lookup validation rules.
        /// </summary>
        /// <value>
        /// The lookup validation rules.
        /// </value>
        public static List<ValidationRuleBase> LookupValidationRules
        {
            get
            {
                return lookupValidationRules;
            }
        }

        /// <summary>
        /// Gets the simple validation rules.
        /// </summary>
        /// <value>
        /// The simple validation rules.
        /// </value>
        public static List<ValidationRuleBase> SimpleValidationRules
        {
            get
            {
                return simpleValidationRules;
            }
        }

        /// <summary>
        /// Gets the date validation rules.
        /// </summary>
        /// <value>
        /// The date validation rules.
        /// </value>
        public static List<ValidationRuleBase> DateValidationRules
        {
            get
            {
                return dateValidationRules;
            }
        }

        /// <summary>
        /// Gets the function validation rules.
        /// </summary>
        /// <value>
        /// The function validation rules.
        /// </value>
        public static List<ValidationRuleBase> FunctionValidationRules
        {
            get
            {
                return functionValidationRules;
            }
        }

        /// <summary>
        /// Gets the script validation rules.
        /// </summary>
        /// <value>
        /// The script validation rules.
        /// </value>
        public static List<ValidationRuleBase> ScriptValidationRules
        {
            get
            {
                return scriptValidationRules;
            }
        }

        /// <summary>
        /// Gets the invoice validation rules.
        /// </summary>
        /// <value>
        /// The invoice validation rules.
        /// </value>
        public static List<ValidationRuleBase> InvoiceValidationRules
        {
            get
            {
                return invoiceValidationRules;
            }
        }

        /// <summary>
        /// Gets all items.
        /// </summary>
        /// <value>
        /// All items.
        /// </value>
        public static List<ValidationRuleBase> AllItems
        {
            get
            {
                // Builds a new list on each call, so adding to the result does not change the
                // stored lists, though the rule objects are the same ones. The order here (List,
                // then Regex, then the others) decides which rule wins in the id and name lookups
                // below when two lists share an id or name.
                return listValidationRules
                               .Union(regexValidationRules)
                               .Union(lookupValidationRules)
                               .Union(SimpleValidationRules)
                               .Union(DateValidationRules)
                               .Union(FunctionValidationRules)
                               .Union(ScriptValidationRules)
                               .Union(InvoiceValidationRules).ToList();
            }
        }

        /// <summary>
        /// Gets all items except the lookup and invoice validation rules.
        /// </summary>
        public static List<ValidationRuleBase> AllItemsSingle
        {
            get
            {
                // Same union as AllItems without the lookup and invoice lists.
                return listValidationRules
                               .Union(regexValidationRules)
                               .Union(SimpleValidationRules)
                               .Union(DateValidationRules)
                               .Union(FunctionValidationRules)
                               .Union(ScriptValidationRules)
                               .ToList();
            }
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="items">The collection.</param>
        /// <returns></returns>
        public static ISettingsObject LoadSettings(Guid id, List<ISettingsObject> items)
        {
            return BaseItemsCollection.LoadSettings(id, items);
        }

        /// <summary>
        /// Copies the first rule in items with this id through ObjectCopier.Clone; First throws if
        /// no rule in items has that id.
        /// </summary>
        public static ValidationRuleBase LoadSettingsCopy(Guid id, List<ValidationRuleBase> items)
        {

            return ObjectCopier.Clone(items.First(a => a.Id == id));
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="bSaveAsNew">if set to <c>true</c> [b save as new].</param>
        /// <param name="itemsList">Items list.</param>
        /// <returns></returns>
        public static Guid SaveSettings(ISettingsObject item, bool bSaveAsNew, IList itemsList)
        {
            return BaseItemsCollection.SaveSettings<ValidationRuleBase>(item, bSaveAsNew, itemsList);
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <param name="xnNodeItems">The xn node items.</param>
        /// <returns></returns>
        public static XmlDocument SaveToXml(XmlDocument xml, XmlNode xnNodeItems)
        {
            // No name filter is applied, so the AllItems and AllItemsSingle properties are passed
            // along with the eight lists.
            PropertyInfo[] properties = typeof(ValidationRulesCollection).GetProperties(BindingFlags.Public | BindingFlags.Static);
            return BaseItemsCollection.SaveToXml(xml, xnNodeItems, properties);
        }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="xnMain">The xn main.</param>
        /// <param name="isExternalProject">if set to <c>true</c> [is external project].</param>
        /// <param name="projectId">The project id.</param>
        /// <param name="optional">if set to <c>true</c> [optional].</param>
        public static void LoadFromXml(XmlNode xnMain, bool isExternalProject, Guid projectId, bool optional)
        {
            // Handlers must be wired before loading so components that resolve rules through the
            // events can reach these lists.
            InitializeEvents();
            PropertyInfo[] properties = typeof(ValidationRulesCollection).GetProperties(BindingFlags.Public | BindingFlags.Static);

            string collectionName = "ValidationRules";

            // The All* properties are computed unions, not stored lists, so they are skipped.
            foreach (PropertyInfo main in properties.Where(p => !p.Name.StartsWith("All")))
            {
                bool bLoadMain = false;
                // This is the live static list, so clearing or adding here changes the stored
                // rules directly.
                List<ValidationRuleBase> oldItems = main.GetValue(null) as List<ValidationRuleBase>;
                // A main project replaces its rules; an external (linked) project is appended to
                // the rules already loaded.
                if (!isExternalProject)
                    oldItems.Clear();

                Type mainType;
                // For example, the RegexValidationRules property reads the node
                // ValidationRules/RegexValidationRules.
                XmlNode xnMainSection = xnMain.SelectSingleNode(string.Format("{0}/{1}", collectionName, main.Name));
                if (xnMainSection != null)
                {
                    if (xnMainSection.ChildNodes.Count > 0)
                    {
                        //load correct type
                        if (xnMainSection.FirstChild.Attributes.Count > 0)
                            mainType = Type.GetType(xnMainSection.FirstChild.Attributes["AssemblyQualifiedName"].Value);
                        else
                            mainType = Type.GetType(xnMainSection.FirstChild.Name); 

                        if (mainType != null)
                        {
                            bLoadMain = true;
                            // Only child elements named exactly mainType.FullName are loaded, so
                            // children of any other type in the same section are ignored.
                            foreach (XmlNode xnItem in xnMain.SelectNodes(string.Format("{0}/{1}/{2}", collectionName, main.Name, mainType.FullName)))
                            {
                                // The resolved type needs a parameterless constructor and must
                                // derive from ValidationRuleBase, or the creation or the cast
                                // throws.
                                ValidationRuleBase newItem = ((ValidationRuleBase)Activator.CreateInstance(mainType));
                                newItem.ProjectId = projectId;
                                // The rule that LoadFromXml returns is the one stored, not
                                // necessarily newItem.
                                ValidationRuleBase item = ((ValidationRuleBase)newItem.LoadFromXml(xnItem, optional));

                                // Reloading a project first drops its own earlier copy of the
                                // rule. A rule with the same id that is still present must
                                // therefore come from another project: if project A holds rule X
                                // and a linked project B also defines X, the check below throws.
                                oldItems.RemoveAll(p => p.Id == item.Id && p.ProjectId == item.ProjectId);
                                if (oldItems.Any(p => p.Id.Equals(item.Id)))
                                {
                                    throw new Exception("Conflicting validation rule ids between projects " + newItem.Name + ". Please make sure each linked project has unique ids for all their components");
                                }
                                oldItems.Add(item);

                            }
                        }
                    }
                    // Reached only when a type was resolved; the list can still end empty, for
                    // example when no child matched the type name, and that raises an error.
                    if (!oldItems.Any() && bLoadMain)
                        throw new Exception(collectionName + " list was not filled correctly");
                }
            }
        }

        /// <summary>
        /// Validates the specified parent ids.
        /// </summary>
        /// <param name="parentIds">The parent ids.</param>
        /// <returns></returns>
        public static List<ValidateResult> Validate(List<Guid> parentIds)
        {
            // Returns an empty list for any parentIds; rule checks are done in ValidateAllItems.
            return new List<ValidateResult>();
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="locId">The loc id.</param>
        /// <returns></returns>
        public static ValidationRuleBase GetItem(Guid locId)
        {
            ValidationRuleBase item;
            // Searches Regex, List, Lookup, Simple, Date, Function, Script, then Invoice, and
            // returns the first match or null; this order differs from AllItems.
            item = RegexValidationRules.FirstOrDefault(p => p.Id.Equals(locId));
            if (item == null)
                item = ListValidationRules.FirstOrDefault(p => p.Id.Equals(locId));
            if (item == null)
                item = LookupValidationRules.FirstOrDefault(p => p.Id.Equals(locId));
            if (item == null)
                item = SimpleValidationRules.FirstOrDefault(p => p.Id.Equals(locId));
            if (item == null)
                item = DateValidationRules.FirstOrDefault(p => p.Id.Equals(locId));
            if (item == null)
                item = FunctionValidationRules.FirstOrDefault(p => p.Id.Equals(locId));
            if (item == null)
                item = ScriptValidationRules.FirstOrDefault(p => p.Id.Equals(locId));
            if (item == null)
                item = InvoiceValidationRules.FirstOrDefault(p => p.Id.Equals(locId));
            return item;
        }

        /// <summary>
        /// Merges a rule from another source into the list for its type. A null rule is ignored.
        /// </summary>
        public static void AddItemGlobal(ValidationRuleBase item, bool duplicateIfExists)
        {
            if (item == null)
            {
                return;
            }

            // An id that appears as either a key or a value means this rule was already merged.
            // The rule takes the mapped new id and nothing is added: after mapping A to B, a later
            // call with A or with B sets the id to B.
            if (Global.UpdatedStoredIds.Any(p => p.Key == item.Id || p.Value == item.Id))
            {
                item.Id = Global.UpdatedStoredIds.First(p => p.Key == item.Id || p.Value == item.Id).Value;
                return;
            }

            List<ValidationRuleBase> addItemList = null;
            switch (item.ValidationRuleType)
            {
                case ValidationRuleTypes.Regex:
                    addItemList = RegexValidationRules;
                    break;
                case ValidationRuleTypes.List:
                    addItemList = ListValidationRules;
                    break;
                case ValidationRuleTypes.Lookup:
                    addItemList = LookupValidationRules;
                    break;
                case ValidationRuleTypes.Simple:
                    addItemList = SimpleValidationRules;
                    break;
                case ValidationRuleTypes.Date:
                    addItemList = DateValidationRules;
                    break;
                case ValidationRuleTypes.Function:
                    addItemList = FunctionValidationRules;
                    break;
                case ValidationRuleTypes.Script:
                    addItemList = ScriptValidationRules;
                    break;
                case ValidationRuleTypes.Invoice:
                    addItemList = InvoiceValidationRules;
                    break;
                default:
                    // A rule type without a list ends the merge with an exception before any id
                    // changes.
                    throw new Exception("Unhandled validation rule type: " + item.ValidationRuleType);
            }
            Guid originalId = item.Id;
            // Every merged rule gets a fresh id so it cannot clash with ids already loaded;
            // originalId keeps the incoming one for the mapping.
            item.Id = Guid.NewGuid();
            // Names are compared ordinal and case-insensitive.
            if (addItemList.Any(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)))
            {
                if (duplicateIfExists)
                {
                    int i = 1;
                    string testName = item.Name;
                    while (addItemList.Any(p => p.Name.Equals(testName, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The counter is always appended to the original name. With "Amount" and
                        // "Amount1" taken, the loop tries "Amount1", then "Amount2", and stops
                        // there.
                        testName = item.Name + (i++).ToString();
                    }
                    item.Name = testName;
                    addItemList.Add(item);
                    // originalId cannot already be a key here, because the check above would have
                    // returned.
                    Global.UpdatedStoredIds.Add(originalId, item.Id);
                }
                else
                {
                    // Without duplication the rule takes the id of the existing same-named rule
                    // and is not stored. No mapping is recorded, so a repeat call does this name
                    // lookup again.
                    item.Id = addItemList.First(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)).Id;
                    return;
                }
            }
            else
            {
                addItemList.Add(item);
                Global.UpdatedStoredIds.Add(originalId, item.Id);
            }
        }

        /// <summary>
        /// Like AddItemGlobal, but a stored rule with the same name (case-insensitive) is removed
        /// and the incoming rule takes its place under a fresh id.
        /// </summary>
        public static void ReplaceItemGlobal(ValidationRuleBase item)
        {
            if (item == null)
            {
                return;
            }

            // Same early exit as in AddItemGlobal: a rule already merged only takes its mapped id.
            if (Global.UpdatedStoredIds.Any(p => p.Key == item.Id || p.Value == item.Id))
            {
                item.Id = Global.UpdatedStoredIds.First(p => p.Key == item.Id || p.Value == item.Id).Value;
                return;
            }

            List<ValidationRuleBase> replaceItemList = null;
            switch (item.ValidationRuleType)
            {
                case ValidationRuleTypes.Regex:
                    replaceItemList = RegexValidationRules;
                    break;
                case ValidationRuleTypes.List:
                    replaceItemList = ListValidationRules;
                    break;
                case ValidationRuleTypes.Lookup:
                    replaceItemList = LookupValidationRules;
                    break;
                case ValidationRuleTypes.Simple:
                    replaceItemList = SimpleValidationRules;
                    break;
                case ValidationRuleTypes.Date:
                    replaceItemList = DateValidationRules;
                    break;
                case ValidationRuleTypes.Function:
                    replaceItemList = FunctionValidationRules;
                    break;
                case ValidationRuleTypes.Script:
                    replaceItemList = ScriptValidationRules;
                    break;
                case ValidationRuleTypes.Invoice:
                    replaceItemList = InvoiceValidationRules;
                    break;
                default:
                    throw new Exception("Unhandled validation rule type: " + item.ValidationRuleType);
            }
            Guid originalId = item.Id;
            item.Id = Guid.NewGuid();
            var findIt = replaceItemList.FirstOrDefault(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
            if (findIt != null)
            {
                // Maps the removed rule's id to the new one, so references to the replaced rule
                // can be redirected to its successor.
                Global.UpdatedStoredIds.Add(findIt.Id, item.Id);
                replaceItemList.Remove(findIt);
            }
            replaceItemList.Add(item);
            // Needed because the incoming id may equal the id of the same-named rule, which was
            // just added as a key above.
            if (!Global.UpdatedStoredIds.ContainsKey(originalId))
            {
                Global.UpdatedStoredIds.Add(originalId, item.Id);
            }
        }

        /// <summary>
        /// Wires the lookup and merge handlers into the events of other components; only the first
        /// call does anything.
        /// </summary>
        public static void InitializeEvents()
        {
            if (eventsInitialized)
                return;
            eventsInitialized = true;
            //Pattern fields
            PatternTypeField.GetValidationRule += GetValidationRule;
            PatternTypeField.ValidationRuleAddItemGlobal += ValidationRuleAddItemGlobal;
            PatternTypeField.ValidationRuleReplaceItemGlobal += ValidationRuleReplaceItemGlobal;

            //Extraction Locators
            BaseLocator.GetValidationRule += GetValidationRule;
            BaseLocator.ValidationRuleAddItemGlobal += ValidationRuleAddItemGlobal;
            BaseLocator.ValidationRuleReplaceItemGlobal += ValidationRuleReplaceItemGlobal;
            DatabaseLocatorField.GetValidationRule += GetValidationRule;
            DatabaseLocatorField.ValidationRuleAddItemGlobal += ValidationRuleAddItemGlobal;
            DatabaseLocatorField.ValidationRuleReplaceItemGlobal += ValidationRuleReplaceItemGlobal;

            // Project collections get the full rule list and a lookup by name.
            SCProjectCollections.GetValidationRuleCollection += SCProjectCollections_GetValidationRuleCollection;
            SCProjectCollections.GetValidationRuleByNameEvent += SCProjectCollections_GetValidationRuleByName;

            ApiImportField.GetValidationRule += GetValidationRule;
            ApiImportField.ValidationRuleAddItemGlobal += ValidationRuleAddItemGlobal;
            ApiImportField.ValidationRuleReplaceItemGlobal += ValidationRuleReplaceItemGlobal;
        }

        /// <summary>
        /// Returns a new list of every rule from AllItems, cast to IValidationRule.
        /// </summary>
        static List<IValidationRule> SCProjectCollections_GetValidationRuleCollection()
        {
            return AllItems.Select(p => (IValidationRule)p).ToList();
        }

        static IValidationRule SCProjectCollections_GetValidationRuleByName(string name)
        {
            // Case-insensitive in the invariant culture, unlike the ordinal comparison in
            // AddItemGlobal and ReplaceItemGlobal. It returns the first match in AllItems order,
            // or null.
            return AllItems.FirstOrDefault(p => p.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        static void ValidationRuleReplaceItemGlobal(IValidationRule rule)
        {
            // The as cast gives null for a rule that is not a ValidationRuleBase, and
            // ReplaceItemGlobal then does nothing.
            ValidationRulesCollection.ReplaceItemGlobal(rule as ValidationRuleBase);
        }

        static void ValidationRuleAddItemGlobal(IValidationRule rule, bool duplicateIfExists)
        {
            // As in the replace handler, a rule that is not a ValidationRuleBase becomes null and
            // is ignored.
            ValidationRulesCollection.AddItemGlobal(rule as ValidationRuleBase, duplicateIfExists);
        }

        static IValidationRule GetValidationRule(Guid id)
        {
            // Looks up by id in AllItems order (List first), which can differ from GetItem when
            // two lists hold the same id.
            return AllItems.FirstOrDefault(p => p.Id.Equals(id));
        }

        /// <summary>
        /// Replaces the id globally for objectsthat are capable of assiging and consuming these settings.
        /// </summary>
        /// <param name="oldId">The old id.</param>
        /// <param name="newId">The new id.</param>
        public static void ReplaceIdGlobal(Guid oldId, Guid newId)
        {
            // Each rule rewrites every reference to oldId among its database, formatter, locator,
            // profile and validation-rule ids.
            foreach (ValidationRuleBase item in AllItems)
            {
                item.ReplaceDatabaseId(oldId, newId);
                item.ReplaceFormatterId(oldId, newId);
                item.ReplaceLocatorId(oldId, newId);
                item.ReplaceProfileId(oldId, newId);
                item.ReplaceValidationRuleId(oldId, newId);
            }
        }

        public static IEnumerable<ValidateResult> ValidateAllItems()
        {
            // Collects the results of every rule's own Validate and stamps each result with that
            // rule's id, type name and name, so a caller can tell which rule it came from.
            List<ValidateResult> results = new List<ValidateResult>();
            foreach (ValidationRuleBase item in AllItems)
            {
                foreach (ValidateResult result in item.Validate())
                {
                    result.ObjectId = item.Id;
                    result.ObjectTypeString = item.GetType().Name.ToString();
                    result.ObjectName = item.Name;
                    result.ObjectType = ValidateResult.ObjectTypes.ValidationRule;
                    results.Add(result);
                }
            }

            return results;
        }

        public static void ClearCollections()
        {
            // Clears the eight lists in place. The list objects remain, so callers that hold
            // RegexValidationRules and the others see them empty.
            foreach (PropertyInfo property in typeof(ValidationRulesCollection).GetProperties(BindingFlags.Static | BindingFlags.Public).Where(p=> !p.Name.StartsWith("All")))
            {
                (property.GetValue(null) as List<ValidationRuleBase>).Clear();
            }
        }
    }
}
