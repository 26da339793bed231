/*
 * Tests for script documents in the open project: making them from templates, loading by name,
 * adding, overwriting, renaming, copying, saving, removing, and listing or checking class names. A
 * script's name matches a document named name plus .cs, and its first class takes that name. The
 * tests expect a script named Disabled to be neither loaded nor added.
 */
using System;
using System.Linq;
using Xunit;

namespace CEScripting.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Counts documents with this file name in any folder, so duplicates across folders are
        /// counted too.
        /// </summary>
        private static int Count(string name)
        {
            return Scripting.Project.Documents.Count(p => p.Name == name + ".cs");
        }

        [Fact]
        public void ScriptsAreOpenedOrMadeFromTheirTemplate()
        {
            ScriptProject.Open();

            var document = Scripting.GenerateEditor("Invoice", "Activities", "ActivityScript");
            Assert.Contains("public class Invoice : ActivityScriptBase", ScriptProject.Text(document));
            // Loading by the lowercase name returns the same text, so the name lookup ignores
            // case.
            Assert.Equal(ScriptProject.Text(document), Scripting.DocumentLoadAndGetText("invoice", "Activities", "ActivityScript"));
            Scripting.DocumentLoadNoReturn("Invoice", "Activities", "ActivityScript");
            // Loading an existing script again adds no second document.
            Assert.Equal(1, Count("Invoice"));

            Scripting.AddDocumentDefault("CanRun", "FlowConditions", "FlowConditionScript");
            // A null template loads the script that AddDocumentDefault already made from the
            // FlowConditionScript template.
            Assert.Contains("public class CanRun : FlowConditionScriptBase", ScriptProject.Text(Scripting.DocumentLoad("CanRun", "FlowConditions", null)));
        }

        [Fact]
        public void AMissingScriptWithNoTemplateIsNullWhenDisabledAndAnErrorOtherwise()
        {
            ScriptProject.Open();

            // With a null template, a script that cannot be found gives null; with an empty
            // template name it throws.
            Assert.Null(Scripting.DocumentLoad("Disabled", "Activities", null));
            Assert.Throws<Exception>(() => Scripting.DocumentLoad("Missing", "Activities", ""));
        }

        [Fact]
        public void AddedAndOverwrittenScriptsTakeTheFileNameInTheirFirstClass()
        {
            ScriptProject.Open();

            // Only the first class is renamed, from Template to Invoice; Helper stays as written,
            // and the name used is returned.
            Assert.Equal("Invoice", Scripting.AddDocument("Activities", "Invoice", "public class Template : ActivityScriptBase\n{\n}\npublic class Helper\n{\n}\n", true, true));
            string text = ScriptProject.Text(Scripting.DocumentLoad("Invoice", "Activities", null));
            Assert.Contains("public class Invoice : ActivityScriptBase", text);
            Assert.Contains("public class Helper", text);

            // The three-argument overload adds the text unchanged under the given file name and
            // returns the new Document.
            var raw = Scripting.AddDocument("Error", "Raw.cs", "public class Kept\n{\n}\n");
            Assert.Contains(raw.Id, Scripting.Project.DocumentIds);

            // An Invoice in the Error folder must not be touched by overwriting the Activities
            // one, so two Invoice.cs documents remain.
            Scripting.AddDocument("Error", "Invoice", "public class Invoice\n{\n}\n", false, true);
            Scripting.OverwriteDocument("Activities", "Invoice", "public class Invoice : ActivityScriptBase\n{\n    int count;\n}\n");
            Assert.Contains("int count;", ScriptProject.Text(Scripting.DocumentLoad("Invoice", "Activities", null)));
            Assert.Equal(2, Count("Invoice"));
            // Overwriting a name that does not exist yet creates it and renames its first class to
            // Receipt.
            Scripting.OverwriteDocument("Activities", "Receipt", "public class Template : ActivityScriptBase\n{\n}\n");
            Assert.Contains("public class Receipt", ScriptProject.Text(Scripting.DocumentLoad("Receipt", "Activities", null)));
        }

        [Fact]
        public void ATakenNameIsNumberedWhenDuplicatingAndDisabledAddsNothing()
        {
            ScriptProject.Open();
            string text = "public class Template : ActivityScriptBase\n{\n}\n";

            Assert.Equal("Invoice", Scripting.AddDocument("Activities", "Invoice", text, true, true));
            // With the first flag true, a taken name is numbered: Invoice, then Invoice_1, then
            // Invoice_2, each class renamed to match.
            Assert.Equal("Invoice_1", Scripting.AddDocument("Activities", "Invoice", text, true, true));
            Assert.Equal("Invoice_2", Scripting.AddDocument("Activities", "Invoice", text, true, true));
            Assert.Contains("public class Invoice_2 :", ScriptProject.Text(Scripting.DocumentLoad("Invoice_2", "Activities", null)));
            // With the first flag false, the name stays Invoice and no second Invoice.cs appears.
            Assert.Equal("Invoice", Scripting.AddDocument("Activities", "Invoice", text, false, true));
            Assert.Equal(1, Count("Invoice"));

            int documents = Scripting.Project.Documents.Count();
            // The name comes back, but neither the add nor the overwrite changes the document
            // count.
            Assert.Equal("Disabled", Scripting.AddDocument("Activities", "Disabled", text, true, true));
            Scripting.OverwriteDocument("Activities", "Disabled", text);
            Assert.Equal(documents, Scripting.Project.Documents.Count());
        }

        [Fact]
        public void ScriptsAreRenamedCopiedSavedAndRemoved()
        {
            ScriptProject.Open();
            Scripting.GenerateEditor("Invoice", "Activities", "ActivityScript");

            // Renaming changes both the file name and the class name.
            Scripting.UpdateDocumentName("Invoice", "Receipt");
            Assert.Equal(0, Count("Invoice"));
            var receipt = Scripting.DocumentLoad("Receipt", "Activities", null);
            Assert.Contains("public class Receipt :", ScriptProject.Text(receipt));

            // DocumentSaveAs copies the document under the new name and renames its class;
            // DocumentLoadAndSaveAs finds the source by name first.
            Scripting.DocumentSaveAs(receipt, "Copy");
            Assert.Contains("public class Copy :", ScriptProject.Text(Scripting.DocumentLoad("Copy", "Activities", null)));
            Scripting.DocumentLoadAndSaveAs("Receipt", "Activities", "ActivityScript", "Second");
            Assert.Contains("public class Second :", ScriptProject.Text(Scripting.DocumentLoad("Second", "Activities", null)));

            // DocumentSave stores the changed copy's text as given, with no class renaming, and
            // loading it back returns that text.
            Scripting.DocumentSave(receipt.WithText(Microsoft.CodeAnalysis.Text.SourceText.From("// edited")));
            Assert.Equal("// edited", ScriptProject.Text(Scripting.DocumentLoad("Receipt", "Activities", null, false)));

            Scripting.DocumentRemove("Copy");
            Assert.Equal(0, Count("Copy"));
        }

        [Fact]
        public void ClassesAreListedOneFolderDeepAndChecked()
        {
            ScriptProject.Open();
            Scripting.GenerateEditor("Invoice", "Activities", "ActivityScript");
            Scripting.GenerateEditor("Receipt", "Activities", "ActivityScript");
            Scripting.GenerateEditor("OnError", "Error", "ActivityErrorScript");
            // A document two folders deep, added straight through the workspace API, so the
            // listing below can show that it stays out.
            Scripting.Project = Scripting.Project.AddDocument("Nested.cs", "", new[] { "Activities", "Old" }).Project;

            // Only documents directly inside the folder are listed, and the folder name is matched
            // ignoring case.
            Assert.Equal(new[] { "Invoice", "Receipt" }, Scripting.GetClassesFromFolder("activities").OrderBy(p => p));
            // ClassNameExists ignores case and searches every folder, here finding the Error
            // script.
            Assert.True(Scripting.ClassNameExists("onerror"));
            Assert.False(Scripting.ClassNameExists("Missing"));
            Assert.True(Scripting.IsValidClassName("Invoice_1"));
            // A leading digit is rejected, while an underscore and digits after the first
            // character are accepted.
            Assert.False(Scripting.IsValidClassName("1Invoice"));
        }
    }
}
