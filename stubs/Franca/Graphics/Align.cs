// Stand-in for the Franca engine's text alignments HAlign, VAlign and TextAlign (written from their callers).
namespace Franca
{
    public enum HAlign
    {
        Left,
        Center,
        Centre = Center,
        Right,
    }

    public enum VAlign
    {
        Top,
        Middle,
        Center = Middle,
        Centre = Middle,
        Bottom,
    }

    /// <summary>A horizontal and a vertical alignment together.</summary>
    public struct TextAlign
    {
        public static readonly TextAlign TopLeft = new TextAlign(HAlign.Left, VAlign.Top);
        public static readonly TextAlign Center = new TextAlign(HAlign.Center, VAlign.Middle);

        public TextAlign(HAlign horizontal, VAlign vertical)
        {
            this.Horizontal = horizontal;
        }

        public HAlign Horizontal { get; }
    }
}
