/*
 * A copy-pasteable validation field that rebuilds itself from an XML node.
 */
using System.Xml;

namespace CECommon.Interfaces
{
    public interface IValidationField : IItemsCopyPaste
    {
        IValidationField LoadFromXml(XmlNode xnMain, bool optional);
    }
}
