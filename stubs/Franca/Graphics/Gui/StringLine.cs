// Stand-in for the Franca engine's StringLine (written from its callers).
namespace Franca.Gui
{
    /// <summary>One laid-out line of a string: where it starts in the string, its text and width.</summary>
    public class StringLine
    {
        internal StringLine(int index, string value, double width)
        {
            this.Index = index;
            this.Value = value;
            this.Width = width;
        }

        /// <summary>The index in the whole string of the line's first character.</summary>
        public int Index { get; }

        public string Value { get; }

        /// <summary>The width at size 1.</summary>
        internal double Width { get; }
    }
}
