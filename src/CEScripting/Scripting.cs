/*
 * Manages C# scripts in one of two modes. In advanced mode, an MSBuild workspace opens a solution
 * from the loaded project folder, and the first project is kept in the static Project. Edits
 * replace that immutable snapshot and reach disk only through SaveSolution. The snapshot can be
 * compiled in memory or to a dll on disk. In simple mode, a prebuilt dll named after the config id
 * is loaded into the app domain and queried by reflection. InitializeEnvironment must run before
 * InitializeScriptSolution in advanced mode, because the latter uses the workspace it creates.
 * Edit methods set IsDirty, and CompileSolution clears it after writing the dll.
 */
using System.IO;
using System.Reflection;
using CECommon;
using System.Linq;
using CEScriptObjects;
using CEScripting.CodeAnalysis;
using CEScripting.Exceptions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.MSBuild;
using Microsoft.Build.Locator;
using System.Collections.Generic;
using System;
using Microsoft.CodeAnalysis.Text;
using System.Text;
using Microsoft.CodeAnalysis.Emit;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace CEScripting
{
    /// <summary>
    /// All members except the two Initialize methods are static, so every instance shares one
    /// workspace, one Project snapshot and one dirty flag.
    /// </summary>
    public class Scripting
    {
        /// <summary>
        /// A TargetFramework or TargetFrameworks element that names this moniker is rewritten to
        /// CurrentScriptingTargetFramework by UpgradeLegacyScriptingTargetFramework.
        /// </summary>
        private const string LegacyScriptingTargetFramework = "net8.0";
        private const string CurrentScriptingTargetFramework = "net10.0";
        /// <summary>
        /// Passed to the regex calls that take a timeout. A match that runs longer than this throws
        /// RegexMatchTimeoutException instead of blocking.
        /// </summary>
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Set to true by each editing method. CompileSolution rewrites the dll only while it is
        /// true or the file is absent, and then resets it to false.
        /// </summary>
        public static bool IsDirty { get; set; } = false;

        /// <summary>
        /// Set to true only after MSBuildWorkspace.Create succeeds, so the locator query and the
        /// Create call run once per process.
        /// </summary>
        public static bool IsWorkSpaceInitialized = false;
        /// <summary>
        /// Stays null until InitializeEnvironment runs in advanced mode. InitializeScriptSolution,
        /// SaveSolution and the reference methods dereference it.
        /// </summary>
        private static MSBuildWorkspace workSpace;

        /// <summary>
        /// Roslyn projects are immutable, so each Add, Remove or With call returns a new Project
        /// that has to be assigned back here. The workspace sees these changes only after
        /// SaveSolution applies them.
        /// </summary>
        public static Project Project { get; set; }

        /// <summary>
        /// The methods below branch on Global.IsDesignerModeAdvanced, not on this property.
        /// </summary>
        public static bool IsAdvancedMode { get; set; } = false;

        /// <summary>
        /// In simple mode this only stores the flag. In advanced mode it registers an MSBuild
        /// instance and creates the shared workspace on the first successful call.
        /// </summary>
        public void InitializeEnvironment(bool isAdvancedMode)
        {
            IsAdvancedMode = isAdvancedMode;

            if (isAdvancedMode)
            {
                try
                {
                    if (!IsWorkSpaceInitialized)
                    {
                        // Enumerating the instances once into an array lets the code below test
                        // for none and read both the first and the newest instance.
                        VisualStudioInstance[] visualStudioInstances = MSBuildLocator.QueryVisualStudioInstances().ToArray();
                        if (visualStudioInstances.Length == 0)
                        {
                            throw new Exception("No MSBuild instances found");
                        }
                        else
                        {
                            // Logs the first instance in query order. The instance registered
                            // below is picked separately, by version.
                            Console.WriteLine($"Using MSBuild at '{visualStudioInstances[0].MSBuildPath}' to load projects.");

                            // NOTE: Be sure to register an instance with the MSBuildLocator
                            //       before calling MSBuildWorkspace.Create()
                            //       otherwise, MSBuildWorkspace won't MEF compose.

                            if (!MSBuildLocator.IsRegistered)
                            {
                                // MSBuildLocator accepts only one registration per process, so the
                                // IsRegistered check keeps a retry after a failed Create from
                                // registering a second time. Of several instances, the one with
                                // the highest Version is chosen.
                                MSBuildLocator.RegisterInstance(visualStudioInstances.OrderByDescending(x => x.Version).First());
                            }
                        }

                        // The flag is set only once Create has succeeded, so a failed Create is
                        // tried again on the next call.
                        Scripting.workSpace = MSBuildWorkspace.Create();
                        IsWorkSpaceInitialized = true;
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // The outer message does not say which types failed to load, so each loader
                    // exception message is added on its own line. Exceptions of any other type
                    // leave this method unchanged.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(ex.Message);
                    sb.AppendLine();
                    foreach (Exception exSub in ex.LoaderExceptions)
                    {
                        sb.AppendLine(exSub.Message);
                    }
                    throw new ScriptEnvironmentException(sb.ToString());
                }
            }
        }

        /// <summary>
        /// In advanced mode, finds and upgrades the project file, opens the solution, keeps its
        /// first project and checks that its references loaded. In simple mode, loads the compiled
        /// dll of the current config into the app domain.
        /// </summary>
        public void InitializeScriptSolution(bool isAdvancedMode)
        {
            IsAdvancedMode = isAdvancedMode;

            if (isAdvancedMode)
            {
                try
                {
                    // The solution is expected at Scripting/BrateriaScripting.sln under the loaded
                    // project folder. ResolveScriptingProjectPath looks for the project beside it
                    // or reads it from the solution.
                    string scriptingFolder = Path.Combine(Global.LoadedProjectFolder, "Scripting");
                    string scriptingSln = Path.Combine(scriptingFolder, "BrateriaScripting.sln");
                    string? scriptingProjectPath = ResolveScriptingProjectPath(scriptingFolder, scriptingSln);
                    // Upgrading the framework before the solution opens means MSBuild evaluates
                    // the project with the new target framework and not the legacy one.
                    EnsureScriptingProjectTargetFramework(scriptingProjectPath);

                    // Blocks on the async open. A failure here arrives as an AggregateException
                    // and is wrapped by the general catch below.
                    Solution solution = Scripting.workSpace.OpenSolutionAsync(scriptingSln).Result;
                    solution.AddMetadataReference(
                    Scripting.workSpace.CurrentSolution.Projects.First().Id,
                    MetadataReference.CreateFromFile(typeof(object).Assembly.Location));

                    // Every later method works on this first project only.
                    Scripting.Project = workSpace.CurrentSolution.Projects.First();

                    // Fewer than five metadata references is treated as a failed load, for example
                    // when the project was not restored. GetAllReferences compiles the project to
                    // build the count.
                    int referenceCount = Scripting.GetAllReferences().Count;
                    if (referenceCount < 5)
                    {
                        // Reads the framework only to make the error message useful. If the
                        // project file is missing, the message shows "unknown".
                        string? targetFramework = File.Exists(scriptingProjectPath)
                            ? GetTargetFrameworkFromProjectContent(File.ReadAllText(scriptingProjectPath))
                            : null;
                        throw new ScriptEnvironmentException(
                            $"Unable to load project references for '{scriptingSln}'. " +
                            $"Project file: {scriptingProjectPath ?? "not found"}. " +
                            $"Target framework: {targetFramework ?? "unknown"}. " +
                            "Ensure the .NET 10 SDK is installed and restore the scripting project.");
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(ex.Message);
                    sb.AppendLine();
                    foreach (Exception exSub in ex.LoaderExceptions)
                    {
                        sb.AppendLine(exSub.Message);
                    }
                    throw new ScriptEnvironmentException(sb.ToString());
                }
                catch (ScriptEnvironmentException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Only the message of the original exception is kept, not its type or stack
                    // trace.
                    throw new ScriptEnvironmentException("Unable to load scripting solution: " + ex.Message);
                }
            }
            else
            {
                try
                {
                    // CompileSolution writes the dll to this path, in the Assemblies folder and
                    // named after the config id.
                    string scriptAssemblyPath = Path.Combine(Global.LoadedProjectFolder, "Assemblies", CECommon.Global.LoadedConfigId.ToString() + ".dll");

                    // Skips loading if an assembly whose full name starts with the config id is
                    // already present, so a repeated call adds no second copy. Because the dll is
                    // loaded from bytes, the file on disk is not held open.
                    if (!AppDomain.CurrentDomain.GetAssemblies().Any(p => p.FullName.StartsWith(CECommon.Global.LoadedConfigId.ToString())))
                    {
                        AppDomain.CurrentDomain.Load(File.ReadAllBytes(scriptAssemblyPath));
                    }
                }
                catch (Exception)
                {
                    // Any failure, including a missing file, becomes this generic exception, and
                    // the original exception is dropped.
                    throw new Exception("Loading scripting assembly in Simple mode failed. Please make sure the assembly was previously build.");
                }
            }
        }

        /// <summary>
        /// WithCompilationOptions replaces the whole options object, so options from the project
        /// file give way to CSharpCompilationOptions defaults apart from the three set here.
        /// </summary>
        private static Project AddCompilationOptions(Project project)
        {
            // The With calls that follow set Release optimization, the x64 platform, and the
            // module name "<configId>.dll". These settings apply only to the disk build in
            // CompileSolution, not to the in-memory builds.
            var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)
                .WithOptimizationLevel(OptimizationLevel.Release)
                .WithPlatform(Platform.X64)
                .WithModuleName(CECommon.Global.LoadedConfigId.ToString() + ".dll");

            project = project.WithCompilationOptions(options);

            return project;
        }

        /// <summary>
        /// Compiles the current Project snapshot on the thread pool and returns the diagnostics of
        /// the whole compilation, covering every document. Project is read when the task runs, so
        /// an edit assigned before then is included.
        /// </summary>
        public static Task<IReadOnlyList<Diagnostic>> GetDiagnosticsAsync(DocumentId documentId, CancellationToken cancellationToken)
        {
            return Task.Run<IReadOnlyList<Diagnostic>>(
                async () =>
                {
                    Compilation compilation = await Project.GetCompilationAsync(cancellationToken);
                    return compilation.GetDiagnostics(cancellationToken);
                }, cancellationToken);
        }

        /// <summary>
        /// Compiles the current snapshot into memory streams and loads nothing. Diagnostics are
        /// returned in every case, and the two byte arrays are null when emit fails.
        /// </summary>
        public static Task<BuildResult> BuildInMemoryAsync(CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                Compilation compilation = await Project.GetCompilationAsync(cancellationToken);
                using (var peStream = new MemoryStream())
                using (var pdbStream = new MemoryStream())
                {
                    EmitResult emitResult = compilation.Emit(peStream, pdbStream);

                    // ToArray copies the bytes before the using blocks dispose the streams.
                    byte[] compiledAssembly = emitResult.Success ? peStream.ToArray() : default;
                    byte[] compiledPdbAssembly = emitResult.Success ? pdbStream.ToArray() : default;

                    return new BuildResult(emitResult.Diagnostics, compiledAssembly, compiledPdbAssembly);
                }
                
                
            }, cancellationToken);
        }

        /// <summary>
        /// In advanced mode, every call compiles and loads a new assembly into the process, and
        /// returns null after printing diagnostics if emit fails. In simple mode, it returns the
        /// assembly already loaded by InitializeScriptSolution.
        /// </summary>
        public static Task<Assembly> GetCompilationAssembly(CancellationToken cancellationToken)
        {
            if (Global.IsDesignerModeAdvanced)
            {
                return Task.Run(async () =>
                {
                    Compilation compilation = await Project.GetCompilationAsync(cancellationToken);

                    using (var peStream = new MemoryStream())
                    using (var pdbStream = new MemoryStream())
                    {
                        var emitResult = compilation.Emit(peStream, pdbStream);
                        if (!emitResult.Success)
                        {
                            System.Console.WriteLine(string.Join(Environment.NewLine, emitResult.Diagnostics));
                            return null;
                        }

                        // Loading with the symbol bytes as well lets stack traces from script code
                        // carry source line information.
                        return Assembly.Load(peStream.ToArray(), pdbStream.ToArray());
                    }
                }, cancellationToken);
            }
            else
            {
                return Task.Run(() =>
                {
                    // Finds the assembly by a Contains test on the full name, while
                    // InitializeScriptSolution tests with StartsWith.
                    var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.Contains(CECommon.Global.LoadedConfigId.ToString()));
                    if (assembly == null)
                    {
                        throw new Exception("Scripting assembly was not loaded");
                    }

                    return assembly;
                });
            }
        }

        /// <summary>
        /// fileName must already end in ".cs" here, and the document goes into a single folder.
        /// When updateProject is false, Project is left unchanged and the returned document is
        /// reachable only through its own doc.Project. Roslyn does not reject a name that is
        /// already used.
        /// </summary>
        public static Document AddDocument(string folderName, string fileName, string srcText, bool updateProject = true)
        {
            Scripting.IsDirty = true;

            // The text is created with UTF-8, and the workspace uses that encoding when it writes
            // the file.
            SourceText sourceText = SourceText.From(srcText, Encoding.UTF8);
            var folders = new List<string> { folderName };
            var newDocument = Scripting.Project.AddDocument(fileName, sourceText, folders);

            if (updateProject)
            {
                Scripting.Project = newDocument.Project;
            }

            return newDocument;
        }

        /// <summary>
        /// Creates the script from a template only when no document of that name exists in the
        /// folder or its text is only whitespace. The template is &lt;defaultName&gt;.cs in the
        /// Scripting folder next to this assembly.
        /// </summary>
        public static void AddDocumentDefault(string name, string folderName, string defaultName)
        {
            Scripting.IsDirty = true;
            // The match is on name plus ".cs", ignoring case, and on the document's first folder.
            Document doc = Project.Documents.FirstOrDefault(p => p.Name.Equals(name + ".cs", StringComparison.OrdinalIgnoreCase) && p.Folders.FirstOrDefault()?.Equals(folderName, StringComparison.OrdinalIgnoreCase) == true);
            if (doc == null || string.IsNullOrWhiteSpace(doc.GetTextAsync().Result.ToString()))
            {
                string srcText = File.ReadAllText(Path.Combine(Path.Combine(GetAssemblyDirectory(), "Scripting"), defaultName + ".cs"));
                // A plain text Replace changes every occurrence. With defaultName "Base", "public
                // class BaseHelper" also becomes "public class <name>Helper".
                srcText = srcText.Replace("public class " + defaultName, "public class " + name);
                // AddDocument already updates Project because updateProject defaults to true, so
                // this assignment stores the same snapshot.
                Scripting.Project = Scripting.AddDocument(folderName, name + ".cs", srcText).Project;
            }
        }

        /// <summary>
        /// fileName comes without ".cs". The method returns the name actually used: fileName, or a
        /// suffixed name when duplicating. When the document exists and duplicateIfExists is false,
        /// nothing is added, but IsDirty is still set.
        /// </summary>
        public static string AddDocument(string folderName, string fileName, string srcText, bool duplicateIfExists, bool updateProject = true)
        {
            // The "Disabled" sentinel is compared with ordinal case, so "disabled" is added like
            // any other name.
            if (fileName.Equals("Disabled"))
            {
                return fileName;
            }

            Scripting.IsDirty = true;

            var doc = Project.Documents.FirstOrDefault(p => p.Name.Equals(fileName + ".cs", StringComparison.OrdinalIgnoreCase) && p.Folders.FirstOrDefault()?.Equals(folderName, StringComparison.OrdinalIgnoreCase) == true);
            if (doc == null)
            {
                if (!string.IsNullOrEmpty(srcText))
                {
                    // Renames only the first "public class" declaration to fileName, ignoring
                    // case. For example, "public class Template : Base" with fileName "Invoice"
                    // becomes "public class Invoice : Base".
                    srcText = new Regex("public class [a-z0-9_]*", RegexOptions.IgnoreCase).Replace(srcText, "public class " + fileName, 1);
                }
                AddDocument(folderName, fileName + ".cs", srcText, updateProject);
            }
            else if(duplicateIfExists) // Document name can not be duplicate
            {
                // add increment
                int i = 1;
                string tmpName = fileName;

                while (Project.Documents.Any(p => p.Name.Equals(tmpName + ".cs", StringComparison.OrdinalIgnoreCase)))
                {
                    // Post-increment makes _1 the first suffix tried.
                    tmpName = fileName + "_" + (i++).ToString();
                }

                if (!string.IsNullOrEmpty(srcText))
                {
                    srcText = new Regex("public class [a-z0-9_]*", RegexOptions.IgnoreCase).Replace(srcText, "public class " + tmpName, 1);
                }
                // The source class is renamed to the suffixed name, so the class name and the file
                // name stay equal.
                AddDocument(folderName, tmpName + ".cs", srcText, updateProject);

                return tmpName;
            }
            return fileName;
        }

        /// <summary>
        /// When the document exists in the folder, its text is replaced. Otherwise a new document
        /// is added, unless the name is "Disabled".
        /// </summary>
        public static void OverwriteDocument(string folderName, string fileName, string srcText)
        {
            Scripting.IsDirty = true;

            var doc = Project.Documents.FirstOrDefault(p => p.Name.Equals(fileName + ".cs", StringComparison.OrdinalIgnoreCase) && p.Folders.FirstOrDefault()?.Equals(folderName, StringComparison.OrdinalIgnoreCase) == true);
            if (doc != null)
            {
                SourceText sourceText = SourceText.From(srcText, Encoding.UTF8);
                // This assignment is what makes the new text part of the current Project.
                Scripting.Project = doc.WithText(sourceText).Project;
                // With the same old and new name, UpdateDocumentName (in advanced mode) removes
                // the document and adds its text back as a new document with a new DocumentId. The
                // rename itself changes no text.
                Scripting.UpdateDocumentName(fileName, fileName);
            }
            else
            {
                // The sentinel is checked only here, so an existing document named "Disabled" is
                // still overwritten above.
                if (fileName.Equals("Disabled"))
                {
                    return;
                }

                if (!string.IsNullOrEmpty(srcText))
                {
                    srcText = new Regex("public class [a-z0-9_]*", RegexOptions.IgnoreCase).Replace(srcText, "public class " + fileName, 1);
                }
                AddDocument(folderName, fileName + ".cs", srcText);
            }
        }

        /// <summary>
        /// Lists script class names for a folder. Advanced mode takes document names from Project.
        /// Simple mode takes the public types in the loaded dll whose direct base type is the
        /// folder's script base. It returns null when there is no Project, and throws for an
        /// unknown folder in simple mode.
        /// </summary>
        public static List<string> GetClassesFromFolder(string folderName)
        {
            if (Global.IsDesignerModeAdvanced)
            {
                var project = Project;
                if (project == null)
                {
                    return null;
                }

                // Requiring exactly one folder leaves out documents in nested folders.
                var scripts = project.Documents.Where(p => p.Folders.Count == 1 && p.Folders.FirstOrDefault().Equals(folderName, StringComparison.OrdinalIgnoreCase));
                if (scripts == null)
                {
                    return null;
                }

                // Replace removes every ".cs", not only the trailing extension.
                return scripts.Select(q => q.Name.Replace(".cs", "")).ToList();
            }
            else
            {
                var scriptAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.Contains(CECommon.Global.LoadedConfigId.ToString()));

                // Simple mode - get compiled scripts
                System.Type basetype = null;

                // These folder names are matched with exact case, while GetAllMethods lowercases
                // its key.
                switch (folderName)
                {
                    case "ActivityConditions":
                        basetype = typeof(ActivityConditionScriptBase);
                        break;
                    case "FlowConditions":
                        basetype = typeof(FlowConditionScriptBase);
                        break;
                    case "Conversion":
                        basetype = typeof(ConversionScriptBase);
                        break;
                    case "Classification":
                        basetype = typeof(ClassificationScriptBase);
                        break;
                    case "RulePatterns":
                        basetype = typeof(RulePatternScriptBase);
                        break;
                    case "Activities":
                        basetype = typeof(ActivityScriptBase);
                        break;
                    case "Error":
                        basetype = typeof(ActivityErrorScriptBase);
                        break;
                    case "SelectionListClassification":
                        basetype = typeof(SelectionListScriptBase);
                        break;
                    case "Extraction":
                        basetype = typeof(ExtractionScriptBase);
                        break;
                    case "FileImport":
                        basetype = typeof(FileImportScriptBase);
                        break;
                    case "FieldFormatters":
                        basetype = typeof(FieldFormatterScriptBase);
                        break;
                    case "Locators":
                        basetype = typeof(LocatorScriptBase);
                        break;
                    case "Validation":
                        basetype = typeof(ValidationScriptBase);
                        break;
                    case "ZoneSelection":
                        basetype = typeof(ZoneSelectionScriptBase);
                        break;
                    case "ValidationRules":
                        basetype = typeof(ValidationRuleScriptBase);
                        break;
                    case "FileInsertion":
                        basetype = typeof(FileInsertionDownloadScriptBase);
                        break;
                    default:
                        throw new Exception("Unhandled script folder name");
                }
                // The BaseType equality test means a class that inherits the base through an
                // intermediate class is not listed. If no assembly is loaded, the result is an
                // empty list.
                return scriptAssembly?.ExportedTypes.Where(p => p.BaseType == basetype).Select(p => p.Name).ToList() ?? new List<string>() ;

            }
        }

        /// <summary>
        /// Advanced mode checks document file names in every folder. Simple mode checks the public
        /// type names of the loaded dll. Both comparisons ignore case.
        /// </summary>
        public static bool ClassNameExists(string name)
        {
            if (Global.IsDesignerModeAdvanced)
            {
                return Project != null && Project.Documents.Any(p => p.Name.Equals(name + ".cs", StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.Contains(CECommon.Global.LoadedConfigId.ToString())).ExportedTypes.Any(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Checks only that the characters of the name form a valid C# identifier.
        /// </summary>
        public static bool IsValidClassName(string name)
        {
            return SyntaxFacts.IsValidIdentifier(name);
        }

        /// <summary>
        /// Returns false when there is no Project or when the workspace rejects the changes.
        /// IsDirty is left as it is, because it tracks the dll, not the files.
        /// </summary>
        public static bool SaveSolution()
        {
            if (Scripting.Project != null)
            {
                // TryApplyChanges writes the changed documents and the project to disk. It fails
                // if the snapshot's solution no longer derives from the workspace's
                // CurrentSolution.
                var solRes = Scripting.workSpace.TryApplyChanges(Scripting.Project.Solution);
                if (!solRes)
                {
                    return false;
                }
                
                // After a successful apply, the workspace's CurrentSolution becomes the base for
                // later edits.
                Scripting.Project = workSpace.CurrentSolution.Projects.First();
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null on success, the diagnostic messages on failure, and an empty list when no
        /// compilation or assembly name is produced. Callers must tell null apart from an empty
        /// list.
        /// </summary>
        public static List<string> CompileSolution()
        {
            // The assembly name is the config id, so the output is Assemblies/<configId>.dll, the
            // file that simple mode loads.
            var compilation = AddCompilationOptions(Scripting.Project)
                                .WithAssemblyName(CECommon.Global.LoadedConfigId.ToString())
                                .GetCompilationAsync().Result;

            if (compilation != null && !string.IsNullOrEmpty(compilation.AssemblyName))
            {
                using (var msIL = new MemoryStream())
                {
                    // Unlike the in-memory builds, no PDB is emitted here.
                    EmitResult result = compilation.Emit(msIL);
                    if (!result.Success)
                    {
                        // Messages are taken from every diagnostic, warnings included, without
                        // source locations.
                        return result.Diagnostics.Select(p => p.GetMessage()).ToList();
                    }
                    else
                    {
                        var fileName = string.Format("{0}.dll", compilation.AssemblyName);
                        var filePath = Path.Combine(Global.LoadedProjectFolder, "Assemblies", fileName);

                        // A successful build with no edits since the last write, and with the file
                        // present, does not rewrite the dll.
                        if (Scripting.IsDirty || !File.Exists(filePath))
                        {
                            // File.Create overwrites an existing dll. The copy loaded in simple
                            // mode came from bytes, so it does not lock this file.
                            using (FileStream fs = File.Create(filePath))
                            {
                                // Emit leaves the stream position at the end. Without rewinding,
                                // CopyTo would write an empty file.
                                msIL.Seek(0, SeekOrigin.Begin);
                                msIL.CopyTo(fs);
                            }

                            Scripting.IsDirty = false;
                        }
                    }
                    return null;
                }
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Both the script templates (in the Scripting subfolder) and the standard reference dlls
        /// are resolved relative to this directory.
        /// </summary>
        public static string GetAssemblyDirectory()
        {
            string codeBase = Assembly.GetExecutingAssembly().Location;
            return Scripting.GetAssemblyDirectory(codeBase);
        }

        private static string GetAssemblyDirectory(string codeBase)
        {
            return Path.GetDirectoryName(codeBase);
        }

        #region NEW DOCUMENT HANDLING
        /// <summary>
        /// Copies the text of doc into a new document in its first folder, with every "public class
        /// &lt;oldName&gt;" replaced by the new name. The original document remains, and the copy
        /// is added to the static Project, not to doc.Project.
        /// </summary>
        public static void DocumentSaveAs(Document doc, string newName)
        {
            Scripting.IsDirty = true;

            string newScriptText = doc
                .GetTextAsync()
                .Result
                .ToString()
                .Replace("public class " + doc.Name.Replace(".cs", ""), "public class " + newName);

            AddDocument(doc.Folders[0], newName + ".cs", newScriptText);
        }
        /// <summary>
        /// Replaces the current snapshot with the one that holds the edited document. Changes in
        /// Project that are not in that snapshot are lost, and nothing is written to disk until
        /// SaveSolution.
        /// </summary>
        public static void DocumentSave(Document doc)
        {
            Scripting.IsDirty = true;
            Scripting.Project = doc.Project;
        }
        /// <summary>
        /// Returns the named script from the folder. If it is missing or blank and the script is
        /// mandatory, it is created from the default template. It returns null when there is no
        /// Project, and for "Disabled" when no template name is given.
        /// </summary>
        public static Document DocumentLoad(string name, string folderName, string defaultName, bool isScriptMandatory = true, bool updateProject = true)
        {
            if (Project == null)
            {
                return null;
            }

            var doc = Project.Documents.FirstOrDefault(p => p.Name.Equals(name + ".cs", StringComparison.OrdinalIgnoreCase) && p.Folders.FirstOrDefault()?.Equals(folderName, StringComparison.OrdinalIgnoreCase) == true);
            // A document whose text is only whitespace counts as missing. When isScriptMandatory
            // is false, the found document, blank or null, is returned without creating anything.
            if ((doc == null || string.IsNullOrWhiteSpace(doc.GetTextAsync().Result.ToString())) && isScriptMandatory)
            {
                string assemblyPath = GetAssemblyDirectory();
                string scriptingPath = Path.Combine(assemblyPath, "Scripting");
                if (string.IsNullOrEmpty(defaultName))
                {
                    if (name.Equals("Disabled"))
                    {
                        return null;
                    }
                    else if (isScriptMandatory)
                    {
                        throw new Exception(string.Format("Error copying script '{0}' in script solution folder '{1}'. Script cannot be found", name, folderName));
                    }
                    else
                    {
                        return null;
                    }
                }
                // File.ReadAllText throws if the named template does not exist.
                string srcText = File.ReadAllText(Path.Combine(scriptingPath, defaultName + ".cs"));
                srcText = srcText.Replace("public class " + defaultName, "public class " + name);

                // With updateProject false, the new document is not part of Project, and the
                // caller has to hold on to it.
                doc = Scripting.AddDocument(folderName, name + ".cs", srcText, updateProject);
            }

            return doc;
        }

        /// <summary>
        /// Calls DocumentLoad with the script mandatory and Project updated, and drops the result.
        /// </summary>
        public static void DocumentLoadNoReturn(string name, string folderName, string defaultName)
        {
            Scripting.DocumentLoad(name, folderName, defaultName);
        }

        /// <summary>
        /// Removes the first document with that name in any folder, in advanced mode only. IsDirty
        /// is set even when no document matches.
        /// </summary>
        public static void DocumentRemove(string name)
        {
            if (Global.IsDesignerModeAdvanced)
            {
                Scripting.IsDirty = true;
                var doc = Project.Documents.FirstOrDefault(p => p.Name.Equals(name + ".cs", StringComparison.OrdinalIgnoreCase));
                if (doc != null)
                {
                    Scripting.Project = Scripting.Project.RemoveDocument(doc.Id);
                }
            }
        }



        /// <summary>
        /// Renames by removing the document and adding its text again under newName, in its first
        /// folder, with "public class &lt;oldName&gt;" replaced. It does nothing outside advanced
        /// mode or when no document has oldName.
        /// </summary>
        public static void UpdateDocumentName(string oldName, string newName)
        {
            if (Global.IsDesignerModeAdvanced)
            {
                var doc = Project.Documents.FirstOrDefault(p => p.Name.Equals(oldName + ".cs", StringComparison.OrdinalIgnoreCase));
                if (doc != null)
                {
                    Scripting.IsDirty = true;

                    // The old document is removed first. When the name changes, any document already
                    // holding the new name is dropped, so the rename adds no duplicate name. A rename
                    // to the same name drops nothing, as a namesake in another folder is another script.
                    Scripting.Project = Scripting.Project.RemoveDocument(doc.Id);
                    var existingDoc = Scripting.Project.Documents.FirstOrDefault(p => p.Name.Equals(newName + ".cs", StringComparison.OrdinalIgnoreCase));
                    if (existingDoc != null && !newName.Equals(oldName, StringComparison.OrdinalIgnoreCase))
                    {
                        Scripting.Project = Scripting.Project.RemoveDocument(existingDoc.Id);
                    }

                    // doc still belongs to the snapshot from before the removal, so its text can
                    // be read here.
                    string newScriptText = doc
                        .GetTextAsync()
                        .Result
                        .ToString()
                        .Replace("public class " + oldName, "public class " + newName);

                    // AddDocument updates Project by default, so the renamed document becomes part
                    // of the current snapshot.
                    AddDocument(doc.Folders.First(), newName + ".cs", newScriptText);
                }
            }
        }


        /// <summary>
        /// Keeps the text up to the last "}", then appends the given member text and a closing
        /// brace. For example, "class A\n{\n}" with "void M(){}" gives "class A\n{\n", a newline,
        /// "void M(){}", a newline, and "}". Without any "}", Substring throws
        /// ArgumentOutOfRangeException. The returned document is not stored in Project.
        /// </summary>
        public static async Task<Document> AddOverrideMethod(Document doc, string methodName)
        {
            Scripting.IsDirty = true;
            string scriptText = (await doc
                .GetTextAsync()).ToString();

            StringBuilder sb = new StringBuilder();
            sb.Append(scriptText.Substring(0, scriptText.LastIndexOf("}")));
            sb.AppendLine();
            sb.AppendLine(methodName);
            sb.AppendLine("}");

            return doc.WithText(SourceText.From(sb.ToString(), Encoding.UTF8));
        }

        /// <summary>
        /// Loads or creates oldName, then copies it under newName. A missing mandatory script
        /// throws. A missing optional script adds nothing.
        /// </summary>
        public static void DocumentLoadAndSaveAs(string oldName, string folderName, string defaultName, string newName, bool isMandatory = true)
        {
            Scripting.IsDirty = true;
            Document doc = Scripting.DocumentLoad(oldName, folderName, defaultName, isMandatory);
            
            if (doc == null && isMandatory)
            {
                throw new Exception("SaveAs failed: scripting class '" + oldName + "' not found");
            }
            else if(doc != null)
            {
                // The class is renamed from the document's own name, which DocumentLoad has
                // already put in place of the template class name.
                string newScriptText = doc
                    .GetTextAsync()
                    .Result
                    .ToString()
                    .Replace("public class " + doc.Name.Replace(".cs", ""), "public class " + newName);

                AddDocument(doc.Folders[0], newName + ".cs", newScriptText);
            }

        }

        /// <summary>
        /// Returns the script text, or null when DocumentLoad returns no document.
        /// </summary>
        public static string DocumentLoadAndGetText(string name, string folderName, string defaultName, bool isScriptMandatory = true, bool updateProject = true)
        {
            Document doc = Scripting.DocumentLoad(name, folderName, defaultName, isScriptMandatory, updateProject);
            return (doc == null) ? null : doc.GetTextAsync().Result.ToString();
        }


        /// <summary>
        /// Maps each method name to the override signature offered for the folder's script type.
        /// The key is lowercased, and an unknown folder returns an empty dictionary.
        /// </summary>
        public static Dictionary<string,string> GetAllMethods(string folderName)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            switch (folderName.ToLower())
            {
                case "flowconditions":
                    res.Add("CanExecuteActivity", "public override bool CanExecuteActivity(SCProcess batch)");

                    break;
                case "activityconditions":
                    res.Add("CanExecuteDocument", "public override bool CanExecuteDocument(SCDocument document)");
                    break;
                case "activities":
                    res.Add("Execute", "public override bool Execute(SCProcess batch)");
                    break;
                case "error":
                    res.Add("ExecuteOnError", "public override bool ExecuteOnError(SCProcess batch, Dictionary<string, string> properties, string srcActivityName, string srcProfileName, Exception ex, bool isGlobalError)");
                    break;
                case "batchsplitting":
                    res.Add("SplitBatch", "public override List<List<SCDocument>> SplitBatch(SCProcess batch)");
                    break;
                case "classification":
                    res.Add("IsMatch", "public override bool IsMatch(SCDocument doc, string documentType)");
                    break;
                case "conversion":
                    res.Add("Convert", "public override string ConvertFile(string fileName, string newFileName)");
                    break;
                case "fieldformatters":
                    res.Add("FormatField", "public override FieldFormatterResult FormatField(String value)");
                    break;
                case "fileimport":
                    res.Add("ImportFiles", "public override List<SCFileImportBatch> ImportFiles(string folder)");
                    break;
                case "locators":
                    res.Add("Execute", "public override List<SCAlternative> Execute(List<String> targetText, List<SCDocument> files, bool ignorePageRestrictions, String fileCriteria)");
                    break;
                case "rulepatterns":
                    res.Add("IsMatch", "public override bool IsMatch(SCIImportInfo info)");
                    break;
                case "validationrules":
                    res.Add("Validate", "public override ValidationRuleResult Validate(SCDocument document, SCExtractionResult result)");
                    break;
                case "validation":
                    res.Add("ActionButton_Clicked", "public override void ActionButton_Clicked(SCProcess batch, SCDocument document, int mediumIndex, int pageIndex, string buttonName)");
                    res.Add("Batch_Loaded", "public override void Batch_Loaded(SCProcess batch)");
                    res.Add("Batch_Closed", "public override void Batch_Closed(SCProcess batch, SCProcessStates state)");
                    res.Add("Button_Clicked", "public override void Button_Clicked(SCDocument document, string buttonName)");
                    res.Add("ComboBox_BeforeDropDown", "public override void ComboBox_BeforeDropDown(SCDocument document, string comboboxName, List<SCValidationListItem> comboboxItems)");
                    res.Add("Document_AfterReclassified", "public override void Document_AfterReclassified(SCDocument document, string oldType)");
                    res.Add("Document_AfterSplit", "public override void Document_AfterSplit(SCDocument newDocument, SCDocument oldDocument, bool isClear)");
                    res.Add("Document_BeforeReclassified", "public override void Document_BeforeReclassified(SCDocument document, string newType, ref bool cancel)");
                    res.Add("Document_Loaded", "public override void Document_Loaded(SCDocument document)");
                    res.Add("Document_Validated", "public override void Document_Validated(SCDocument document)");
                    res.Add("Field_AfterChanged", "public override void Field_AfterChanged(SCDocument document, SCExtractionResult field)");
                    res.Add("LookupDialog_Closed", "public override void LookupDialog_Closed(SCDocument document, string dialogName, SCLookupResult result)");
                    res.Add("TableCell_AfterChanged", "public override void TableCell_AfterChanged(SCDocument document, SCExtractionResult field, int rowIndex)");
                    break;
                case "zoneselection":
                    res.Add("ActionButton_Clicked", "public override void ActionButton_Clicked(SCProcess batch, SCDocument document, int mediumIndex, int pageIndex, string buttonName)");
                    res.Add("Batch_Loaded", "public override void Batch_Loaded(SCProcess batch)");
                    res.Add("Batch_Closed", "public override void Batch_Closed(SCProcess batch, SCProcessStates state)");
                    res.Add("Document_Loaded", "public override void Document_Loaded(SCDocument document)");
                    res.Add("Document_Validated", "public override void Document_Validated(SCDocument document)");
                    break;
                case "selectionlistclassification":
                    res.Add("Document_AfterClassify", "public override void Document_AfterClassify(SCDocument document, SCSelectionListResult result)");
                    break;
                case "extraction":
                    res.Add("Batch_Loaded", "public override void Batch_Loaded(SCProcess batch)");
                    res.Add("Batch_Closed", "public override void Batch_Closed(SCProcess batch)");
                    res.Add("Document_AfterExtract", "public override void Document_AfterExtract(SCDocument document)");
                    res.Add("Document_BeforeExtract", "public override void Document_BeforeExtract(SCDocument document)");
                    res.Add("Field_AfterExtract", "public override void Field_AfterExtract(SCDocument document, SCExtractionResult result)");
                    break;
            }

            return res;
        }
        #endregion

        #region References
        /// <summary>
        /// Compiles the project to resolve each metadata reference to its assembly symbol. It
        /// records the Display text as the path, the file name without extension as the name, and
        /// the identity version and key token.
        /// </summary>
        public static List<AssemblyInfo> GetAllReferences()
        {
            List<AssemblyInfo> assemblies = new List<AssemblyInfo>();
            Compilation compilation = Scripting.Project.GetCompilationAsync().Result;
            foreach (MetadataReference item in Scripting.Project.MetadataReferences)
            {
                var assembly = compilation.GetAssemblyOrModuleSymbol(item) as IAssemblySymbol;

                AssemblyInfo ai = new AssemblyInfo()
                {
                    Name = Path.GetFileNameWithoutExtension(item.Display),
                    Path = item.Display,
                    Version = assembly.Identity.Version.ToString(),
                    PublicKeyToken = Convert.ToHexStringLower(assembly.Identity.PublicKeyToken.ToArray())
                };

                assemblies.Add(ai);
            }

            return assemblies;
        }

        /// <summary>
        /// Display is compared ignoring case; for file references it holds the path, which is what
        /// AddReference passes. Only the first match is removed, and only from the in-memory
        /// Project.
        /// </summary>
        public static void RemoveReference(string name)
        {
            Scripting.IsDirty = true;
            var item = Scripting.Project.MetadataReferences.FirstOrDefault(p => p.Display.Equals(name, StringComparison.OrdinalIgnoreCase));
            if(item != null) 
            {
                Scripting.Project = Scripting.Project.RemoveMetadataReference(item);
            }
        }

        /// <summary>
        /// Removes any earlier reference with the same path and backs up the project file. It then
        /// saves and writes a Reference item with a HintPath into the project file, and reopens the
        /// solution so the workspace reads it. On failure it restores the backup and reopens.
        /// </summary>
        public static void AddReference(string path)
        {
            Scripting.IsDirty = true;
            // The Assembly image kind marks the file as an assembly, not a netmodule.
            var metadataRef = MetadataReference.CreateFromFile(path).WithProperties(new MetadataReferenceProperties(MetadataImageKind.Assembly));
            Scripting.RemoveReference(path);

            // create backup just in case anything goes wrong in the Add reference process
            string backUpFilePath = Scripting.Project.FilePath + ".bck";
            if (File.Exists(backUpFilePath))
            {
                File.Delete(backUpFilePath);
            }
            // File.Copy throws when the target exists, which is why an old backup is deleted
            // first.
            File.Copy(Scripting.Project.FilePath, backUpFilePath);
            
            try 
            {
                
                // Saving first writes the removal above and any pending edits, so the text read
                // below matches the current state.
                Scripting.SaveSolution();
                Scripting.Project = Scripting.Project.AddMetadataReference(metadataRef);

                // Reads the assembly identity from the file without loading it. A file that is not
                // a .NET assembly throws here, which leads to the restore in the catch.
                var name = AssemblyName.GetAssemblyName(path);
                string projectText = File.ReadAllText(Scripting.Project.FilePath);
                // Replaces "</Project>" with a new ItemGroup followed by the closing tag.
                // SpecificVersion False lets MSBuild accept another version with the same simple
                // name.
                projectText = projectText.Replace("</Project>", "<ItemGroup><Reference Include=\"" + name.Name + "\"><SpecificVersion>False</SpecificVersion><HintPath>" + metadataRef.FilePath + "</HintPath></Reference></ItemGroup>" + Environment.NewLine + "</Project>");
                File.WriteAllText(Scripting.Project.FilePath, projectText);

                // Reopening makes MSBuild evaluate the edited file. The returned solution is not
                // used, and Project is taken from CurrentSolution.
                var sol = Scripting.workSpace.OpenSolutionAsync(Scripting.Project.Solution.FilePath).Result;
                Scripting.Project = Scripting.workSpace.CurrentSolution.Projects.First();

                File.Delete(backUpFilePath);
            }
            catch (Exception ex)
            {
                // The backup exists at this point because it was made before the try, so deleting
                // and moving it restores the file as it was before this call.
                File.Delete(Scripting.Project.FilePath);
                File.Move(backUpFilePath, Scripting.Project.FilePath);
                var sol = Scripting.workSpace.OpenSolutionAsync(Scripting.Project.Solution.FilePath).Result;
                Scripting.Project = Scripting.workSpace.CurrentSolution.Projects.First();

                throw new Exception("Error adding reference '" + path + "' : " + ex.Message);
            }
        }

        /// <summary>
        /// Upgrades the legacy target framework and points the HintPath of each listed standard dll
        /// to this assembly's directory. It uses the same backup, reopen and restore steps as
        /// AddReference.
        /// </summary>
        public static void DefaultReferencePaths()
        {
            Scripting.IsDirty = true;


            // create backup just in case anything goes wrong in the Add reference process
            string backUpFilePath = Scripting.Project.FilePath + ".bck";
            if (File.Exists(backUpFilePath))
            {
                File.Delete(backUpFilePath);
            }
            File.Copy(Scripting.Project.FilePath, backUpFilePath);

            try
            {

               

                Scripting.SaveSolution();

                // The match is made on file names only, compared ignoring case against the text of
                // the hint path.
                List<string> standardDlls = new List<string>()
                {
                    "Aspose.Cells.dll", 
                    "Aspose.Email.dll",
                    "Aspose.Words.dll", 
                    "Aspose.Image.dll",
                    "Aspose.Pdf.dll",
                    "CEScriptObjects.dll",
                    "Microsoft.Data.SqlClient.dll",
                    "Newtonsoft.json.dll",
                    "Telerik.Reporting.dll"                
                };

                string projectText = File.ReadAllText(Scripting.Project.FilePath);
                projectText = UpgradeLegacyScriptingTargetFramework(projectText);
                // For "<HintPath>..\lib\CEScriptObjects.dll</HintPath>", the lookbehind sits after
                // the opening tag name. The match runs from ">" to the next "<", giving
                // ">..\lib\CEScriptObjects.dll<". The match after the closing tag holds no dll
                // name and is left as it is.
                foreach (Match match in Regex.Matches(projectText, "(?<=hintPath)[^<]+[<hintpath]", RegexOptions.IgnoreCase))
                {
                    // The first list entry contained in the match is used.
                    var standardDll = standardDlls.FirstOrDefault(p => match.ToString().Contains(p, StringComparison.OrdinalIgnoreCase));

                    if (standardDll != null)
                    {
                        // Replace changes every copy of the matched text in the file. The example
                        // becomes ">" plus the directory, "\CEScriptObjects.dll" and "<".
                        projectText = projectText.Replace(match.ToString(), ">" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + standardDll + "<");
                    }
                }
                File.WriteAllText(Scripting.Project.FilePath, projectText);
                var sol = Scripting.workSpace.OpenSolutionAsync(Scripting.Project.Solution.FilePath).Result;
                Scripting.Project = Scripting.workSpace.CurrentSolution.Projects.First();
                
                File.Delete(backUpFilePath);
            }
            catch (Exception ex)
            {
                File.Delete(Scripting.Project.FilePath);
                File.Move(backUpFilePath, Scripting.Project.FilePath);
                var sol = Scripting.workSpace.OpenSolutionAsync(Scripting.Project.Solution.FilePath).Result;
                Scripting.Project = Scripting.workSpace.CurrentSolution.Projects.First();

                throw new Exception("Error defaulting reference paths : " + ex.Message);
            }
        }

        /// <summary>
        /// Tries the two usual project locations first. Otherwise it scans the solution file line
        /// by line and returns the first quoted .csproj path that exists, resolved against the
        /// solution's folder. It returns null when nothing is found.
        /// </summary>
        private static string? ResolveScriptingProjectPath(string scriptingFolder, string scriptingSolutionPath)
        {
            string[] knownProjectPaths =
            {
                Path.Combine(scriptingFolder, "BrateriaScripting.csproj"),
                Path.Combine(scriptingFolder, "BrateriaScripting", "BrateriaScripting.csproj")
            };

            string? projectPath = knownProjectPaths.FirstOrDefault(File.Exists);
            if (projectPath != null)
            {
                return projectPath;
            }

            if (!File.Exists(scriptingSolutionPath))
            {
                return null;
            }

            string solutionDirectory = Path.GetDirectoryName(scriptingSolutionPath)!;
            foreach (string line in File.ReadLines(scriptingSolutionPath))
            {
                // On a line such as Project(...) = "X", "X\X.csproj", "{...}", group 1 captures
                // X\X.csproj.
                Match match = Regex.Match(line, "\"([^\"]+\\.csproj)\"", RegexOptions.IgnoreCase, RegexTimeout);
                if (!match.Success)
                {
                    continue;
                }

                projectPath = Path.GetFullPath(Path.Combine(solutionDirectory, match.Groups[1].Value));
                if (File.Exists(projectPath))
                {
                    return projectPath;
                }
            }

            return null;
        }

        private static void EnsureScriptingProjectTargetFramework(string? projectPath)
        {
            // Nothing is done when no project path was found, so opening the solution reports the
            // problem later.
            if (string.IsNullOrWhiteSpace(projectPath) || !File.Exists(projectPath))
            {
                return;
            }

            string projectText = File.ReadAllText(projectPath);
            string updatedProjectText = UpgradeLegacyScriptingTargetFramework(projectText);
            // The file is written only when the text changed, so an up-to-date project file is
            // left untouched.
            if (!updatedProjectText.Equals(projectText, StringComparison.Ordinal))
            {
                File.WriteAllText(projectPath, updatedProjectText);
            }
        }

        /// <summary>
        /// Returns the first TargetFramework element found anywhere, matched by local name ignoring
        /// case. If that is empty, it returns the first entry of TargetFrameworks. Malformed XML
        /// falls back to a regex.
        /// </summary>
        private static string? GetTargetFrameworkFromProjectContent(string projectContent)
        {
            if (string.IsNullOrWhiteSpace(projectContent))
            {
                return null;
            }

            try
            {
                XDocument projectDocument = XDocument.Parse(projectContent);
                XElement? targetFramework = projectDocument
                    .Descendants()
                    .FirstOrDefault(p => p.Name.LocalName.Equals("TargetFramework", StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrWhiteSpace(targetFramework?.Value))
                {
                    return targetFramework.Value.Trim();
                }

                XElement? targetFrameworks = projectDocument
                    .Descendants()
                    .FirstOrDefault(p => p.Name.LocalName.Equals("TargetFrameworks", StringComparison.OrdinalIgnoreCase));
                return GetFirstTargetFramework(targetFrameworks?.Value);
            }
            catch (XmlException)
            {
                // The optional "s" lets this match either tag, but only when the tag has no
                // attributes.
                Match match = Regex.Match(projectContent, "<TargetFrameworks?>([^<]+)</TargetFrameworks?>", RegexOptions.IgnoreCase, RegexTimeout);
                return match.Success ? GetFirstTargetFramework(match.Groups[1].Value) : null;
            }
        }

        /// <summary>
        /// "net8.0; net10.0" gives "net8.0", and null gives null. RemoveEmptyEntries drops empty
        /// pieces from doubled semicolons.
        /// </summary>
        private static string? GetFirstTargetFramework(string? targetFrameworks)
        {
            return targetFrameworks?
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim())
                .FirstOrDefault();
        }

        /// <summary>
        /// Replaces the legacy moniker only inside TargetFramework or TargetFrameworks elements,
        /// ignoring case. "&lt;TargetFramework&gt;net8.0-windows&lt;/TargetFramework&gt;" becomes
        /// "net10.0-windows". Text that is null or only whitespace is returned unchanged.
        /// </summary>
        private static string UpgradeLegacyScriptingTargetFramework(string projectContent)
        {
            if (string.IsNullOrWhiteSpace(projectContent))
            {
                return projectContent;
            }

            return Regex.Replace(
                projectContent,
                "(<TargetFrameworks?\\b[^>]*>)([\\s\\S]*?)(</TargetFrameworks?>)",
                match =>
                {
                    string targetFrameworks = match.Groups[2].Value;
                    targetFrameworks = Regex.Replace(
                        targetFrameworks,
                        Regex.Escape(LegacyScriptingTargetFramework),
                        CurrentScriptingTargetFramework,
                        RegexOptions.IgnoreCase,
                        RegexTimeout);

                    // The tags are put back unchanged around the rewritten content.
                    return match.Groups[1].Value + targetFrameworks + match.Groups[3].Value;
                },
                RegexOptions.IgnoreCase,
                RegexTimeout);
        }

        #endregion

        #region Method Handling
        /// <summary>
        /// Returns the script for the editor, creating it from the template when it is missing, and
        /// updating Project.
        /// </summary>
        public static Document GenerateEditor(string scriptName, string folderName, string defaultScript)
        {
            return Scripting.DocumentLoad(scriptName, folderName, defaultScript, true, true);
        }
        #endregion

    }
}
