// Stand-in for Steamworks.NET's Callback<T> (written from its callers).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// A handler registered for one kind of result; it runs from SteamAPI.RunCallbacks.
    /// </summary>
    public sealed class Callback<T>
    {
        private static readonly List<Callback<T>> registered = new List<Callback<T>>();

        private readonly Action<T> func;

        private Callback(Action<T> func)
        {
            this.func = func;
        }

        public static Callback<T> Create(Action<T> func)
        {
            Callback<T> callback = new Callback<T>(func);
            registered.Add(callback);
            return callback;
        }

        internal static void Dispatch(T result)
        {
            foreach (Callback<T> callback in registered.ToArray())
            {
                callback.func(result);
            }
        }
    }
}
