/*
 * Tests for setting up: registering MSBuild and creating the workspace, opening the sample
 * solution and upgrading its target framework, failing on a folder with no solution, and simple
 * mode, where class lists come from the built DLL instead of the source.
 */
using System;
using System.IO;
using CECommon;
using CEScripting.Exceptions;
using Microsoft.Build.Locator;
using Xunit;

namespace CEScripting.Tests
{
    public class EnvironmentTests
    {
        [Fact]
        public void InitializeEnvironmentRegistersMSBuildAndCreatesTheWorkspace()
        {
            // InitializeEnvironment is called on an instance but sets state that is read back
            // through statics.
            new Scripting().InitializeEnvironment(true);

            Assert.True(MSBuildLocator.IsRegistered);
            Assert.True(Scripting.IsWorkSpaceInitialized);
        }

        [Fact]
        public void InitializeScriptSolutionOpensTheProjectUpgradedToNet10()
        {
            string folder = ScriptProject.Copy();

            // Opening without DefaultReferencePaths still lists framework references such as
            // System.Runtime.
            ScriptProject.OpenCopy();

            Assert.Equal("BrateriaScripting", Scripting.Project.Name);
            // Opening rewrites the project's net8.0 target to net10.0.
            Assert.Contains("<TargetFramework>net10.0</TargetFramework>", File.ReadAllText(ScriptProject.ProjectFile(folder)));
            Assert.Contains(Scripting.GetAllReferences(), p => p.Name == "System.Runtime");
        }

        [Fact]
        public void OpeningUpgradesNet8OnlyInsideTargetFrameworksAndLeavesACurrentProjectAlone()
        {
            string projectFile = ScriptProject.ProjectFile(ScriptProject.Copy());
            // A multi-target list plus an unrelated element holding the same text checks that only
            // the TargetFrameworks value is rewritten.
            File.WriteAllText(projectFile, File.ReadAllText(projectFile).Replace(
                "<TargetFramework>net8.0</TargetFramework>",
                "<TargetFrameworks>net8.0;netstandard2.0</TargetFrameworks><Description>net8.0</Description>"));
            // Only the rewrite, made before the solution is opened, is checked here.
            Record.Exception(ScriptProject.OpenCopy);
            string upgraded = File.ReadAllText(projectFile);
            Assert.Contains("<TargetFrameworks>net10.0;netstandard2.0</TargetFrameworks>", upgraded);
            Assert.Contains("<Description>net8.0</Description>", upgraded);

            // A project that already targets net10.0 is not written again, so its backdated write
            // time stays.
            projectFile = ScriptProject.ProjectFile(ScriptProject.Copy());
            File.WriteAllText(projectFile, File.ReadAllText(projectFile).Replace("net8.0", "net10.0"));
            DateTime written = new DateTime(2020, 1, 1);
            File.SetLastWriteTime(projectFile, written);
            ScriptProject.OpenCopy();
            Assert.Equal(written, File.GetLastWriteTime(projectFile));
        }

        [Fact]
        public void AFolderWithNoScriptingSolutionCannotBeOpened()
        {
            ScriptProject.Copy();
            // The Assemblies folder exists but holds no solution, so opening it throws.
            Global.LoadedProjectFolder = Path.Combine(Global.LoadedProjectFolder, "Assemblies");

            Assert.Throws<ScriptEnvironmentException>(ScriptProject.OpenCopy);
        }

        [Fact]
        public void SimpleModeListsTheClassesOfTheBuiltDll()
        {
            ScriptProject.Open();
            Scripting.GenerateEditor("Invoice", "Activities", "ActivityScript");
            // Derived extends Invoice rather than the script base.
            Scripting.AddDocument("Activities", "Derived", "public class Template : Invoice\n{\n}\n", false, true);
            Assert.Null(Scripting.CompileSolution());

            Global.IsDesignerModeAdvanced = false;
            new Scripting().InitializeScriptSolution(false);

            // The DLL listing holds Invoice but not Derived, yet ClassNameExists still finds
            // Derived, ignoring case.
            Assert.Equal(new[] { "Invoice" }, Scripting.GetClassesFromFolder("Activities"));
            Assert.True(Scripting.ClassNameExists("derived"));
            // The loaded assembly's name is the config id.
            Assert.Equal(Global.LoadedConfigId.ToString(), Scripting.GetCompilationAssembly(default).Result.GetName().Name);
        }

        [Fact]
        public void SimpleModeWithNoBuiltDllFails()
        {
            // Copy only, so no DLL has been built and simple mode throws a plain Exception.
            ScriptProject.Copy();
            Global.IsDesignerModeAdvanced = false;

            Exception ex = Assert.Throws<Exception>(() => new Scripting().InitializeScriptSolution(false));
            Assert.StartsWith("Loading scripting assembly in Simple mode failed", ex.Message);
        }
    }
}
