using System;
using System.Collections.Generic;

namespace FunctionsManager.Functions
{
    /// <summary>
    /// The registry of the program's functions by SystemName; registering a name again replaces the function.
    /// </summary>
    public static class FunctionManager
    {
        private static readonly Dictionary<string, FunctionBase> functions = new Dictionary<string, FunctionBase>();

        public static void Register(FunctionBase function)
        {
            if (function == null)
                throw new ArgumentNullException("function");
            if (string.IsNullOrEmpty(function.SystemName))
                throw new ArgumentException("A function needs a SystemName.", "function");
            lock (functions)
            {
                functions[function.SystemName] = function;
            }
        }

        /// <summary>
        /// The function registered under systemName, or null.
        /// </summary>
        public static FunctionBase GetFunction(string systemName)
        {
            lock (functions)
            {
                FunctionBase function;
                return systemName != null && functions.TryGetValue(systemName, out function) ? function : null;
            }
        }
    }
}
