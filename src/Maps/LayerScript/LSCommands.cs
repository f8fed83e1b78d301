/*
 * Defines the commands a layer script runs: an abstract base that every command derives from, a
 * move command that tweens its layer's offset, and an error placeholder. Start prepares a command
 * and Run advances it, returning true once it is done. For moves, Start evaluates the target and
 * stores the tween endpoints in state.CmdTween, which Run then reads, so Start must come first.
 * Both evaluate the command's expressions against the script, function and runtime passed in, and
 * a move's target is clamped to the optional bounds of state.Parent.
 */
using System;
using System.Linq;
using Franca;
using Franca.Easing;

namespace RalsaFen.Maps.LayerScript {
    public abstract class LSCommand {

        #region Constructors and Properties

        public LSCommand(LSToken token) {
            Token = token;
        }

        /// <summary>
        /// The token that began the command; its Type selects the move variant, and the parser
        /// reports its Line in warnings.
        /// </summary>
        public LSToken Token { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Clamps each axis separately to the layer's optional bounds; an axis whose bounds are
        /// both null is returned unchanged.
        /// </summary>
        public static Vector2 Clamp(Vector2 v, MapLayer layer) {
            return new Vector2(Clamp(v.X, layer.MinX, layer.MaxX), Clamp(v.Y, layer.MinY, layer.MaxY));
        }

        /// <summary>
        /// Null bounds are skipped. The lower bound is applied before the upper, so if min exceeds
        /// max the result is max: v=5, min=10, max=8 gives 10 and then 8.
        /// </summary>
        public static double Clamp(double v, double? min, double? max) {
            if (min != null)
                v = Math.Max(v, min.Value);
            if (max != null)
                v = Math.Min(v, max.Value);
            return v;
        }

        /// <summary>
        /// Called before Run to evaluate a command's inputs; LSCmdMove fixes its start and end
        /// points here.
        /// </summary>
        public abstract void Start(LSScript script, LSFunc func, LSRuntime state);
        /// <summary>
        /// Runs the command.
        /// </summary>
        /// <returns>true: The command is complete and should be discarded.</returns>
        public abstract bool Run(LSScript script, LSFunc func, LSRuntime state);

        #endregion
    }

    public class LSCmdMove : LSCommand {
        #region Constructors and Properties

        /// <summary>
        /// Duration in seconds, evaluated again on every Run rather than once.
        /// </summary>
        public LSExp Time;
        public LSTokenType EaseType;
        public LSTokenType EaseInOut;
        /// <summary>
        /// Chosen by GetEase from EaseType and EaseInOut in the constructors only, so changing
        /// those fields later does not change Ease; null means linear motion.
        /// </summary>
        public EasingFormula Ease;
        /// <summary>
        /// For direction commands these are built from amount: Up yields a negative Y and Right a
        /// positive X.
        /// </summary>
        public LSExp X;
        public LSExp Y;

        /// <summary>
        /// Kept only so ToString can print the direction form; it is null for commands built from
        /// explicit x and y.
        /// </summary>
        private LSExp amount;

        /// <summary>
        /// Turns a direction keyword into X and Y expressions by negating amount where needed;
        /// diagonals use the full amount on both axes, so upleft 4 moves by (-4, -4).
        /// </summary>
        public LSCmdMove(LSToken token, LSExp amount, LSExp time, LSTokenType ease, LSTokenType easeInOut) : base(token) {
            Time = time;
            EaseType = ease;
            EaseInOut = easeInOut;
            Ease = GetEase();

            this.amount = amount;
            switch (token.Type) {
                case LSTokenType.Up:
                    X = new LSExpValue(0);
                    Y = new LSExpUnary("-", amount);
                    break;
                case LSTokenType.Down:
                    X = new LSExpValue(0);
                    Y = amount;
                    break;
                case LSTokenType.Left:
                    X = new LSExpUnary("-", amount);
                    Y = new LSExpValue(0);
                    break;
                case LSTokenType.Right:
                    X = amount;
                    Y = new LSExpValue(0);
                    break;
                case LSTokenType.UpLeft:
                    X = new LSExpUnary("-", amount);
                    Y = new LSExpUnary("-", amount);
                    break;
                case LSTokenType.UpRight:
                    X = amount;
                    Y = new LSExpUnary("-", amount);
                    break;
                case LSTokenType.DownLeft:
                    X = new LSExpUnary("-", amount);
                    Y = amount;
                    break;
                case LSTokenType.DownRight:
                    X = amount;
                    Y = amount;
                    break;
                default:
                    X = new LSExpUnary("-", amount);
                    Y = new LSExpValue(0);
                    break;
            }

        }

        /// <summary>
        /// Used for the Move, MoveAbs and MoveOrg tokens, whose X and Y come straight from the
        /// script.
        /// </summary>
        public LSCmdMove(LSToken token, LSExp x, LSExp y, LSExp time, LSTokenType ease, LSTokenType easeInOut) : base(token) {
            Time = time;
            EaseType = ease;
            EaseInOut = easeInOut;
            Ease = GetEase();

            X = x;
            Y = y;
        }

        #endregion

        #region Methods

        public override void Start(LSScript script, LSFunc func, LSRuntime state) {
            // The tween starts from where the layer is now, whatever the command kind.
            Vector2 from = state.Parent.Offset;

            // X and Y are evaluated once here, so later changes to the variables they read do not
            // move the target mid-tween.
            double x = X.Execute(script, func, state);
            double y = Y.Execute(script, func, state);
            Vector2 dir = new Vector2(x, y);

            Vector2 to;
            // Move and the direction commands add to the current offset, MoveAbs uses the values
            // as the target, and MoveOrg adds them to the layer's origin. Example: an offset of
            // (10, 0) with right 5 targets (15, 0).
            if (Token.Type == LSTokenType.Move)
                to = state.Parent.Offset + dir;
            else if (Token.Type == LSTokenType.MoveAbs)
                to = dir;
            else if (Token.Type == LSTokenType.MoveOrg)
                to = state.Parent.Origin + dir;
            else
                to = state.Parent.Offset + dir;

            // Only the target is clamped; the start is the current offset as it is.
            state.CmdTween = new LSRuntime.TweenState(from, Clamp(to, state.Parent), Ease);
        }

        public override bool Run(LSScript script, LSFunc func, LSRuntime state) {
            // Seconds become ticks: 0.5 s is 5,000,000 ticks.
            TimeSpan dur = TimeSpan.FromTicks((long) (Time.Execute(script, func, state) * TimeSpan.TicksPerSecond));

            // A mu at or above 1 ends the move.
            double mu = Calc.Alpha(state.Elapsed, dur, true);
            if (mu >= 1) {
                state.Parent.Offset = state.CmdTween.To;
                // With a zero duration, LastOffset is set to the new offset too, so both hold the
                // same value after an instant move.
                if (dur == TimeSpan.Zero)
                    state.Parent.LastOffset = state.Parent.Offset;
                // Subtracting the duration keeps the surplus in Elapsed: 1.2 s elapsed on a 1 s
                // move leaves 0.2 s.
                state.Elapsed -= dur;
                return true;
            } else {
                state.Parent.Offset = Lerp(state.CmdTween.From, state.CmdTween.To, mu);
                if (dur == TimeSpan.Zero)
                    state.Parent.LastOffset = state.Parent.Offset;
                return false;
            }
        }

        /// <summary>
        /// Clamps t to 0..1 before easing, so a mu past 1 is not extrapolated.
        /// </summary>
        private Vector2 Lerp(Vector2 from, Vector2 to, double t) {
            t = Calc.Clamp(t, 0, 1);
            // CircleXYEase supplies a separate curve per axis, so X and Y are interpolated
            // independently; other formulas ease a single t that is used for both axes.
            if (Ease is CircleXYEase circle) {
                double x = Calc.Lerp(from.X, to.X, circle.FormulaX(t));
                double y = Calc.Lerp(from.Y, to.Y, circle.FormulaY(t));
                return new Vector2(x, y);
            } else {
                double t2 = Ease == null ? t : Ease.Ease(t);
                return Vector2.Lerp(from, to, t2);
            }
        }

        /// <summary>
        /// Maps the easing family and its in/out variant to a formula. CircleX and CircleY ignore
        /// EaseInOut; any other unmatched pair returns null, which Lerp treats as linear.
        /// </summary>
        private EasingFormula GetEase() {
            switch (EaseType) {
                case LSTokenType.Back:
                    if (EaseInOut == LSTokenType.In)
                        return BackEase.In;
                    if (EaseInOut == LSTokenType.Out)
                        return BackEase.Out;
                    if (EaseInOut == LSTokenType.InOut)
                        return BackEase.InOut;
                    break;
                case LSTokenType.Bounce:
                    if (EaseInOut == LSTokenType.In)
                        return BounceEase.In;
                    if (EaseInOut == LSTokenType.Out)
                        return BounceEase.Out;
                    if (EaseInOut == LSTokenType.InOut)
                        return BounceEase.InOut;
                    break;
                case LSTokenType.Circ:
                    if (EaseInOut == LSTokenType.In)
                        return CircleEase.In;
                    if (EaseInOut == LSTokenType.Out)
                        return CircleEase.Out;
                    if (EaseInOut == LSTokenType.InOut)
                        return CircleEase.InOut;
                    break;
                case LSTokenType.Cubic:
                    if (EaseInOut == LSTokenType.In)
                        return CubicEase.In;
                    if (EaseInOut == LSTokenType.Out)
                        return CubicEase.Out;
                    if (EaseInOut == LSTokenType.InOut)
                        return CubicEase.InOut;
                    break;
                case LSTokenType.Elastic:
                    if (EaseInOut == LSTokenType.In)
                        return ElasticEase.In;
                    if (EaseInOut == LSTokenType.Out)
                        return ElasticEase.Out;
                    if (EaseInOut == LSTokenType.InOut)
                        return ElasticEase.InOut;
                    break;
                case LSTokenType.Quad:
                    if (EaseInOut == LSTokenType.In)
                        return QuadraticEase.In;
                    if (EaseInOut == LSTokenType.Out)
                        return QuadraticEase.Out;
                    if (EaseInOut == LSTokenType.InOut)
                        return QuadraticEase.InOut;
                    break;
                case LSTokenType.Sine:
                    if (EaseInOut == LSTokenType.In)
                        return SineEase.In;
                    if (EaseInOut == LSTokenType.Out)
                        return SineEase.Out;
                    if (EaseInOut == LSTokenType.InOut)
                        return SineEase.InOut;
                    break;
                case LSTokenType.CircleX:
                    return CircleXYEase.X;
                case LSTokenType.CircleY:
                    return CircleXYEase.Y;
            }
            return null;
        }

        public override string ToString() {
            // amount is non-null only for direction commands, which print one value instead of X
            // and Y; the easing names appear only when both ease fields differ from the enum
            // default.
            if (amount != null) {
                if (EaseType != default(LSTokenType) && EaseInOut != default(LSTokenType))
                    return $"{Token} {amount} {Time} {EaseType.GetName()} {EaseInOut.GetName()}";
                else
                    return $"{Token} {amount} {Time}";
            } else {
                if (EaseType != default(LSTokenType) && EaseInOut != default(LSTokenType))
                    return $"{Token} {X} {Y} {Time} {EaseType.GetName()} {EaseInOut.GetName()}";
                else
                    return $"{Token} {X} {Y} {Time}";
            }
        }

        #endregion
    }

    /// <summary>
    /// Stands in for a command that failed to parse and carries the warning text; it does nothing
    /// and finishes on its first Run. LSParser.Parse logs it and drops it rather than adding it to
    /// a function.
    /// </summary>
    public class LSError : LSCommand {
        #region Constructors and Properties

        public string Message;

        public LSError(LSToken token, string message) : base(token) {
            Message = message;
        }

        #endregion

        #region Methods

        public override void Start(LSScript script, LSFunc func, LSRuntime state) { }

        public override bool Run(LSScript script, LSFunc func, LSRuntime state) => true;

        #endregion
    }
}
