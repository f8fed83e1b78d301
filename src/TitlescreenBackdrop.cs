using System;
using Franca;

namespace RalsaFen
{
	/// <summary>
	/// The title art drawn over the title background: the guys, Akko and Kiri, Yuzu and the logo,
	/// each a full-screen layer. Before the menu opens they stand in place; on the main menu they
	/// slide right to leave room for it; in the other menus the characters drop out of view and
	/// the logo fades.
	/// </summary>
	public class TitlescreenBackdrop
	{
		private enum Pose { Start, Root, InMenus }

		/// <summary>
		/// Per layer and pose: offset as a fraction of the screen size (x, y) and opacity.
		/// </summary>
		private static readonly AssetType[] layers =
		{
			AssetType.TitlescreenGuys, AssetType.TitlescreenAkkoKiri, AssetType.TitlescreenYuzu, AssetType.TitlescreenLogo,
		};
		private static readonly Vector3[,] poses =
		{
			{ new Vector3(0, 0, 1), new Vector3(0.15, 0, 1), new Vector3(0.15, 1, 1) },
			{ new Vector3(0, 0, 1), new Vector3(0.2, 0, 1), new Vector3(0.2, 1, 1) },
			{ new Vector3(0, 0, 1), new Vector3(0.25, 0, 1), new Vector3(0.25, 1, 1) },
			{ new Vector3(0, 0, 1), new Vector3(0.25, -0.05, 1), new Vector3(0.25, -0.05, 0) },
		};

		/// <summary>
		/// How fast the layers close in on their pose: the remaining distance shrinks by this
		/// rate per second, exponentially.
		/// </summary>
		private const double Speed = 6;

		private readonly Vector3[] current = new Vector3[layers.Length];
		private Pose pose = Pose.Start;

		public TitlescreenBackdrop()
		{
			for (int i = 0; i < layers.Length; i++)
				current[i] = poses[i, (int)Pose.Start];
		}

		public void AnimateToStart() => pose = Pose.Start;
		public void AnimateToRoot() => pose = Pose.Root;
		public void AnimateToInMenus() => pose = Pose.InMenus;

		public void Update()
		{
			double t = 1 - Math.Exp(-Speed * Time.RealElapsed.TotalSeconds);
			for (int i = 0; i < layers.Length; i++)
				current[i] = Vector3.Lerp(current[i], poses[i, (int)pose], t);
		}

		public void Render(SpriteBatch batch, Rectangle rect, double alpha)
		{
			for (int i = 0; i < layers.Length; i++)
			{
				if (!Assets.Has<Texture>(layers[i]))
					continue;
				Vector3 p = current[i];
				var dest = new Rectangle(rect.X + Calc.Round(p.X * rect.Width), rect.Y + Calc.Round(p.Y * rect.Height), rect.Width, rect.Height);
				batch.Draw(Assets.Get<Texture>(layers[i]), dest, Color.White * (alpha * p.Z));
			}
		}
	}
}
