/*
 * Signals a layer-script syntax error and carries the offending token, whose line LSParser reports
 * when it turns the exception into a warning.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaFen.Maps.LayerScript {
    [Serializable]
    public class LSParseException : Exception {

        public LSToken Token { get; protected set; }

        public LSParseException() { }

        public LSParseException(string message) : base(message) { }

        public LSParseException(string message, Exception inner) : base(message, inner) { }

        public LSParseException(LSToken token, string message) : this(message) {
            Token = token;
        }

        protected LSParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
