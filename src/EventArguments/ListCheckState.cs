/*
 * Records whether none, some or all list items are checked.
 */
namespace MivoTro.EventArguments
{
    public enum ListCheckState
    {
        None,
        Partial,
        All
    }
}
