namespace CECommon.Interfaces
{
    /// <summary>
    /// A locator that learns from validated values
    /// </summary>
    public interface ITrainable
    {
    }
}
