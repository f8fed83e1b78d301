// Stand-in for the Franca engine's CenterOptions (written from its callers).
namespace Franca
{
    /// <summary>Where <see cref="Calc.Center"/> places a length inside a span.</summary>
    public enum CenterOptions
    {
        /// <summary>Centred, an odd leftover pixel going after.</summary>
        TowardsStart,
        /// <summary>Centred, an odd leftover pixel going before.</summary>
        TowardsEnd,
        /// <summary>At the start of the span.</summary>
        Start,
        /// <summary>At the end of the span.</summary>
        Finish,
        /// <summary>Centred in a span that lies above the middle; rounds towards the start.</summary>
        AboveCenter,
        /// <summary>Centred in a span that lies below the middle; rounds towards the end.</summary>
        BelowCenter,
    }
}
