using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MivoTro.Utility
{
    /// <summary>
    /// An event whose handlers are held weakly: a subscriber that is no longer referenced elsewhere
    /// is collected and silently dropped. Handlers of compiler-generated closures are held strongly,
    /// since nothing else would keep them alive.
    /// </summary>
    public abstract class WeakEvent
    {
        private class Subscription
        {
            public WeakReference Target;
            public object StrongTarget;
            public MethodInfo Method;
            public bool IsStatic;

            public bool TryGetTarget(out object target)
            {
                target = StrongTarget ?? Target?.Target;
                return IsStatic || target != null;
            }
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public int HandlerCount
        {
            get
            {
                lock (_subscriptions)
                {
                    _subscriptions.RemoveAll(s => !s.TryGetTarget(out _));
                    return _subscriptions.Count;
                }
            }
        }

        protected void InternalAddHandler(Delegate handler)
        {
            if (handler == null)
                return;

            lock (_subscriptions)
            {
                foreach (var single in handler.GetInvocationList())
                {
                    var target = single.Target;
                    var isClosure = target != null && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false);
                    _subscriptions.Add(new Subscription
                    {
                        Method = single.Method,
                        IsStatic = target == null,
                        StrongTarget = isClosure ? target : null,
                        Target = target != null && !isClosure ? new WeakReference(target) : null
                    });
                }
            }
        }

        protected void InternalRemoveHandler(Delegate handler)
        {
            if (handler == null)
                return;

            lock (_subscriptions)
            {
                foreach (var single in handler.GetInvocationList())
                {
                    var index = _subscriptions.FindLastIndex(s =>
                        s.Method == single.Method && s.TryGetTarget(out var target) && ReferenceEquals(target, single.Target));
                    if (index >= 0)
                        _subscriptions.RemoveAt(index);
                }
            }
        }

        protected void InternalRaiseEvent(object sender, EventArgs args)
        {
            List<Tuple<object, MethodInfo>> alive;
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => !s.TryGetTarget(out _));
                alive = _subscriptions
                    .Select(s => { s.TryGetTarget(out var target); return Tuple.Create(target, s.Method); })
                    .ToList();
            }

            foreach (var handler in alive)
            {
                handler.Item2.Invoke(handler.Item1, BindingFlags.DoNotWrapExceptions, null, new[] { sender, args }, null);
            }
        }
    }

    /// <summary>
    /// A weak event of <see cref="EventHandler{TEventArgs}"/>; its owner keeps a <see cref="Source"/> to raise it.
    /// </summary>
    public class WeakEvent<TEventArgs> : WeakEvent where TEventArgs : EventArgs
    {
        public void Add(EventHandler<TEventArgs> handler)
        {
            InternalAddHandler(handler);
        }

        public void Remove(EventHandler<TEventArgs> handler)
        {
            InternalRemoveHandler(handler);
        }

        public class Source : WeakEvent<TEventArgs>
        {
            public void RaiseEvent(object sender, TEventArgs args)
            {
                InternalRaiseEvent(sender, args);
            }
        }
    }
}
