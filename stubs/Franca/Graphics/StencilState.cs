// Stand-in for the Franca engine's StencilState and StencilFunc (a plain device part: the state is kept, nothing is masked).
namespace Franca
{
    public enum StencilFunc
    {
        Always,
        Greater,
    }

    /// <summary>A stencil setting; Apply makes it the current one.</summary>
    public class StencilState
    {
        private static StencilState current;

        private readonly bool enabled;
        private readonly bool writesStencil;
        private readonly bool maskWhere;
        private readonly StencilFunc func;
        private readonly int reference;

        private StencilState(bool enabled, bool writesStencil, bool maskWhere, StencilFunc func, int reference)
        {
            this.enabled = enabled;
            this.writesStencil = writesStencil;
            this.maskWhere = maskWhere;
            this.func = func;
            this.reference = reference;
        }

        public static StencilState Disabled { get; } = new StencilState(false, false, false, StencilFunc.Always, 0);

        /// <summary>Drawing writes the value into the stencil buffer.</summary>
        public static StencilState Write(int value)
        {
            return new StencilState(true, true, false, StencilFunc.Always, value);
        }

        /// <summary>Drawing shows only where the stencil passes func against the value.</summary>
        public static StencilState MaskWhereStencil(StencilFunc func, int value)
        {
            return new StencilState(true, false, true, func, value);
        }

        /// <summary>Drawing shows only where the stencil fails func against the value.</summary>
        public static StencilState MaskUnlessStencil(StencilFunc func, int value)
        {
            return new StencilState(true, false, false, func, value);
        }

        public void Apply()
        {
            current = this;
        }
    }
}
