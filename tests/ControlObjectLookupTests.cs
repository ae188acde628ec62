using Xunit;
using ZenreZo;

namespace Tests
{
    public class ControlObjectLookupTests
    {
        [Fact]
        public void LookupTextShowsTheTextGiven()
        {
            Control_ObjectLookup lookup = new Control_ObjectLookup();
            lookup.LookupText = "Smith";
            Assert.Equal("Smith", lookup.LookupText);
        }
    }
}
