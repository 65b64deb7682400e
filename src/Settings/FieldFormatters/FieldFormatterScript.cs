/*
 * Hands formatting to a user-written class in a scripting project. In the instance mode,
 * FormatValue takes from a compilation assembly the exported type whose name matches Name,
 * ignoring case. Otherwise it uses a loaded assembly whose full name contains ProjectId. It
 * creates a new instance per call, passes in the logging actions, token and source, and turns an
 * invalid result into an exception, which Execute in the base class records on the alternative.
 * The Name setter keeps the script documents in step with the name, and StoreItems, UnStoreItems
 * and UpdateFromStored carry the script text through StoredScript.
 */
using System;
using System.Linq;
using System.Threading;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEScriptObjects;
using CEScripting;

namespace CEActValidation.Settings.FieldFormatters
{
  [Serializable]
  public class FieldFormatterScript : FieldFormatterBase, IScriptObject
  {
    //IFieldFormatter implementation
    public FieldFormatterScript()
    {
    }
    public override FieldFormatterTypes FieldFormatterType { get { return FieldFormatterTypes.Script; } }
    //IScriptObject implementation
    public const string FolderName = "FieldFormatters";
    public const string DefaultName = "SampleFieldFormatter";
    /// <summary>
    /// True only while LoadFromXml runs, so a name read from settings does not create a default
    /// script document.
    /// </summary>
    private bool isLoading;
    public override string Name
    {
      get
      {
        return base.Name;
      }
      // Outside the instance mode, or while StoredScript holds text, the name is assigned as is.
      // Otherwise an invalid class name is silently ignored, a changed name renames the script
      // document, and the first name set outside loading creates a document from the default
      // template in FolderName.
      set
      {
        //when executing script assembly then set value without checking scripting properties
        //or when loading assembly
        if (Global.ExecutingAssembly != ExecutingAssembly.Instance || StoredScript != null)
        {
          base.Name = value;//bypass setter
        }
        else if (Scripting.IsValidClassName(value))
        {
          if (!String.IsNullOrEmpty(base.Name) && !base.Name.Equals(value))
          {
            Scripting.UpdateDocumentName(base.Name, value);
          }
          if (base.Name == null && !isLoading)
          {
            Scripting.AddDocumentDefault(value, FolderName, DefaultName);
          }
          base.Name = value;//bypass setter
        }

      }
    }
    //do an indirect name set without updating the script documents
    public string NameNoScriptUpdate
    {
      set
      {
        // A name that already exists as a script class is rejected and leaves the name unchanged.
        if (Scripting.IsValidClassName(value)  && !Scripting.ClassNameExists(value))//do not allow recreation of existing script class
        {
          base.Name = value;//bypass setter
        }
      }
    }
    /// <summary>
    /// Formats a value based on a script
    /// </summary>
    /// <param name="value">The value that must be formatted</param>
    /// <param name="logMsg">Logging message action</param>
    /// <param name="logInfo">Logging info action</param>
    /// <param name="ct">Cancellation token</param>
    /// <param name="source">Source application</param>
    /// <returns>The formatted value</returns>
    public override string FormatValue(string value, Action<string> logMsg = null, Action<string> logInfo = null, CancellationToken ct = default, SrcApplications source = SrcApplications.Validation)
    {
      // Looked up on every call but used only outside the instance mode.
      var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.Contains(ProjectId.ToString()));
      Type t = null;
      // Blocks on the compilation task; when several types match Name ignoring case, the first is
      // taken.
      if (Global.ExecutingAssembly == ExecutingAssembly.Instance) t = Scripting.GetCompilationAssembly(ct).Result.ExportedTypes.FirstOrDefault(p => p.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
      else
      {
        if (assembly == null)
        {
          throw new Exception("Scripting assembly was not loaded");
        }
        t = assembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
      }
      if (t == null)
      {
        throw new Exception("Script formatter " + Name + " has no corresponding class in scripting solution");
      }
      // The matched type must derive from FieldFormatterScriptBase and have a parameterless
      // constructor, or this throws. Creating a new instance for each call keeps no state between
      // values.
      var scriptFormatter = (FieldFormatterScriptBase)Activator.CreateInstance(t);
      scriptFormatter.LogInfo = logInfo;
      scriptFormatter.LogMsg = logMsg;
      scriptFormatter.CancellationToken = ct;
      scriptFormatter.SourceApplication = source;
      FieldFormatterResult res = null;
      try
      {
        res = scriptFormatter.FormatField(value);
      }
      catch (Exception)
      {
        throw;
      }
      // An invalid result becomes an exception carrying the script's error text, which Execute in
      // the base class stores on the alternative.
      if (!res.IsValid)
      {
        throw new Exception(res.ErrorDescription);
      }
      return res.FormattedValue;
    }
    public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
    {
      // Only the base fields are saved; the script text lives in the script documents, not in
      // these settings.
      return base.SaveToXml(xml);
    }
    public override ISettingsObject LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
    {
      isLoading = true;
      base.LoadFromXml(xnMain, optional);
      isLoading = false;
      return this;
    }
    public override System.Collections.Generic.List<ValidateResult> Validate()
    {
      var res = base.Validate();
      // Checked only in the instance mode, where the scripting solution is available.
      if (Global.ExecutingAssembly == ExecutingAssembly.Instance && !Scripting.ClassNameExists(Name))
      {
        res.Add(new ValidateResult("Script field formatter has no matching script attached. Please open the script editor to create one", ValidateResult.Weights.Important));
      }
      return res;
    }
    public string StoredScript { get; set; }
    public override void StoreItems()
    {
      // Captures the current script text so UpdateFromStored can recreate it; while it is set, the
      // Name setter skips script document handling.
      StoredScript = Scripting.DocumentLoadAndGetText(Name, FolderName, "", true, true);
    }
    public override void UnStoreItems()
    {
      StoredScript = null;
    }
    public override void UpdateFromStored(RulePasteLogic logic)
    {
      // Create_new and Fail both add the stored script and differ only in one flag passed to
      // AddDocument; Overwrite replaces the existing document. Any other value does nothing.
      switch (logic)
      {
        case RulePasteLogic.Create_new:
          Scripting.AddDocument(FolderName, Name, StoredScript, false, true);
          break;
        case RulePasteLogic.Fail:
          Scripting.AddDocument(FolderName, Name, StoredScript, true, true);
          break;
        case RulePasteLogic.Overwrite:
          Scripting.OverwriteDocument(FolderName, Name, StoredScript);
          break;
      }
    }
  }
}
