// Stand-in for the Franca engine's Base64 (written from its callers).
using System;

namespace Franca.Text
{
    public static class Base64
    {
        /// <summary>
        /// Decodes base64 text; whitespace in it is ignored.
        /// </summary>
        public static BinaryData Decode(string text)
        {
            return new BinaryData(Convert.FromBase64String(text));
        }
    }
}
