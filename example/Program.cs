/*
 * Runs the designer's steps end to end on a throwaway copy of the bundled sample project. It sets
 * Global before anything touches Scripting, because Scripting reads the folder, config id and mode
 * from there. It then initializes the environment and solution, generates an activity script and
 * prints it, and builds and saves the solution. Finally it switches to simple mode and reopens the
 * solution.
 */
using System;
using System.IO;
using CECommon;
using CEScripting;

namespace Example
{
    // Plays the designer's part: opens a copy of the sample project, makes a script from its
    // template, builds it, then lists it again from the built DLL in simple mode.
    public class Program
    {
        public static void Main()
        {
            // A new GUID folder per run keeps each copy apart, since File.Copy without overwrite
            // throws if a target file already exists.
            string projectFolder = Path.Combine(Path.GetTempPath(), "cescripting-example-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(AppContext.BaseDirectory, "sample"), projectFolder);
            // The build writes its DLL into this folder, named after LoadedConfigId, as the tests'
            // DllPath shows.
            Directory.CreateDirectory(Path.Combine(projectFolder, "Assemblies"));

            Global.LoadedProjectFolder = projectFolder;
            Global.LoadedConfigId = Guid.NewGuid();
            Global.IsDesignerModeAdvanced = true;

            Scripting scripting = new Scripting();
            scripting.InitializeEnvironment(true);
            scripting.InitializeScriptSolution(true);
            Scripting.DefaultReferencePaths();

            var document = Scripting.GenerateEditor("InvoiceActivity", "Activities", "ActivityScript");
            Console.WriteLine(document.GetTextAsync().Result);
            Console.WriteLine("Activities: " + string.Join(", ", Scripting.GetClassesFromFolder("Activities")));

            var errors = Scripting.CompileSolution();
            // CompileSolution returns null on success, or the compiler messages as strings.
            Console.WriteLine(errors == null ? "Build succeeded." : "Build failed:" + Environment.NewLine + string.Join(Environment.NewLine, errors));
            Scripting.SaveSolution();

            Global.IsDesignerModeAdvanced = false;
            // Simple mode reads classes from the built DLL, so this works only after a successful
            // CompileSolution; the tests expect an exception when no DLL exists.
            scripting.InitializeScriptSolution(false);
            Console.WriteLine("Activities in the built DLL: " + string.Join(", ", Scripting.GetClassesFromFolder("Activities")));
        }

        /// <summary>
        /// Recreates the source tree under target, subfolders included; the target must hold none
        /// of these files yet.
        /// </summary>
        private static void CopyFolder(string source, string target)
        {
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string targetFile = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                File.Copy(file, targetFile);
            }
        }
    }
}
