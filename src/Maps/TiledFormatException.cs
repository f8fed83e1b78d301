/*
 * Exception type with the three usual constructors, adding nothing beyond a message and an
 * optional inner exception.
 */
using System;

namespace RalsaFen.Maps
{
    public class TiledFormatException : Exception
    {
        public TiledFormatException()
        {
        }

        public TiledFormatException(string message) : base(message)
        {
        }

        public TiledFormatException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
