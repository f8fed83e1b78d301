// Stand-in for the Franca engine's IAsset and AssetLoadedHandler (written from their callers).
namespace Franca
{
    public delegate void AssetLoadedHandler(IAsset asset);

    /// <summary>
    /// Content that <see cref="ContentManager"/> loads: Load starts it, FinalizeContent is called
    /// until Loaded is true, and OnLoad fires once it is.
    /// </summary>
    public interface IAsset
    {
        bool Loaded { get; }

        event AssetLoadedHandler OnLoad;

        void Load(ContentManager content, string file, string name, params object[] args);

        void FinalizeContent();
    }
}
