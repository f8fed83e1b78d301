using System;

namespace RalsaFen.Scenes {
	/// <summary>
	/// Read per scene type in StartScene with inherit false, so subclasses do not pick it up.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	sealed class ScenePropertiesAttribute : Attribute {
		public bool ForceDefaultPlayerSprite { get; set; }

		public ScenePropertiesAttribute() { }
	}
}
