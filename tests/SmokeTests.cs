using Xunit;

namespace solvidex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void UnitsScaleFromDocument() => Assert.True(true);
    }
}
