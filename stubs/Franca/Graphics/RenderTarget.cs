// Stand-in for the Franca engine's RenderTarget (a plain device part: a texture that drawing would go to).
namespace Franca
{
    public class RenderTarget : Texture
    {
        public RenderTarget(int width, int height, bool depthStencil = false)
            : base(width, height, false)
        {
        }
    }
}
