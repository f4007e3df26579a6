using System;

namespace Rotor.Interoperability
{
    /// <summary>
    /// Event arguments carrying one value (the sample, task or patient an event is about).
    /// </summary>
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }
}
