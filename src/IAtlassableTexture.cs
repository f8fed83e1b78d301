/*
 * Something whose texture is a settable SubTexture, so it can be placed in an atlas.
 */
using Franca;

namespace RalsaFen;

public interface IAtlassableTexture
{
    SubTexture Texture { get; set; }
}
