using System;
using Franca;
using RalsaFen.GUI;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// Menu key repeat (src/GUI/KeyRepeat.cs over src/GameInput.cs and src/Time.cs), enum name
    /// lookup (src/EnumStringCache.cs) and direction rules (src/InputDirectionExtensions.cs).
    /// KeyRepeat reads the global Time.Real, so its tests stay in this one class.
    /// </summary>
    public class InputRulesTests
    {
        static readonly TimeSpan Frame = TimeSpan.FromSeconds(0.05);

        readonly KeyboardButton key = new KeyboardButton(Key.Down);

        GameInput Input => new GameInput(InputDevice.Keyboard, null, null, this.key, null, false, 0);

        /// <summary>Moves one frame on and sets whether the key is down this frame.</summary>
        void Frame_(bool down)
        {
            Time.Update(Frame, Frame);
            this.key.LastState = this.key.State;
            this.key.State = down ? KeyState.Pressed : KeyState.Up;
        }

        /// <summary>Runs frames with the key held and returns on which of them the repeat fired.</summary>
        string Hold(KeyRepeat repeat, int frames)
        {
            var fired = "";
            for (int i = 0; i < frames; i++)
            {
                this.Frame_(true);
                fired += repeat.TryInput(this.Input) ? "x" : ".";
            }
            return fired;
        }

        [Fact]
        public void AHeldKeyFiresAtOnceThenAfterTheDelayThenAtTheRate()
        {
            var repeat = new KeyRepeat();

            // frame 1 is the press; 0.5 s later (frame 11) the first repeat; then every 0.1 s
            Assert.Equal("x.........x.x.x", this.Hold(repeat, 15));
            Assert.True(repeat.LastResult);
        }

        [Fact]
        public void APressAfterReleaseOrStopFiresAtOnce()
        {
            var repeat = new KeyRepeat();
            Assert.Equal("x..", this.Hold(repeat, 3));

            this.Frame_(false);
            Assert.False(repeat.TryInput(this.Input));
            Assert.Equal("x..", this.Hold(repeat, 3));

            // Container stops the repeat when the direction is let go between its own polls
            repeat.Stop();
            Assert.False(repeat.LastResult);
            Assert.Equal("x..", this.Hold(repeat, 3));
        }

        [Fact]
        public void EnumNamesMatchByCaseOnlyWhenAskedAndFallBackOtherwise()
        {
            Assert.Equal(InputDirection.Left, EnumStringCache<InputDirection>.FromStringCached("Left", InputDirection.None, false));
            Assert.Equal(InputDirection.None, EnumStringCache<InputDirection>.FromStringCached("left", InputDirection.None, false));
            Assert.Equal(InputDirection.Left, EnumStringCache<InputDirection>.FromStringCached("left", InputDirection.None, true));
            Assert.Equal(InputDirection.Up, EnumStringCache<InputDirection>.FromStringCached("sideways", InputDirection.Up, true));
            Assert.Equal(4, EnumStringCache<InputDirection>.IntFromStringCached("DOWN", -1, true));
            Assert.Equal(-1, EnumStringCache<InputDirection>.IntFromStringCached("DOWN", -1, false));
            Assert.Equal("Right", EnumStringCache<InputDirection>.ToStringCached(InputDirection.Right, 3));
            Assert.Equal("42", EnumStringCache<InputDirection>.ToStringCached((InputDirection)42, 42));
        }

        [Fact]
        public void OnlyTheFourCardinalPairsAreOpposites()
        {
            Assert.True(InputDirection.Left.IsOppositeFrom(InputDirection.Right));
            Assert.True(InputDirection.Down.IsOppositeFrom(InputDirection.Up));
            Assert.False(InputDirection.Left.IsOppositeFrom(InputDirection.Up));
            Assert.False(InputDirection.None.IsOppositeFrom(InputDirection.None));
            Assert.Equal(InputDirection.Up, InputDirection.Down.MakeOpposite());
            Assert.Equal(InputDirection.None, InputDirection.None.MakeOpposite());

            var both = InputDirection.Left.ToAggregate() | InputDirection.Up.ToAggregate();
            Assert.True(both.Left() && both.Up() && both.LeftRight());
            Assert.False(both.Right() || both.Down());
            Assert.Equal(AggregateMovement.None, InputDirection.None.ToAggregate());
        }
    }
}
