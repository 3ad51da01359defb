/*
 * Two navigation choices. SetOnNewStack is 0 and is therefore the default value.
 */
namespace MivoTro.Enums
{
    public enum MenuNavigationOptionEnum
    {
        SetOnNewStack,
        PushToStack
    }
}
