// Stand-in for the Franca engine's Franca.Text.TextFile (written from its callers).
namespace Franca.Text
{
    /// <summary>
    /// The text of a file loaded through <see cref="Franca.File.Load{T}"/>.
    /// </summary>
    public class TextFile
    {
        public TextFile(string contents)
        {
            this.Contents = contents;
        }

        public string Contents { get; }
    }
}
