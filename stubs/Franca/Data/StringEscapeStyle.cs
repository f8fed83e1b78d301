// Stand-in for the Franca engine's StringEscapeStyle (written from its callers).
namespace Franca
{
    public enum StringEscapeStyle
    {
        Json,
        JavaScript
    }
}
