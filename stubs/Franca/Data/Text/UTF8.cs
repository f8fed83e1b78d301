// Stand-in for the Franca engine's Franca.Text.UTF8 (written from its callers).
using System;

namespace Franca.Text
{
    public static class UTF8
    {
        /// <summary>
        /// Decodes UTF-8 bytes; a leading byte order mark is dropped when stripByteOrderMark is set.
        /// </summary>
        public static string FromBinaryData(BinaryData data, bool stripByteOrderMark)
        {
            var text = System.Text.Encoding.UTF8.GetString(((IBinaryDataDotNet)data).Data);
            return stripByteOrderMark ? text.StripByteOrderMark() : text;
        }
    }
}
