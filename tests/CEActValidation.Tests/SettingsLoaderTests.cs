namespace CEActValidation.Tests;

/// <summary>
/// The settings reads every LoadFromXml rests on
/// </summary>
public class SettingsLoaderTests
{
    [Fact]
    public void SettingsLoaderReadsChildByName()
    {
        var xml = new System.Xml.XmlDocument();
        xml.LoadXml("<R><B>2</B><A>x</A></R>");
        Assert.Equal("x", CECommon.SettingsLoader.LoadString(xml.DocumentElement, "A", false));
        Assert.Equal("", CECommon.SettingsLoader.LoadString(xml.DocumentElement, "C", true));
        Assert.Throws<Exception>(() => CECommon.SettingsLoader.LoadInteger(xml.DocumentElement, "C", false));
        // A missing node counts as a missing element.
        Assert.Equal(Guid.Empty, CECommon.SettingsLoader.LoadGuid(null, "A", true));
    }
}
