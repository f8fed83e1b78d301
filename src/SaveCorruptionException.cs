/*
 * Exception the load methods throw when save data has the wrong shape, such as a non-object where
 * an object is required; it adds nothing beyond the standard constructors.
 */
using System;
using System.Runtime.Serialization;


namespace RalsaFen
{
    [Serializable]
    public class SaveCorruptionException : Exception
    {
        public SaveCorruptionException() { }
        public SaveCorruptionException(string message) : base(message) { }
        public SaveCorruptionException(string message,Exception inner) : base(message,inner) { }
        protected SaveCorruptionException(
       SerializationInfo info,
       StreamingContext context) : base(info,context)
        { }
    }
}
