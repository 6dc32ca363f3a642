/*
 * Event arguments wrapping one payload of type T, set only through the constructor.
 */
using System;

namespace TouchDesigner.Helper
{
    /// <summary>
    /// MessageHub event args support
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        public T EventData { get; private set; }

        public GenericEventArgs(T EventData)
        {
            this.EventData = EventData;
        }
    }
}
