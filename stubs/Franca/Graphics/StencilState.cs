// Stand-in for the Franca engine's StencilState and StencilFunc (a plain device part: nothing is masked).
namespace Franca
{
    public enum StencilFunc
    {
        Greater,
    }

    /// <summary>A stencil setting that Apply would make the current one.</summary>
    public class StencilState
    {
        public static StencilState Disabled { get; } = new StencilState();

        /// <summary>Drawing writes the value into the stencil buffer.</summary>
        public static StencilState Write(int value)
        {
            return new StencilState();
        }

        /// <summary>Drawing shows only where the stencil passes func against the value.</summary>
        public static StencilState MaskWhereStencil(StencilFunc func, int value)
        {
            return new StencilState();
        }

        /// <summary>Drawing shows only where the stencil fails func against the value.</summary>
        public static StencilState MaskUnlessStencil(StencilFunc func, int value)
        {
            return new StencilState();
        }

        public void Apply()
        {
        }
    }
}
