// Stand-in for the Franca engine's Formatting (written from its callers).
namespace Franca.Gui
{
    /// <summary>How a text is set: its size, style and whether it wraps.</summary>
    public class Formatting
    {
        public Formatting(bool wordWrap)
        {
        }

        /// <summary>The scale of the font.</summary>
        internal double Size { get; private set; } = 1;

        public void SetParams(double size, bool bold, bool italic, bool shadow, bool stroke, Color? color)
        {
            this.Size = size;
        }
    }
}
