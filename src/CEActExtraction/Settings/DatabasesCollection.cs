using System;
using System.Collections.Generic;
using System.Linq;
using CECommon;
using CECommon.Interfaces;

namespace CEActExtraction.Settings
{
    /// <summary>
    /// The project's databases and dictionaries
    /// </summary>
    public static class DatabasesCollection
    {
        public static List<BaseDataset> AllItems { get; } = new List<BaseDataset>();

        /// <summary>
        /// The database or dictionary with the id, or null
        /// </summary>
        public static BaseDataset GetItem(Guid id)
        {
            return AllItems.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// Imports an item under a new id, as the formatter and rule collections do: old-to-new
        /// pairs are kept in Global.UpdatedStoredIds, and an item whose name exists is renamed when
        /// duplicateIfExists is set, otherwise it takes the existing item's id and is not added.
        /// </summary>
        public static void AddItemGlobal(BaseDataset item, bool duplicateIfExists)
        {
            if (item == null)
                return;
            if (Global.UpdatedStoredIds.Any(p => p.Key == item.Id || p.Value == item.Id))
            {
                item.Id = Global.UpdatedStoredIds.First(p => p.Key == item.Id || p.Value == item.Id).Value;
                return;
            }
            var oldId = item.Id;
            item.Id = Guid.NewGuid();
            if (AllItems.Any(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)))
            {
                if (duplicateIfExists)
                {
                    int count = 1;
                    var name = item.Name;
                    while (AllItems.Any(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    {
                        name = item.Name + (count++).ToString();
                    }
                    item.Name = name;
                    AllItems.Add(item);
                    Global.UpdatedStoredIds.Add(oldId, item.Id);
                }
                else
                {
                    item.Id = AllItems.First(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)).Id;
                }
            }
            else
            {
                AllItems.Add(item);
                Global.UpdatedStoredIds.Add(oldId, item.Id);
            }
        }

        /// <summary>
        /// Like AddItemGlobal, except an existing item with the same name is removed and its id is
        /// mapped to the new one
        /// </summary>
        public static void ReplaceItemGlobal(BaseDataset item)
        {
            if (item == null)
                return;
            if (Global.UpdatedStoredIds.Any(p => p.Key == item.Id || p.Value == item.Id))
            {
                item.Id = Global.UpdatedStoredIds.First(p => p.Key == item.Id || p.Value == item.Id).Value;
                return;
            }
            var oldId = item.Id;
            item.Id = Guid.NewGuid();
            var toRemove = AllItems.FirstOrDefault(p => p.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
            if (toRemove != null)
            {
                Global.UpdatedStoredIds.Add(toRemove.Id, item.Id);
                AllItems.Remove(toRemove);
            }
            AllItems.Add(item);
            if (!Global.UpdatedStoredIds.ContainsKey(oldId))
            {
                Global.UpdatedStoredIds.Add(oldId, item.Id);
            }
        }
    }
}
