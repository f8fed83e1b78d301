/*
 * Base class for scene actions that take input. Every hook is an empty virtual and every input
 * handler returns false, so subclasses override only what they use and must supply IsActive.
 */
using Franca;

namespace RalsaFen.Scenes {
	public abstract class DefaultSceneActionInput : ISceneActionInput {
		public abstract bool IsActive { get; }

		public virtual void OnStart() { }
		public virtual void OnEnd() { }
		public virtual void Update() { }
		public virtual void Render(SpriteBatch batch) { }
		public virtual void UpdateCamera(GameRenderer renderer) { }

		/// <summary>
		/// Returning false reports the input as unhandled. SceneManager ignores these results and
		/// returns its own Active state instead.
		/// </summary>
		public virtual bool Accept(GameInput e) { return false; }
		public virtual bool AltButton(bool held, GameInput e) { return false; }
		public virtual bool BackButton(GameInput e, bool held) { return false; }
		public virtual bool Cancel(GameInput e) { return false; }
		public virtual bool MenuSpecial(GameInput e) { return false; }
		public virtual bool MainButton(bool held, GameInput e) { return false; }
		public virtual bool Move(InputDirection dir, bool held, GameInput e) { return false; }
		public virtual bool Navigate(InputDirection dir, GameInput e) { return false; }
		public virtual bool OpenUrl(InputDevice device, GameInput e) { return false; }
		public virtual bool SpecialButton(bool held, GameInput e) { return false; }
		public virtual bool StartButton(GameInput e) { return false; }
		public virtual bool KeyPress(KeyPress key) { return false; }
	}
}
