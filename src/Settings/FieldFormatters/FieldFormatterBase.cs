using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CEActValidation.Settings.FieldFormatters
{
  [Serializable]
  public abstract class FieldFormatterBase : IFieldFormatter, IGuidIdentified, IMigrate, ISettingsObject
  {
    //IFieldFormatter implementation
    public FieldFormatterBase()
    {
      // Every new formatter gets a fresh Id. LoadFromXml replaces it with the saved one.
      Id = Guid.NewGuid();
    }
    public abstract CECommon.Interfaces.FieldFormatterTypes FieldFormatterType { get; }
    //IGuidIdentified implementation
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public virtual string Name { get; set; }
    public string Description { get; set; }
    public abstract string FormatValue(string value, Action<string> logMsg = null, Action<string> logInfo = null, CancellationToken ct = default, SrcApplications source = SrcApplications.Validation);
    //ISettingsObject implementation
    public virtual System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
    {
      // The root element is named after the concrete type's full name, and subclasses append their
      // own child nodes to it.
      var res = xml.CreateElement(GetType().FullName);
      var node = xml.CreateElement("Id");
      node.InnerText = Id.ToString();
      res.AppendChild(node);
      node = xml.CreateElement("Name");
      node.InnerText = Name;
      res.AppendChild(node);
      node = xml.CreateElement("Description");
      node.InnerText = Description;
      res.AppendChild(node);
      return res;
    }
    public virtual ISettingsObject LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
    {
      Id = SettingsLoader.LoadGuid(xnMain, "Id", optional);
      Name = SettingsLoader.LoadString(xnMain, "Name", optional);
      Description = SettingsLoader.LoadString(xnMain, "Description", optional);
      return this;
    }
    //IMigrate implementation
    public virtual void Migrate(ConfigMigration migration)
    {

    }
    /// <summary>
    /// The base adds no results. Overrides start from this list and append to it.
    /// </summary>
    public virtual List<ValidateResult> Validate()
    {
      return new List<ValidateResult>();
    }
    /// <summary>
    /// Returns a formatted output for a specific input value for one extraction result
    /// </summary>
    /// <returns>the input value turned in the proper format. The error description when formatting fails</returns>
    public string Execute(WorkflowDocument doc, IExtractionResult field, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, SrcApplications source)
    {
      progress.Report(new ProgressMessage("Executing field formatter: " + Name, processId, ProgressTypes.Event));
      Action<string> logMsg = delegate (string s)
      {
        progress.Report(new ProgressMessage(s, processId, ProgressTypes.Message));
      };
      Action<string> logInfo = delegate (string s)
      {
        progress.Report(new ProgressMessage(s, processId, ProgressTypes.Event));
      };
      //format each alternative
      foreach (var alt in field.Alternatives)
      {
        // A failure is stored on its own alternative instead of being thrown, so the remaining
        // alternatives are still formatted. A cancellation stops the run.
        try
        {
          // Only a value that was formatted is confirmed.
          alt.Value = FormatValue(alt.Value, logMsg, logInfo, ct, source);
          alt.IsValidationConfirmed = true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
          alt.IsValidationRuleValid = false;
          alt.ErrDescription = "Formatter '" + Name + "' failed: " + ex.Message;
        }
      }//foreach alternative
      // Only the first alternative decides the return value: its error text if it failed,
      // otherwise its formatted value. First() throws when there are no alternatives.
      return field.Alternatives.First().IsValidationRuleValid == false ? field.Alternatives.First().ErrDescription : field.Alternatives.First().Value;
    }
    public virtual void StoreItems()
    {
    }
    public virtual void UnStoreItems()
    {
    }
    public virtual void UpdateFromStored(RulePasteLogic logic)
    {

    }
  }
}
