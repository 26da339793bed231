/*
 * Test helpers that give each test a fresh copy of the sample project and open it. Copy points
 * Global at a new folder with a new config id in advanced mode. OpenCopy initializes the
 * environment and the solution. Open does both, then sets the default reference paths. Tests that
 * must alter the copy call Copy, edit the files, then call OpenCopy.
 */
using System;
using System.IO;
using CECommon;
using Xunit;

// Scripting keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CEScripting.Tests
{
    // Plays the designer's part, as the example does, on a fresh copy of the sample project.
    public static class ScriptProject
    {
        public static string Copy()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cescripting-tests", Guid.NewGuid().ToString("N"));
            string sample = Path.Combine(AppContext.BaseDirectory, "sample");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(folder, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // CompileSolution writes the DLL here, so the folder must exist.
            Directory.CreateDirectory(Path.Combine(folder, "Assemblies"));

            Global.LoadedProjectFolder = folder;
            // A fresh config id per copy gives each test its own DLL name.
            Global.LoadedConfigId = Guid.NewGuid();
            Global.IsDesignerModeAdvanced = true;
            return folder;
        }

        public static void OpenCopy()
        {
            Scripting scripting = new Scripting();
            scripting.InitializeEnvironment(true);
            scripting.InitializeScriptSolution(true);
        }

        public static string Open()
        {
            string folder = Copy();
            OpenCopy();
            Scripting.DefaultReferencePaths();
            return folder;
        }

        public static string ProjectFile(string folder)
        {
            // The project file sits in the Scripting folder of the copy.
            return Path.Combine(folder, "Scripting", "BrateriaScripting.csproj");
        }

        public static string Text(Microsoft.CodeAnalysis.Document document)
        {
            // Blocks on the asynchronous text read and returns the whole text.
            return document.GetTextAsync().Result.ToString();
        }
    }
}
