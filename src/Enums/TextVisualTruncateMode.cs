/*
 * Sets where text is truncated. Default is 0 and is therefore the default value.
 */
namespace MivoTro.Enums
{
    public enum TextVisualTruncateMode
    {
        Default,
        End,
        Begin,
        Middle
    }
}
