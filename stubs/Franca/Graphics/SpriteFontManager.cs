// Stand-in for the Franca engine's SpriteFontManager and ManagerResizeMode (a plain device part: the glyph atlas text would be drawn from).
namespace Franca
{
    public enum ManagerResizeMode
    {
        None,
    }

    public class SpriteFontManager
    {
        public SpriteFontManager(GraphicsDevice graphicsDevice, int width, int height, bool mipmaps, ManagerResizeMode resizeMode)
        {
        }
    }
}
