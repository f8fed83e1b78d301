/*
 * Pairs an input handler with the delegate to call for a bound game input.
 */
using Franca;

namespace RalsaFen
{
	public readonly struct BindCallbacks
	{
		public readonly InputHandler Input;
		public readonly GameInputDelegate Handler;

		public BindCallbacks(InputHandler input, GameInputDelegate handler)
		{
			Input = input;
			Handler = handler;
		}
	}
}
