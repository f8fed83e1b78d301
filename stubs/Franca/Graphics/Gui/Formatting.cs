// Stand-in for the Franca engine's Formatting (written from its callers).
namespace Franca.Gui
{
    /// <summary>How a text is set: its size, style and whether it wraps.</summary>
    public class Formatting
    {
        private readonly bool wordWrap;
        private bool bold;
        private bool italic;
        private bool shadow;
        private bool stroke;
        private Color? color;

        public Formatting(bool wordWrap)
        {
            this.wordWrap = wordWrap;
        }

        /// <summary>The scale of the font.</summary>
        internal double Size { get; private set; } = 1;

        public void SetParams(double size, bool bold, bool italic, bool shadow, bool stroke, Color? color)
        {
            this.Size = size;
            this.bold = bold;
            this.italic = italic;
            this.shadow = shadow;
            this.stroke = stroke;
            this.color = color;
        }
    }
}
