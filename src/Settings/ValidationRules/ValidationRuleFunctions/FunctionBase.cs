using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace CEActValidation.Settings.ValidationRules.ValidationRuleFunctions
{
    /// <summary>
    /// This object wil be stored in XML, use XmlInclude to include all derived types, otherwise serialization will fail
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(FunctionIban))]
    [XmlInclude(typeof(FunctionSsn))]
    [XmlInclude(typeof(FunctionVat))]
    public abstract class FunctionBase
    {

        /// <summary>
        /// Checks a single alternative of the field and returns its verdict.
        /// </summary>
        abstract public IValidationRuleResult Validate(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, int processId, IProgress<ProgressMessage> progress, System.Threading.CancellationToken ct);

        public ValidationRuleFunctionTypes FunctionType { get; set; }
        public bool FormatValue { get; set; }

        public FunctionBase()
        {
        }

        /// <summary>
        /// Called when validation needs to be saved to xml file
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            // Derived classes append their own child elements to this element, so they must call
            // the base first.
            XmlElement xnType = xml.CreateElement("FunctionTypeObject");

            XmlElement xn = xml.CreateElement("FormatValue");
            xn.InnerText = this.FormatValue.ToString();
            xnType.AppendChild(xn);

            return xnType;
        }

        /// <summary>
        /// Called when validation needs to be loaded from xml file
        /// </summary>
        /// <param name="xn"></param>
        /// <returns></returns>
        public virtual FunctionBase LoadFromXml(XmlNode xn, bool optional)
        {
            this.FormatValue = SettingsLoader.LoadBoolean(xn, "FormatValue", optional);
            return this;
        }
    }
}
