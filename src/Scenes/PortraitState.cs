/*
 * Immutable holder for one portrait subtexture, set once through the constructor.
 */
using Franca;
using RalsaFen.Sprites;
using Point = Franca.Point;
using Vector2 = Franca.Vector2;

namespace RalsaFen.Scenes {
	public readonly struct PortraitState {
		public readonly SubTexture Texture;
		
		public PortraitState(SubTexture texture) {
			Texture = texture;
		}
	}
}
