/*
 * Exception type with the three usual constructors, adding nothing beyond a message and an
 * optional inner exception of its own.
 */
using System;

namespace RalsaFen.Maps
{
    public class TiledVersionException : Exception
    {
        public TiledVersionException()
        {
        }

        public TiledVersionException(string message) : base(message)
        {
        }

        public TiledVersionException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
