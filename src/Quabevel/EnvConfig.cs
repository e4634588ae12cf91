using System;

namespace Quabevel
{
    /// <summary>
    /// The product that started the converter, set by the /P switch.
    /// </summary>
    public static class EnvConfig
    {
        public enum ProductType
        {
            Viewer = 0,
            Plugin = 1
        }

        private static ProductType? _product;

        public static ProductType Product => _product ?? ProductType.Viewer;

        /// <summary>
        /// Name of the program the product runs inside.
        /// </summary>
        public static string ProductHost => Product == ProductType.Plugin ? "your CAD application" : "the viewer";

        public static void SetProduct(ProductType product)
        {
            _product = product;
        }

        /// <summary>
        /// True only after SetProduct with a value that the enum defines.
        /// </summary>
        public static bool IsProductDefined()
        {
            return _product.HasValue && Enum.IsDefined(_product.Value);
        }
    }
}
