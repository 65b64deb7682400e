/*
 * Finds a validation script class by name in the compiled scripting assembly and creates one
 * instance. It routes the script's logging to a progress reporter, then forwards document and
 * batch events to it. Initialize must run first: until it creates a script, every Process method
 * does nothing, and ProcessDocumentValidated returns false. Exceptions thrown by the script reach
 * the caller of each Process method unchanged.
 */
using CECommon;
using CECommon.Enumerator;
using CECommon.Interfaces;
using CECommon.Structures;
using CEScripting;
using CEScriptObjects;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace CEActValidation
{
    internal class ScriptEventHelper
    {
        /// <summary>
        /// Null until Initialize finds a matching class; it also stays null when no class matches,
        /// and the event methods treat that as having no script.
        /// </summary>
        private ValidationScriptBase script;

        /// <summary>
        /// Locates the corresponding class in the scripting assembly and instantiates it
        /// </summary>
        public void Initialize(string name, System.IProgress<ProgressMessage> progress, int processId, IDocumentProcess docProcess, Guid projectId)
        {
            Type type = null;
            // Chooses where the compiled scripts come from. In the designer they are built or
            // fetched on demand; in every other host, the assembly must already be loaded into the
            // current AppDomain.
            switch (Global.ExecutingAssembly)
            {
                case ExecutingAssembly.Designer:
                    if (Global.IsDesignerModeAdvanced)
                    {
                        // Blocks on the asynchronous in-memory build with .Result, so Initialize
                        // waits for compilation to finish. A null in-memory assembly means the
                        // build failed.
                        var result = Scripting.BuildInMemoryAsync().Result;
                        if (result.InMemoryAssembly != null)
                        {
                            // The class is matched by its simple type name, ignoring case, and the
                            // first exported match wins. Two classes with the same name in
                            // different namespaces resolve to whichever is listed first.
                            type = Assembly.Load(result.InMemoryAssembly, result.InMemorySymbolStore).ExportedTypes.FirstOrDefault(p => p.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                        }
                        else
                        {
                            throw new Exception("Script contains compilation errors and cannot be executed");
                        }
                    }
                    else
                    {
                        //tady musim nacist scripting assemly - asi to muze nekdy trvat, pokud byl nazapnuty assembly cache
                        var assembly = Scripting.GetCompilationAssembly().Result;
                        if (assembly == null)
                        {
                            throw new Exception("Scripting assembly was not loaded");
                        }

                        type = assembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                    }
                    break;
                default:
                    // The assembly is recognized by its full name containing projectId in the
                    // default Guid string form. String.Contains here is case-sensitive.
                    var scriptAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.Contains(projectId.ToString()));
                    if (scriptAssembly == null)
                    {
                        throw new Exception("Scripting assembly was not loaded");
                    }
                    type = scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                    break;
            }

            // A missing class is reported as a warning rather than thrown. The method returns with
            // script unchanged, so the event methods stay inactive after a first call.
            if (type == null)
            {
                progress.Report(new ProgressMessage("Validation activity script " + name + " has no corresponding class in scripting solution", processId, ProgressTypes.Warning));
                return;
            }

            // Activator.CreateInstance needs a public parameterless constructor, and the cast
            // throws InvalidCastException if the class does not derive from ValidationScriptBase.
            this.script = (ValidationScriptBase)Activator.CreateInstance(type);
            script.SourceApplication = SourceApplications.Verifier;
            Action<string> logSuccess =
                    (string s) =>
                    {
                        progress.Report(new ProgressMessage(s, processId, ProgressTypes.Success));
                    };
            Action<string> logWarning =
                   (string s) =>
                   {
                       progress.Report(new ProgressMessage(s, processId, ProgressTypes.Warning));
                   };
            // LogInfo messages reach the progress reporter as warnings and LogMsg messages as
            // successes, both tagged with processId.
            script.LogInfo = logWarning;
            script.LogMsg = logSuccess;
            // The script keeps its own SCProcess wrapping the docProcess passed here. The batch
            // events below build a fresh wrapper for the batch they receive.
            script.Batch = new SCProcess();
            script.Batch.Initialize(docProcess);
        }

        internal void ProcessDocumentLoaded(WorkflowDocument doc)
        {
            try
            {
                // Each call wraps the workflow document in a new SCDocument, so the script sees no
                // wrapper state left from earlier calls.
                script?.Document_Loaded(new SCDocument(doc));
            }
            catch
            {
                throw;
            }
        }

        internal bool ProcessDocumentValidated(WorkflowDocument doc)
        {
            try
            {
                // With no script, the null-conditional yields null and ?? turns it into false.
                return script?.Document_Validated(new SCDocument(doc)) ?? false;
            }
            catch
            {
                throw;
            }
        }

        internal void ProcessBatchLoaded(IDocumentProcess batch)
        {
            try
            {

                if (script != null)
                {
                    var b = new SCProcess();
                    b.Initialize(batch);
                    script.Batch_Loaded(b);
                }
            }
            catch
            {
                throw;
            }
        }

        internal void ProcessBatchClosed(IDocumentProcess batch, ActivityStates state)
        {
            try
            {
                if (script != null)
                {
                    var b = new SCProcess();
                    b.Initialize(batch);
                    // The activity state is passed to the script as given, next to a new wrapper
                    // for the closing batch.
                    script.Batch_Closed(b, state);
                }
            }
            catch
            {
                throw;
            }
        }

    }
}
