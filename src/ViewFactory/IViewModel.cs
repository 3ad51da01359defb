/*
 * Contract for view models: toolbar visibility, a title, initialization, and two navigation
 * callbacks that take a state object.
 */
namespace MivoTro.ViewFactory
{
    public interface IViewModel
    {
        bool HideToolbar { get; }

        void NavigatingTo(object stateObject);

        void NavigatedTo(object stateObject);

        string GetTitle();

        void Init();
    }
}
