using System;
using Xamarin.Forms;

namespace MivoTro
{
    /// <summary>
    /// Helpers for building views in one expression.
    /// </summary>
    public static class FluentExtensions
    {
        // Binds the property to the path on the binding context; returns the element.
        public static T Bind<T>(this T bindable, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null) where T : BindableObject
        {
            // The source is the element's binding context whenever it is set, so this may be
            // called before the context exists.
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter: converter, stringFormat: stringFormat));
            return bindable;
        }

        // Binds IsVisible to the path on the binding context; returns the element.
        public static T BindVisible<T>(this T element, string path, IValueConverter converter = null) where T : VisualElement
        {
            return element.Bind(VisualElement.IsVisibleProperty, path, converter: converter);
        }

        // Stores the element in a variable; returns the element.
        public static T Assign<T>(this T item, out T variable)
        {
            // Keeps a reference to a view built inside a nested expression, as in new
            // Label().Assign(out var title).
            variable = item;
            return item;
        }

        // Runs the action on the element; returns the element.
        public static T Also<T>(this T item, Action<T> assign)
        {
            assign(item);
            return item;
        }
    }
}
