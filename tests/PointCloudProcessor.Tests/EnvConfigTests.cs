using Quabevel;
using Xunit;

namespace PointCloudProcessor.Tests
{
    public class EnvConfigTests
    {
        [Fact]
        public void OnlyAProductThatTheEnumDefinesIsDefined()
        {
            EnvConfig.SetProduct((EnvConfig.ProductType)7);
            Assert.False(EnvConfig.IsProductDefined());

            EnvConfig.SetProduct(EnvConfig.ProductType.Plugin);
            Assert.True(EnvConfig.IsProductDefined());
        }
    }
}
