namespace RalsaFen
{
    /// <summary>
    /// Messages for the collection classes' errors, looked up by their resource key; an unknown
    /// key is returned as it is.
    /// </summary>
    internal static class ResourceString
    {
        public static string Get(string key)
        {
            switch (key)
            {
                case "InvalidOperation_EnumFailedVersion":
                    return "Collection was modified; enumeration operation may not execute.";
                case "InvalidOperation_EnumOpCantHappen":
                    return "Enumeration has either not started or has already finished.";
                default:
                    return key;
            }
        }
    }
}
