/*
 * Null tests written as extension calls, such as obj.IsNull(), on any object.
 */
namespace MivoTro.ExtensionMethods
{
    public static class CommonExtensions
    {
        public static bool IsNull(this object obj) => obj == null;

        public static bool IsNotNull(this object obj) => obj != null;
    }
}
