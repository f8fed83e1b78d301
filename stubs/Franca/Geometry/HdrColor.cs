// Stand-in for the Franca engine's HdrColor (written from its callers).
namespace Franca
{
    /// <summary>A colour with double channels, 1.0 being full intensity.</summary>
    public struct HdrColor
    {
        public double R;
        public double G;
        public double B;
        public double A;

        public HdrColor(double r, double g, double b, double a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        public static implicit operator HdrColor(Color c) => new HdrColor(c.R / 255.0, c.G / 255.0, c.B / 255.0, c.A / 255.0);
    }
}
