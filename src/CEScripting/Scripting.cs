using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CEActValidation.Settings;
using CEActValidation.Settings.FieldFormatters;
using CEActValidation.Settings.ValidationRules;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;

namespace CEScripting
{
    /// <summary>
    /// The script documents of a project and their compilation. A document is a C# file named after
    /// its class, in a folder per FolderName under ScriptsFolder; the documents compile into one
    /// assembly whose name holds the project id.
    /// </summary>
    public static class Scripting
    {
        static readonly object sync = new object();
        static List<MetadataReference> references;
        static string loadedStamp;
        static Assembly loadedAssembly;

        /// <summary>
        /// The sample class of each kind of script object, by its DefaultName
        /// </summary>
        static readonly Dictionary<string, string> templates = new Dictionary<string, string>
        {
            [ValidationSettings.DefaultName] = """
                using CECommon.Structures;
                using CEScriptObjects;

                /// <summary>
                /// Events of the validation profile with the same name
                /// </summary>
                public class SampleValidation : ValidationScriptBase
                {
                    public override void Batch_Loaded(SCProcess batch)
                    {
                    }

                    public override void Document_Loaded(SCDocument document)
                    {
                    }

                    /// <summary>
                    /// Return true to send the batch to manual validation
                    /// </summary>
                    public override bool Document_Validated(SCDocument document)
                    {
                        return false;
                    }

                    public override void Batch_Closed(SCProcess batch, ActivityStates state)
                    {
                    }
                }
                """,
            [ValidationRuleScript.DefaultName] = """
                using CEActValidation.Settings;
                using CEScriptObjects;

                /// <summary>
                /// Validation rule with the same name; document is null for batch fields
                /// </summary>
                public class SampleValidationRule : ValidationRuleScriptBase
                {
                    public override ValidationRuleResult Validate(SCDocument document, SCExtractionResult field)
                    {
                        return new ValidationRuleResult(true);
                    }
                }
                """,
            [FieldFormatterScript.DefaultName] = """
                using CEScriptObjects;

                /// <summary>
                /// Field formatter with the same name
                /// </summary>
                public class SampleFieldFormatter : FieldFormatterScriptBase
                {
                    public override FieldFormatterResult FormatField(string value)
                    {
                        return new FieldFormatterResult { IsValid = true, FormattedValue = value };
                    }
                }
                """
        };

        /// <summary>
        /// The folder of the project's script documents
        /// </summary>
        public static string ScriptsFolder { get; private set; }

        /// <summary>
        /// The project the documents belong to; the compiled assembly's name contains it
        /// </summary>
        public static Guid ProjectId { get; private set; }

        /// <summary>
        /// Sets the project whose scripts the other members work on
        /// </summary>
        public static void Initialize(string scriptsFolder, Guid projectId)
        {
            lock (sync)
            {
                ScriptsFolder = scriptsFolder;
                ProjectId = projectId;
                loadedAssembly = null;
                loadedStamp = null;
            }
        }

        /// <summary>
        /// Compiles the documents; InMemoryAssembly is null and Errors lists the errors when the
        /// compilation fails
        /// </summary>
        public static Task<InMemoryBuildResult> BuildInMemoryAsync()
        {
            return Task.Run(() => Build(CancellationToken.None));
        }

        /// <summary>
        /// Compiles the documents and loads the assembly, or null when they do not compile. The
        /// assembly is built again only when a document changed.
        /// </summary>
        public static Task<Assembly> GetCompilationAssembly(CancellationToken ct = default)
        {
            return Task.Run(() =>
            {
                lock (sync)
                {
                    string stamp = Stamp();
                    if (loadedAssembly != null && stamp == loadedStamp)
                        return loadedAssembly;

                    InMemoryBuildResult result = Build(ct);
                    if (result.InMemoryAssembly == null)
                        return null;
                    loadedAssembly = Assembly.Load(result.InMemoryAssembly, result.InMemorySymbolStore);
                    loadedStamp = stamp;
                    return loadedAssembly;
                }
            }, ct);
        }

        public static bool IsValidClassName(string name)
        {
            return !string.IsNullOrEmpty(name) && SyntaxFacts.IsValidIdentifier(name) && SyntaxFacts.GetKeywordKind(name) == SyntaxKind.None;
        }

        /// <summary>
        /// True when a document declares a class of that name; the name is compared ignoring case as
        /// the script lookups do
        /// </summary>
        public static bool ClassNameExists(string name)
        {
            return Documents().Any(file => CSharpSyntaxTree.ParseText(File.ReadAllText(file)).GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>()
                .Any(p => p.Identifier.ValueText.Equals(name, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Renames a class document and the class it declares
        /// </summary>
        public static void UpdateDocumentName(string oldName, string newName)
        {
            string file = FindDocument(oldName);
            if (file == null)
                return;
            string newFile = Path.Combine(Path.GetDirectoryName(file), newName + ".cs");
            string existing = FindDocument(newName);
            if (existing != null && existing != file)
                throw new InvalidOperationException($"Script document {newName} already exists");
            string text = RenameClass(File.ReadAllText(file), oldName, newName);
            File.Delete(file);
            File.WriteAllText(newFile, text);
        }

        /// <summary>
        /// Adds a class document made from the sample class defaultTemplateName, renamed to name; a
        /// document of that name already there is kept
        /// </summary>
        public static void AddDocumentDefault(string name, string folderName, string defaultTemplateName)
        {
            if (FindDocument(name) != null)
                return;
            if (!templates.TryGetValue(defaultTemplateName, out string template))
                throw new ArgumentException("No sample script " + defaultTemplateName);
            AddDocument(folderName, name, template, false, true);
        }

        /// <summary>
        /// Returns the text of a document, or defaultText when there is none; with createIfMissing a
        /// missing document is created holding defaultText. A class document is the file name + ".cs".
        /// </summary>
        public static string DocumentLoadAndGetText(string name, string folderName, string defaultText, bool createIfMissing, bool isClass)
        {
            string file = DocumentPath(folderName, name, isClass);
            if (File.Exists(file))
                return File.ReadAllText(file);
            if (createIfMissing)
                WriteDocument(file, defaultText);
            return defaultText;
        }

        /// <summary>
        /// Adds a document. When one of that name exists, renameIfExists adds it under the first free
        /// name made by appending a number, otherwise the existing document is kept. A class document
        /// declares its first class under the document's final name.
        /// </summary>
        public static void AddDocument(string folderName, string name, string scriptText, bool renameIfExists, bool isClass)
        {
            string newName = name;
            for (int i = 1; Exists(folderName, newName, isClass); i++)
            {
                if (!renameIfExists)
                    return;
                newName = name + i;
            }
            if (isClass)
            {
                string className = CSharpSyntaxTree.ParseText(scriptText ?? "").GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().FirstOrDefault()?.Identifier.ValueText;
                scriptText = RenameClass(scriptText, className ?? newName, newName);
            }
            WriteDocument(DocumentPath(folderName, newName, isClass), scriptText);
        }

        /// <summary>
        /// Writes the text to the class document, created when missing
        /// </summary>
        public static void OverwriteDocument(string folderName, string name, string scriptText)
        {
            WriteDocument(FindDocument(name) ?? DocumentPath(folderName, name, true), scriptText);
        }

        /// <summary>
        /// Deletes the class document, if there is one
        /// </summary>
        public static void DocumentRemove(string name)
        {
            string file = FindDocument(name);
            if (file != null)
                File.Delete(file);
        }

        static InMemoryBuildResult Build(CancellationToken ct)
        {
            var trees = Documents().Select(file => CSharpSyntaxTree.ParseText(SourceText.From(File.ReadAllText(file), Encoding.UTF8), path: file, cancellationToken: ct));
            var compilation = CSharpCompilation.Create("CEScripts." + ProjectId, trees, References(),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Debug));

            var result = new InMemoryBuildResult();
            using var assembly = new MemoryStream();
            using var symbols = new MemoryStream();
            EmitResult emit = compilation.Emit(assembly, symbols, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb), cancellationToken: ct);
            result.Errors.AddRange(emit.Diagnostics.Where(p => p.Severity == DiagnosticSeverity.Error).Select(p => p.ToString()));
            if (emit.Success)
            {
                result.InMemoryAssembly = assembly.ToArray();
                result.InMemorySymbolStore = symbols.ToArray();
            }
            return result;
        }

        /// <summary>
        /// This library and the assemblies the application runs on
        /// </summary>
        static List<MetadataReference> References()
        {
            if (references == null)
            {
                var paths = new List<string> { typeof(Scripting).Assembly.Location };
                paths.AddRange(((AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string) ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries));
                paths.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(p => !p.IsDynamic).Select(p => p.Location));
                references = paths.Where(p => !string.IsNullOrEmpty(p) && File.Exists(p))
                    .GroupBy(p => Path.GetFileName(p), StringComparer.OrdinalIgnoreCase)
                    .Select(p => (MetadataReference)MetadataReference.CreateFromFile(p.First())).ToList();
            }
            return references;
        }

        /// <summary>
        /// The class documents of the project
        /// </summary>
        static IEnumerable<string> Documents()
        {
            if (string.IsNullOrEmpty(ScriptsFolder) || !Directory.Exists(ScriptsFolder))
                return Enumerable.Empty<string>();
            return Directory.GetFiles(ScriptsFolder, "*.cs", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal);
        }

        static string Stamp()
        {
            return ScriptsFolder + "|" + ProjectId + "|" + string.Join("|", Documents().Select(p => p + ":" + File.GetLastWriteTimeUtc(p).Ticks + ":" + new FileInfo(p).Length));
        }

        /// <summary>
        /// The class document of that name in any folder, the name compared ignoring case
        /// </summary>
        static string FindDocument(string name)
        {
            return Documents().FirstOrDefault(p => Path.GetFileNameWithoutExtension(p).Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        static bool Exists(string folderName, string name, bool isClass)
        {
            return isClass ? FindDocument(name) != null : File.Exists(DocumentPath(folderName, name, false));
        }

        static string DocumentPath(string folderName, string name, bool isClass)
        {
            if (string.IsNullOrEmpty(ScriptsFolder))
                throw new InvalidOperationException("Scripting has no scripts folder; call Scripting.Initialize first");
            string folder = Path.Combine(ScriptsFolder, folderName);
            string file = isClass ? name + ".cs" : name;
            // A document differing only in case is the same document
            return Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault(p => Path.GetFileName(p).Equals(file, StringComparison.InvariantCultureIgnoreCase)) ?? Path.Combine(folder, file) : Path.Combine(folder, file);
        }

        static void WriteDocument(string file, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text ?? "");
        }

        /// <summary>
        /// Renames the classes named oldName, and their constructors, to newName
        /// </summary>
        static string RenameClass(string text, string oldName, string newName)
        {
            SyntaxNode root = CSharpSyntaxTree.ParseText(text ?? "").GetRoot();
            var tokens = root.DescendantNodes().OfType<ClassDeclarationSyntax>().Select(p => p.Identifier)
                .Concat(root.DescendantNodes().OfType<ConstructorDeclarationSyntax>().Select(p => p.Identifier))
                .Where(p => p.ValueText.Equals(oldName, StringComparison.InvariantCultureIgnoreCase));
            return root.ReplaceTokens(tokens, (p, q) => SyntaxFactory.Identifier(p.LeadingTrivia, newName, p.TrailingTrivia)).ToFullString();
        }
    }
}
