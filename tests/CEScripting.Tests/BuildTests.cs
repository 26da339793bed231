/*
 * Tests for checking and building scripts: diagnostics and in-memory builds, writing script files
 * and the DLL, build errors, and references kept in the project file. Each test starts from
 * ScriptProject.Open, so it works on its own copy of the sample project with a fresh config id.
 * Global decides where the DLL is written.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CECommon;
using Microsoft.CodeAnalysis;
using Xunit;

namespace CEScripting.Tests
{
    public class BuildTests
    {
        /// <summary>
        /// The field initializer has no expression, so any build that contains this script reports
        /// a compile error; AddDocument renames the Template class to the file name.
        /// </summary>
        private const string Broken = "public class Template : ActivityScriptBase\n{\n    int count = ;\n}\n";

        /// <summary>
        /// Where CompileSolution writes the DLL: the project's Assemblies folder, under a name made
        /// from the current config id.
        /// </summary>
        private static string DllPath()
        {
            return Path.Combine(Global.LoadedProjectFolder, "Assemblies", Global.LoadedConfigId + ".dll");
        }

        [Fact]
        public void ScriptsAreCheckedAndBuiltInMemory()
        {
            ScriptProject.Open();
            var document = Scripting.GenerateEditor("Invoice", "Activities", "ActivityScript");

            Assert.DoesNotContain(Scripting.GetDiagnosticsAsync(document.Id, default).Result, p => p.Severity == DiagnosticSeverity.Error);
            Assert.NotNull(Scripting.BuildInMemoryAsync(default).Result.CompiledAssembly);
            // Scripts have no namespace, so the built type is found by its plain class name.
            Assert.NotNull(Scripting.GetCompilationAssembly(default).Result.GetType("Invoice"));

            Scripting.AddDocument("Activities", "Broken", Broken, false, true);
            // Invoice itself is unchanged, yet its document id now reports Broken's error, so the
            // diagnostics cover the whole compilation rather than that file alone.
            Assert.Contains(Scripting.GetDiagnosticsAsync(document.Id, default).Result, p => p.Severity == DiagnosticSeverity.Error);
            var result = Scripting.BuildInMemoryAsync(default).Result;
            // With an error, neither byte array is produced, while the diagnostics still carry the
            // error.
            Assert.Null(result.CompiledAssembly);
            Assert.Null(result.CompiledPdbAssembly);
            Assert.Contains(result.Diagnostics, p => p.Severity == DiagnosticSeverity.Error);
        }

        [Fact]
        public void SaveSolutionWritesScriptsAndCompileSolutionWritesTheDll()
        {
            string folder = ScriptProject.Open();
            Scripting.GenerateEditor("Invoice", "Activities", "ActivityScript");

            // SaveSolution writes each script to Scripting, then its folder, then name plus .cs,
            // and lists the file in the project file.
            Assert.True(Scripting.SaveSolution());
            Assert.Contains("public class Invoice", File.ReadAllText(Path.Combine(folder, "Scripting", "Activities", "Invoice.cs")));
            Assert.Contains("Invoice.cs", File.ReadAllText(ScriptProject.ProjectFile(folder)));

            Assert.Null(Scripting.CompileSolution());
            Assert.True(File.Exists(DllPath()));
            // Backdating the DLL and building again with no changes checks that the second build
            // leaves the file untouched.
            DateTime written = new DateTime(2020, 1, 1);
            File.SetLastWriteTime(DllPath(), written);
            Assert.Null(Scripting.CompileSolution());
            Assert.Equal(written, File.GetLastWriteTime(DllPath()));
        }

        [Fact]
        public void ABuildWithAnErrorGivesItsMessagesAndWritesNoDll()
        {
            ScriptProject.Open();
            Scripting.AddDocument("Activities", "Broken", Broken, false, true);

            // The message text is the compiler's own for the empty initializer; with an error no
            // DLL is written at all.
            Assert.Contains(Scripting.CompileSolution(), p => p.Contains("Invalid expression term ';'"));
            Assert.False(File.Exists(DllPath()));
        }

        [Fact]
        public void ReferencesAreListedAddedAndRemoved()
        {
            string folder = ScriptProject.Open();
            string projectFile = ScriptProject.ProjectFile(folder);
            // After Open, the project file references CEScriptObjects through a HintPath in the
            // folder of the Scripting assembly.
            Assert.Contains("<HintPath>" + Path.GetDirectoryName(typeof(Scripting).Assembly.Location) + "\\CEScriptObjects.dll</HintPath>", File.ReadAllText(projectFile));

            var runtime = Scripting.GetAllReferences().First(p => p.Name == "System.Runtime");
            // The listed token must equal the lowercase hex of the token read from the referenced
            // file itself.
            string token = Convert.ToHexStringLower(AssemblyName.GetAssemblyName(runtime.Path).GetPublicKeyToken());
            Assert.Equal(token, runtime.PublicKeyToken);
            Assert.Contains(Scripting.GetAllReferences(), p => p.Name == "CEScriptObjects");

            string xunitAssert = typeof(Assert).Assembly.Location;
            Scripting.AddReference(xunitAssert);
            // AddReference writes a Reference named by the assembly's simple name, with
            // SpecificVersion False and the full path as HintPath.
            Assert.Contains("<Reference Include=\"xunit.assert\"><SpecificVersion>False</SpecificVersion><HintPath>" + xunitAssert + "</HintPath>", File.ReadAllText(projectFile));
            var added = Scripting.GetAllReferences().Single(p => p.Name == "xunit.assert");
            Assert.Equal(typeof(Assert).Assembly.GetName().Version.ToString(), added.Version);

            // RemoveReference takes the file path, not the name.
            Scripting.RemoveReference(added.Path);
            Assert.DoesNotContain(Scripting.GetAllReferences(), p => p.Name == "xunit.assert");
        }

        [Fact]
        public void AFileThatIsNoAssemblyIsNotReferencedAndTheProjectFileStaysAsItWas()
        {
            string folder = ScriptProject.Open();
            string projectFile = ScriptProject.ProjectFile(folder);
            // A text file with a .dll extension, so loading it as an assembly fails.
            string notAssembly = Path.Combine(folder, "notes.dll");
            File.WriteAllText(notAssembly, "not an assembly");
            Scripting.GenerateEditor("Invoice", "Activities", "ActivityScript");
            string before = File.ReadAllText(projectFile);

            // A failed add must leave the project file exactly as before and leave no .bck copy
            // beside it.
            Assert.Throws<Exception>(() => Scripting.AddReference(notAssembly));
            Assert.Equal(before, File.ReadAllText(projectFile));
            Assert.False(File.Exists(projectFile + ".bck"));
        }
    }
}
