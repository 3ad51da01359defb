/*
 * Adds or removes right-side toolbar items, which are passed as untyped objects.
 */
namespace MivoTro.ViewFactory
{
    public interface IToolbarManager
    {
        void AddItemOnRight(object toolbarItem);

        void RemoveItemOnRight(object toolbarItem);
    }
}
