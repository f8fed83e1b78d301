// Stand-in for the Franca engine's SpriteFontManager and ManagerResizeMode (a plain device part: the glyph atlas text would be drawn from).
namespace Franca
{
    public enum ManagerResizeMode
    {
        None,
    }

    /// <summary>Keeps the size and resize mode of the glyph atlas; nothing is drawn into it.</summary>
    public class SpriteFontManager
    {
        private readonly GraphicsDevice graphicsDevice;
        private readonly int width;
        private readonly int height;
        private readonly ManagerResizeMode resizeMode;

        public SpriteFontManager(GraphicsDevice graphicsDevice, int width, int height, bool mipmaps, ManagerResizeMode resizeMode)
        {
            this.graphicsDevice = graphicsDevice;
            this.width = width;
            this.height = height;
            this.resizeMode = resizeMode;
        }
    }
}
