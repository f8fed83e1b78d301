// Stand-in for the Franca engine's HdrColors (written from its callers).
namespace Franca
{
    /// <summary>Four corner colours: top left, top right, bottom left, bottom right.</summary>
    public struct HdrColors
    {
        public HdrColor TopLeft;
        public HdrColor TopRight;
        public HdrColor BottomLeft;
        public HdrColor BottomRight;

        public static readonly HdrColors White = new HdrColors(Color.White, Color.White, Color.White, Color.White);

        public HdrColors(HdrColor topLeft, HdrColor topRight, HdrColor bottomLeft, HdrColor bottomRight)
        {
            this.TopLeft = topLeft;
            this.TopRight = topRight;
            this.BottomLeft = bottomLeft;
            this.BottomRight = bottomRight;
        }

        public static implicit operator HdrColors(Color c) => new HdrColors(c, c, c, c);
    }
}
