using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Utilities.MVVM
{
    /// <summary>
    /// Identifies one event in an EventSet (compared by reference).
    /// </summary>
    public sealed class EventKey
    {
    }

    /// <summary>
    /// Handlers of many events kept by key; safe to use from several threads. Handlers run on the raising thread.
    /// </summary>
    public class EventSet
    {
        private readonly Dictionary<EventKey, Delegate> handlers = new Dictionary<EventKey, Delegate>();

        public void Add(EventKey key, Delegate handler)
        {
            lock (handlers)
            {
                Delegate current;
                handlers.TryGetValue(key, out current);
                handlers[key] = Delegate.Combine(current, handler);
            }
        }

        public void Remove(EventKey key, Delegate handler)
        {
            lock (handlers)
            {
                Delegate current;
                if (!handlers.TryGetValue(key, out current))
                    return;
                current = Delegate.Remove(current, handler);
                if (current == null)
                    handlers.Remove(key);
                else
                    handlers[key] = current;
            }
        }

        public void Raise(EventKey key, object sender, EventArgs e)
        {
            Delegate current;
            lock (handlers)
            {
                handlers.TryGetValue(key, out current);
            }
            if (current == null)
                return;
            try
            {
                current.DynamicInvoke(sender, e);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
            }
        }
    }

    /// <summary>
    /// Base of an events hub: derived classes declare events whose accessors go through EventSet.
    /// </summary>
    public class InterEventsManager
    {
        private readonly EventSet eventSet = new EventSet();

        protected EventSet EventSet
        {
            get { return eventSet; }
        }
    }
}
