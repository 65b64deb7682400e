namespace CEActValidation.Tests;

public class BuildTests
{
    [Fact]
    public void SettingsLoaderReadsChildByName()
    {
        var xml = new System.Xml.XmlDocument();
        xml.LoadXml("<R><B>2</B><A>x</A></R>");
        Assert.Equal("x", CECommon.SettingsLoader.LoadString(xml.DocumentElement, "A", false));
        Assert.Equal("", CECommon.SettingsLoader.LoadString(xml.DocumentElement, "C", true));
        Assert.Throws<Exception>(() => CECommon.SettingsLoader.LoadInteger(xml.DocumentElement, "C", false));
    }
}
