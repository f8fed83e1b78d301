using System;
using Franca;

namespace RalsaFen.NTSC
{
	/// <summary>
	/// Draws the NTSC passes: each pass draws one texture over the whole of a render target
	/// through an effect. Parameters set inside the using block of BeginDrawQuad apply to the
	/// pass, which is drawn when the block ends.
	/// </summary>
	internal class RenderHelper
	{
		private readonly GraphicsDevice device;
		private readonly SpriteBatch batch;

		public RenderHelper(GraphicsDevice device, SpriteBatch batch)
		{
			this.device = device;
			this.batch = batch;
		}

		public RenderTarget CreateRenderTarget(int width, int height)
		{
			return new RenderTarget(width, height);
		}

		public IDisposable BeginDrawQuad(RenderTarget target, Texture texture, Effect effect, string pass, TextureFilter filter)
		{
			effect.CurrentPass = pass;
			return new Quad(this, target, texture, effect, filter);
		}

		/// <summary>
		/// Draws to the current target (the screen when none is set) over the given frame.
		/// </summary>
		public void DrawToScreen(Texture texture, Effect effect, Rectangle frame, Color color)
		{
			batch.Begin(BatchSortMode.Deferred, TextureFilter.Linear, TextureWrap.Clamp, effect);
			batch.Draw(texture, frame, color);
			batch.End();
		}

		private sealed class Quad : IDisposable
		{
			private readonly RenderHelper helper;
			private readonly RenderTarget target;
			private readonly Texture texture;
			private readonly Effect effect;
			private readonly TextureFilter filter;

			public Quad(RenderHelper helper, RenderTarget target, Texture texture, Effect effect, TextureFilter filter)
			{
				this.helper = helper;
				this.target = target;
				this.texture = texture;
				this.effect = effect;
				this.filter = filter;
			}

			public void Dispose()
			{
				using (helper.device.SetRenderTarget(target, true))
				{
					helper.batch.Begin(BatchSortMode.Deferred, filter, TextureWrap.Clamp, effect);
					helper.batch.Draw(texture, new Rectangle(0, 0, target.Width, target.Height), Color.White);
					helper.batch.End();
				}
			}
		}
	}
}
