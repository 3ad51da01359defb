/*
 * Provides a base for view models that raise PropertyChanging and PropertyChanged. Handlers are
 * stored in WeakEvent-derived lists instead of ordinary delegate fields. Each event has a nested
 * Source subclass that adds RaiseEvent, and the fields are typed as Source, so only this class can
 * raise the events while the accessors only add and remove. SetProperty ties this together by
 * raising both events around each real change.
 */
using System.Collections.Generic;
using MivoTro.Utility;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MivoTro.ViewModels
{
    public abstract class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Declared next to PropertyChanged, although the class implements only
        /// INotifyPropertyChanged.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging
        {
            add { _propertyChangingEvent.Add(value); }
            remove { _propertyChangingEvent.Remove(value); }
        }
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChangedEvent.Add(value); }
            remove { _propertyChangedEvent.Remove(value); }
        }
        private class WeakPropertyChangingEvent : WeakEvent
        {
            public void Add(PropertyChangingEventHandler handler)
            {
                InternalAddHandler(handler);
            }
            public void Remove(PropertyChangingEventHandler handler)
            {
                InternalRemoveHandler(handler);
            }
            public class Source : WeakPropertyChangingEvent
            {
                public void RaiseEvent(object sender, PropertyChangingEventArgs args)
                {
                    InternalRaiseEvent(sender, args);
                }
            }
        }
        private class WeakPropertyChangedEvent : WeakEvent
        {
            public void Add(PropertyChangedEventHandler handler)
            {
                InternalAddHandler(handler);
            }
            public void Remove(PropertyChangedEventHandler handler)
            {
                InternalRemoveHandler(handler);
            }
            public class Source : WeakPropertyChangedEvent
            {
                public void RaiseEvent(object sender, PropertyChangedEventArgs args)
                {
                    InternalRaiseEvent(sender, args);
                }
            }
        }

        private WeakPropertyChangingEvent.Source _propertyChangingEvent
            = new WeakPropertyChangingEvent.Source();
        private WeakPropertyChangedEvent.Source _propertyChangedEvent
            = new WeakPropertyChangedEvent.Source();

        /// <summary>
        /// Compares with the type's default equality comparer. An equal value returns false and
        /// raises no events; for example, setting DisplayName to the string it already holds.
        /// Otherwise PropertyChanging fires before the field is written and PropertyChanged after,
        /// and CallerMemberName fills in the calling property's name.
        /// </summary>
        protected bool SetProperty<TU>(ref TU backingStore, TU value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TU>.Default.Equals(backingStore, value))
                return false;

            OnPropertyChanging(propertyName);

            backingStore = value;

            OnPropertyChanged(propertyName);

            return true;
        }

        protected virtual void OnPropertyChanging (string propertyName)
        {
            _propertyChangingEvent.RaiseEvent(this, new PropertyChangingEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            _propertyChangedEvent.RaiseEvent(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
