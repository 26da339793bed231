/*
 * Tests for override signatures: GetAllMethods maps method names to signatures for a script
 * folder, matching the folder name in any case, and AddOverrideMethod inserts one into a script.
 */
using System;
using CEScripting;
using Xunit;

namespace CEScripting.Tests
{
    public class MethodTests
    {
        [Fact]
        public void GetAllMethodsMatchesTheCategoryInAnyCaseAndKnowsNoOther()
        {
            var methods = Scripting.GetAllMethods("ValIDation");

            // Thirteen signatures for Validation; an unknown folder gives an empty map, not an
            // exception.
            Assert.Equal(13, methods.Count);
            Assert.Equal("public override void Batch_Loaded(SCProcess batch)", methods["Batch_Loaded"]);
            Assert.Equal("public override string ConvertFile(string fileName, string newFileName)", Scripting.GetAllMethods("conversion")["Convert"]);
            Assert.Empty(Scripting.GetAllMethods("NoSuchFolder"));
        }

        [Fact]
        public void AddOverrideMethodInsertsTheSignatureBeforeTheLastBrace()
        {
            ScriptProject.Open();
            var document = Scripting.AddDocument("Activities", "Invoice.cs", "public class Invoice : ActivityScriptBase\n{\n    public int Count { get; set; }\n}\n");
            string signature = Scripting.GetAllMethods("Activities")["Execute"];

            string text = ScriptProject.Text(Scripting.AddOverrideMethod(document, signature).Result);

            // The signature follows a blank line and precedes the final brace, joined with
            // Environment.NewLine while the earlier text keeps its own line breaks.
            Assert.EndsWith("{ get; set; }\n" + Environment.NewLine + signature + Environment.NewLine + "}" + Environment.NewLine, text);
        }
    }
}
