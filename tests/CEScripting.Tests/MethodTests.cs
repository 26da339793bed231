using System.Linq;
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

            Assert.Equal(13, methods.Count);
            Assert.Equal("public override void Batch_Loaded(SCProcess batch)", methods["Batch_Loaded"]);
            Assert.Equal("public override string ConvertFile(string fileName, string newFileName)", Scripting.GetAllMethods("conversion")["Convert"]);
            Assert.Empty(Scripting.GetAllMethods("NoSuchFolder"));
        }
    }
}
