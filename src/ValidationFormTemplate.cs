/*
 * Holds a validation form as an ordered list of tabs and runs every form-wide operation by walking
 * those tabs. Saving writes the tabs under a Tabs element, and loading rebuilds them from the node
 * that contains the template element. Validation and the id lookup and replace methods look at
 * each tab's items and one level inside each expander, never deeper. The copy and paste methods
 * hand each step to the tabs, expected in the order StoreItems, UpdateFromStored, UnStoreItems,
 * since lookups keep returning stored objects until they are unstored.
 */
using CECommon;
using System;
using System.Collections.Generic;
using CECommon.Interfaces;
using System.Xml;
using CEActValidation.Settings.ValidationRules;
using CEActValidation.Settings;

namespace CEActValidation
{
    [Serializable]
    public class ValidationFormTemplate
    {
        #region constructors
        public ValidationFormTemplate()
        {
            // Starts with an empty list so the loops below work on a new template; Tabs has a
            // public setter, so callers can still replace the list.
            Tabs = new List<ValidationFormTab>();
        }

        #endregion
        #region properties
        public List<ValidationFormTab> Tabs { get; set; }
        #endregion

        #region io

        public XmlElement SaveToXml(XmlDocument xml)
        {
            // The root element is named after the runtime type, which for this class is
            // ValidationFormTemplate, the name LoadFromXml searches for.
            XmlElement xeMain = xml.CreateElement(this.GetType().Name);

            XmlNode xnTabs = xml.CreateElement("Tabs");
            xeMain.AppendChild(xnTabs);

            foreach (ValidationFormTab item in Tabs)
            {
                xnTabs.AppendChild(item.SaveToXml(xml));
            }

            return xeMain;
        }

        public ValidationFormTemplate LoadFromXml(XmlNode xnMain, bool optional)
        {
            // The path is relative to xnMain and starts at a ValidationFormTemplate child, so
            // xnMain must be the parent of the element SaveToXml returned, not that element
            // itself.
            XmlNodeList xnl = xnMain.SelectNodes("ValidationFormTemplate/Tabs/ValidationFormTab");
            // Cleared first so reloading replaces the tabs instead of adding to them.
            Tabs.Clear();
            foreach (XmlNode xn in xnl)
            {
                ValidationFormTab tab = new ValidationFormTab();
                // The tab's LoadFromXml returns the tab itself, so the cast gives back the same
                // object.
                this.Tabs.Add(tab.LoadFromXml(xn, optional) as ValidationFormTab);
            }

            return this;
        }
        #endregion

        /// <summary>
        /// Returns the first table found, in tab order, or null when no tab has one for the field.
        /// </summary>
        public ValidationFormTable GetFieldTable(string fieldName)
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                ValidationFormTable t = tab.GetFieldTable(fieldName);
                if (t != null)
                {
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// True as soon as any tab reports the field visible; false for an empty tab list.
        /// </summary>
        internal bool IsFieldVisible(ValidationField f)
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                if (tab.IsFieldVisible(f)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Each tab removes matching items by name, ignoring case, from its own items and its
        /// expanders.
        /// </summary>
        internal void RemoveField(ValidationField f)
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                tab.RemoveField(f);
            }
        }

        /// <summary>
        /// Collects results from every item; an expander is not validated itself, only its direct
        /// children are. Example: a tab holding [TextBox, Expander[LookupButton]] yields
        /// TextBox.Validate plus LookupButton.Validate results.
        /// </summary>
        public List<ValidateResult> Validate()
        {
            List<ValidateResult> results = new List<ValidateResult>();
            
            foreach (ValidationFormTab tab in Tabs)
            {
                foreach (ValidationFormBaseItem item in tab.Items)
                {
                    if (item as ValidationFormExpander != null)
                    {
                        foreach(ValidationFormBaseItem expanderItem in (item as ValidationFormExpander).Items)
                        {
                            results.AddRange(expanderItem.Validate());
                        }
                    }
                    else
                    {
                        results.AddRange(item.Validate());
                    }
                }
            }
            
            return results;
        }

        #region lookup
        /// <summary>
        /// Like HasDatabaseId and HasValidationRuleId below, this checks only
        /// ValidationFormLookupButton items at top level or directly inside an expander. It returns
        /// true at the first button whose LookupTypeObject matches, and false when none does.
        /// </summary>
        public bool HasLocatorId(Guid id)
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                foreach (ValidationFormBaseItem item in tab.Items)
                {
                    if (item as ValidationFormExpander != null)
                    {
                        foreach (ValidationFormBaseItem expanderItem in (item as ValidationFormExpander).Items)
                        {
                            ValidationFormLookupButton b = expanderItem as ValidationFormLookupButton;
                            if (b != null)
                            {
                                if (b.LookupTypeObject.HasLocatorId(id)) { return true; }
                            }
                        }
                    }
                    else
                    {
                        ValidationFormLookupButton b = item as ValidationFormLookupButton;
                        if (b != null)
                        {
                            if (b.LookupTypeObject.HasLocatorId(id)) { return true; }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Used to tell whether any lookup button on the form still refers to the database id.
        /// </summary>
        public bool HasDatabaseId(Guid id)
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                foreach (ValidationFormBaseItem item in tab.Items)
                {
                    if (item as ValidationFormExpander != null)
                    {
                        foreach (ValidationFormBaseItem expanderItem in (item as ValidationFormExpander).Items)
                        {
                            ValidationFormLookupButton b = expanderItem as ValidationFormLookupButton;
                            if (b != null)
                            {
                                if (b.LookupTypeObject.HasDatabaseId(id)) { return true; }
                            }
                        }
                    }
                    else
                    {
                        ValidationFormLookupButton b = item as ValidationFormLookupButton;
                        if (b != null)
                        {
                            if (b.LookupTypeObject.HasDatabaseId(id)) { return true; }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Used to tell whether any lookup button on the form still refers to the validation rule
        /// id.
        /// </summary>
        public bool HasValidationRuleId(Guid id)
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                foreach (ValidationFormBaseItem item in tab.Items)
                {
                    if (item as ValidationFormExpander != null)
                    {
                        foreach (ValidationFormBaseItem expanderItem in (item as ValidationFormExpander).Items)
                        {
                            ValidationFormLookupButton b = expanderItem as ValidationFormLookupButton;
                            if (b != null)
                            {
                                if (b.LookupTypeObject.HasValidationRuleId(id)) { return true; }
                            }
                        }
                    }
                    else
                    {
                        ValidationFormLookupButton b = item as ValidationFormLookupButton;
                        if (b != null)
                        {
                            if (b.LookupTypeObject.HasValidationRuleId(id)) { return true; }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the Has methods there is no early exit: every lookup button is visited, so each
        /// one that refers to oldId is moved to newId. The same walk is repeated for database and
        /// validation rule ids below.
        /// </summary>
        public void ReplaceLocatorId(Guid oldId, Guid newId)
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                foreach (ValidationFormBaseItem item in tab.Items)
                {
                    if (item as ValidationFormExpander != null)
                    {
                        foreach (ValidationFormBaseItem expanderItem in (item as ValidationFormExpander).Items)
                        {
                            ValidationFormLookupButton b = expanderItem as ValidationFormLookupButton;
                            if (b != null)
                            {
                                b.LookupTypeObject.ReplaceLocatorId(oldId, newId);
                            }
                        }
                    }
                    else
                    {
                        ValidationFormLookupButton b = item as ValidationFormLookupButton;
                        if (b != null)
                        {
                            b.LookupTypeObject.ReplaceLocatorId(oldId, newId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each database lookup replaces only an exact match and ignores a Guid.Empty newId.
        /// </summary>
        public void ReplaceDatabaseId(Guid oldId, Guid newId)
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                foreach (ValidationFormBaseItem item in tab.Items)
                {
                    if (item as ValidationFormExpander != null)
                    {
                        foreach (ValidationFormBaseItem expanderItem in (item as ValidationFormExpander).Items)
                        {
                            ValidationFormLookupButton b = expanderItem as ValidationFormLookupButton;
                            if (b != null)
                            {
                                b.LookupTypeObject.ReplaceDatabaseId(oldId, newId);
                            }
                        }
                    }
                    else
                    {
                        ValidationFormLookupButton b = item as ValidationFormLookupButton;
                        if (b != null)
                        {
                            b.LookupTypeObject.ReplaceDatabaseId(oldId, newId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each validation rule lookup replaces only an exact match and ignores a Guid.Empty newId.
        /// </summary>
        public void ReplaceValidationRuleId(Guid oldId, Guid newId)
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                foreach (ValidationFormBaseItem item in tab.Items)
                {
                    if (item as ValidationFormExpander != null)
                    {
                        foreach (ValidationFormBaseItem expanderItem in (item as ValidationFormExpander).Items)
                        {
                            ValidationFormLookupButton b = expanderItem as ValidationFormLookupButton;
                            if (b != null)
                            {
                                b.LookupTypeObject.ReplaceValidationRuleId(oldId, newId);
                            }
                        }
                    }
                    else
                    {
                        ValidationFormLookupButton b = item as ValidationFormLookupButton;
                        if (b != null)
                        {
                            b.LookupTypeObject.ReplaceValidationRuleId(oldId, newId);
                        }
                    }
                }
            }
        }

        #endregion

        #region copy and paste
        /// <summary>
        /// Call after StoreItems: each lookup registers what it stored and, for new copies,
        /// repoints its id at the added item.
        /// </summary>
        public void UpdateFromStored(RulePasteLogic logic)
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                tab.UpdateFromStored(logic);
            }
        }

        /// <summary>
        /// Captures the objects each lookup refers to, so a later paste can register them.
        /// </summary>
        public void StoreItems()
        {
            foreach(ValidationFormTab tab in Tabs)
            {
                tab.StoreItems();
            }
        }

        /// <summary>
        /// Drops stored objects so lookups resolve through their handlers or collections again.
        /// </summary>
        public  void UnStoreItems()
        {
            foreach (ValidationFormTab tab in Tabs)
            {
                tab.UnStoreItems();
            }
        }
        #endregion
    }
}
