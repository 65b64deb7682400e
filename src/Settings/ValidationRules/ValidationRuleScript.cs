/*
 * Runs a validation rule whose logic lives in a user-written script class named after the rule,
 * and keeps that script document in step with the rule's name. On the client, setting Name renames
 * or creates script documents, and Execute compiles the scripting project. Elsewhere, Execute
 * looks the class up in an already loaded assembly. Execute creates the class, gives it logging,
 * cancellation and process access, lets it mark alternatives, and folds its verdict into one
 * overall result. StoreItems, UnStoreItems and UpdateFromStored carry the script text along with a
 * pasted rule so the document can be recreated under the rule's name.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEScripting;
using CEScriptObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace CEActValidation.Settings.ValidationRules
{
    [Serializable]
    public class ValidationRuleScript : ValidationRuleBase, IScriptObject
    {
        public const string FolderName = "ValidationRules";

        public override ValidationRuleTypes ValidationRuleType => ValidationRuleTypes.Script;

        public string StoredScript { get; set; }

        /// <summary>
        /// This flag is raised only while LoadFromXml runs, so a name assigned during loading does
        /// not add a default script document.
        /// </summary>
        private bool isLoading = false;

        public const string DefaultName = "SampleValidationRule";

        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // When not on the client, or while script text is stored for a paste, the name is
                // taken as it is and no script document changes.
                if (Global.ExecutingAssembly != ExecutingAssembly.Client || StoredScript != null)
                {
                    base.Name = value;
                    return;

                }

                // On the client an invalid class name is ignored without notice and Name keeps its
                // old value. A rename moves the existing script document. The first name given
                // outside loading adds a new document from the default sample.
                if (Scripting.IsValidClassName(value))
                {
                    if (!string.IsNullOrEmpty(base.Name) && !base.Name.Equals(value))
                        Scripting.UpdateDocumentName(base.Name, value);

                    if (base.Name == null && !isLoading)
                        Scripting.AddDocumentDefault(value, FolderName, DefaultName);

                    base.Name = value;
                }
            }
        }

        /// <summary>
        /// Sets the name without touching any script document. The name is set only when it is a
        /// valid class name that no script class already uses.
        /// </summary>
        public string NameNoScriptUpdate
        {
            set
            {
                if (Scripting.IsValidClassName(value) && !Scripting.ClassNameExists(value))
                    base.Name = value;
            }
        }

        public ValidationRuleScript() : base()
        {

        }

        public override IValidationRuleResult Execute(WorkflowDocument doc, IExtractionResult field, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, SrcApplications source, IDocumentProcess docProcess, IValidationRuleField subField = null)
        {
            progress.Report(new ProgressMessage("Executing Validation rule: " + Name, processId, ProgressTypes.Running));


            // An empty field gets one blank alternative so the script always has something to
            // mark. Every flag is reset to null so the loop below can tell the alternatives the
            // script marked from those it left alone.
            if (!field.Alternatives.Any())
                field.Alternatives.Add(new Alternative());
            field.Alternatives.ForEach(p => { p.IsValidationRuleValid = null; });

            ValidationRuleResult result = new ValidationRuleResult(true);

            Type foundType = null;
            if (Global.ExecutingAssembly == ExecutingAssembly.Client)
            {
                // This blocks until the scripting project has compiled. The class is then matched
                // by rule name ignoring case, and the first match is taken.
                var assemblyresult = Scripting.GetCompilationAssembly(ct);
                Assembly assembly = assemblyresult.Result;
                foundType = assembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                // The scripting assembly is the loaded one whose full name contains the project
                // id. Without it no script can run.
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.Contains(ProjectId.ToString()));
                if (assembly == null)
                    throw new Exception("Scripting assembly was not loaded");
                foundType = assembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
            }

            if (foundType == null) throw new Exception($"Script validation rule {Name} has no corresponding class in scripting solution");

            Action<string> LogMsg = delegate (string s)
          {
              progress.Report(new ProgressMessage(s, processId, ProgressTypes.Normal));
          };
            Action<string> LogInfo = delegate (string s)
            {
                progress.Report(new ProgressMessage(s, processId, ProgressTypes.Running));
            };

            // The class must have a parameterless constructor and derive from
            // ValidationRuleScriptBase, otherwise this line throws.
            ValidationRuleScriptBase instance = (ValidationRuleScriptBase)Activator.CreateInstance(foundType);
            instance.LogInfo = LogInfo;
            instance.LogMsg = LogMsg;
            instance.CancellationToken = ct;
            instance.SourceApplication = source;

            // Batch stays unset when no document process is passed.
            if (docProcess != null)
            {
                instance.Batch = new SCProcess();
                instance.Batch.Initialize(docProcess);
            }

            ValidationRuleResult validationResult = null;
            try
            {
                var scField = new SCExtractionResult();
                scField.Initialize(field);
                validationResult = instance.Validate(doc == null ? null : new SCDocument(doc), scField);
            }
            catch (Exception ex)
            {
                // A script that throws leaves every alternative invalid with the exception
                // message, and the exception then goes on to the caller.
                foreach (var alternative in field.Alternatives)
                {
                    alternative.IsValidationRuleValid = false;
                    alternative.ErrDescription = ex.Message;
                }
                throw;
            }


            // Alternatives the script marked keep their flag, and unmarked ones take the script's
            // overall verdict. Example: the script marks the first alternative true, leaves the
            // second unset and returns invalid with "X". The second alternative becomes false with
            // "X", and the result has IsValidAll false, IsValidAny true and error "X".
            foreach (var alternative in field.Alternatives)
            {
                if (alternative.IsValidationRuleValid == null)
                {
                    if (!validationResult.IsValidAll)
                    {
                        alternative.IsValidationRuleValid = false;
                        alternative.ErrDescription = validationResult.ErrDescription;

                        result.ErrDescription = validationResult.ErrDescription;
                        result.IsValidAll = false;
                    }
                    else
                    {
                        alternative.ErrDescription = "";
                        alternative.IsValidationRuleValid = true;
                        result.IsValidAny = true;
                    }
                }
                else
                {
                    result.ErrDescription = validationResult.ErrDescription;
                    if (alternative.IsValidationRuleValid == false)
                        result.IsValidAll = false;
                    else
                        result.IsValidAny = true;
                }
            }


            return result;
        }

        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {

            return base.SaveToXml(xml);
        }

        public override ISettingsObject LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            isLoading = true;
            base.LoadFromXml(xnMain, optional);
            isLoading = false;
            return this;

        }

        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> result = base.Validate();

            // This check runs only on the client, where script class names can be looked up.
            if (Global.ExecutingAssembly == ExecutingAssembly.Client && !Scripting.ClassNameExists(Name))
            {
                result.Add(new CECommon.Interfaces.ValidateResult("Script validationrule has no matching script attached. Please open the script editor to create one", CECommon.Interfaces.ValidateResult.Weights.Critical));
            }
            return result;
        }

        public override void StoreItems()
        {
            // Captures the script's current text so it travels with the rule. While it is set,
            // setting Name no longer changes script documents.
            StoredScript = Scripting.DocumentLoadAndGetText(Name, FolderName, "", true, true);
        }

        public override void UnStoreItems()
        {
            StoredScript = null;
        }

        /// <summary>
        /// NewName and AppendNo both add a document from the stored text and differ only in the
        /// flag passed to AddDocument. Overwrite replaces an existing document. Any other value
        /// does nothing.
        /// </summary>
        public override void UpdateFromStored(RulePasteLogic logic)
        {
            switch (logic)
            {
                case RulePasteLogic.NewName:
                    Scripting.AddDocument(FolderName, Name, StoredScript, false, true);
                    break;
                case RulePasteLogic.AppendNo:
                    Scripting.AddDocument(FolderName, Name, StoredScript, true, true);
                    break;
                case RulePasteLogic.Overwrite:
                    Scripting.OverwriteDocument(FolderName, Name, StoredScript);
                    break;
            }
        }
    }
}
