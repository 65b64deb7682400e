namespace CECommon.Interfaces
{
    /// <summary>
    /// An item copied with what it refers to: StoreItems captures it, UpdateFromStored pastes it
    /// </summary>
    public interface IItemsCopyPaste
    {
        void StoreItems();
        void UnStoreItems();
        void UpdateFromStored(RulePasteLogic logic);
    }
}
