using Rotor.Localization;
using Xunit;

namespace Rotor.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void DesignerProperty_ReadsItsTextFromTheEmbeddedResource()
        {
            Assert.Equal("Вход", LoginRes.EnterWord);
        }
    }
}
