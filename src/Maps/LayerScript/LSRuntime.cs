/*
 * Steps a layer script for one map layer, frame by frame. Run advances the current function's
 * commands: it starts each one with Start and keeps running commands until one reports it is not
 * done. Call switches to another function. Pause and Resume change the run state, each with an
 * optional timer. GetVar and SetVar go through the current function's scope; each function name
 * has one scope, made on first use with the global scope as its parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;
using Franca.Easing;

namespace RalsaFen.Maps.LayerScript {
    public class LSRuntime {
        /// <summary>
        /// Upper bound on how many commands one Run call may advance through.
        /// </summary>
        public const int MaxCycles = 32;

        public MapLayer Parent;
        /// <summary>
        /// -1 means no command of the current function has been started yet.
        /// </summary>
        public int CmdIndex;
        public TweenState CmdTween;
        public TimeSpan Elapsed;

        public string CurFunc;
        public LSScope CurScope;
        public LSRunState State;
        public TimeSpan? StateTime;

        public Dictionary<string, LSScope> Scopes;
        public LSScope GlobalScope;

        public LSRuntime(MapLayer parent) {
            Parent = parent;
            Scopes = new Dictionary<string, LSScope>();
            Reset();
        }

        private LSScope GetScope(string funcName) {
            if (!Scopes.TryGetValue(funcName, out LSScope scope)) {
                scope = new LSScope(GlobalScope);
                Scopes[funcName] = scope;
            }

            return scope;
        }

        /// <summary>
        /// Clears every scope's values but keeps the scope objects, then returns to the start of
        /// main.
        /// </summary>
        public void Reset() {
            CmdIndex = -1;
            CmdTween = new TweenState();
            Elapsed = TimeSpan.Zero;
            CurFunc = "main";
            State = LSRunState.Running;
            StateTime = null;
            foreach (LSScope scope in Scopes.Values) {
                scope.Clear();
            }
            CurScope = GetScope(CurFunc);
        }

        public void Call(LSScript script, string ident) {
            // Calling the function that is already running is ignored (names are compared ignoring
            // case), so it is not restarted.
            if (StringHelper.CaseInsensitiveComparer.Equals(ident, CurFunc)) {
                return;
            }

            if (script.Funcs == null || script.Funcs.Count == 0) {
                Console.WriteLine("Something weird happened when jumping to func '" + ident + "' in script '" + script.Name + "': script.Funcs was null or empty");
                return;
            }

            if (!script.Funcs.TryGetValue(ident, out LSFunc func)) {
                Console.WriteLine("Cannot execute func '" + ident + "' in script '" + script.Name + "', no function by that name was found");
                return;
            }
            
            // The same reset as Reset, except that scope values are kept.
            CmdIndex = -1;
            CmdTween = new TweenState();
            Elapsed = TimeSpan.Zero;
            CurFunc = func.Name;
            CurScope = GetScope(CurFunc);
            State = LSRunState.Running;
            StateTime = null;
        }

        /// <summary>
        /// With seconds above zero, a timer is set, and when it runs out Run flips the state back
        /// to running. With zero or less, any timer already set stays.
        /// </summary>
        public void Pause(double seconds) {
            State = LSRunState.Paused;
            if (seconds > 0) {
                StateTime = TimeSpan.FromTicks((long) (seconds * TimeSpan.TicksPerSecond));
            }
        }

        /// <summary>
        /// Mirror of Pause: a positive duration makes Run switch back to paused when it runs out.
        /// </summary>
        public void Resume(double seconds) {
            State = LSRunState.Running;
            if (seconds > 0) {
                StateTime = TimeSpan.FromTicks((long) (seconds * TimeSpan.TicksPerSecond));
            }
        }

        public void Run(LSScript script, TimeSpan elapsed) {
            // The offset is recorded on every call, even while paused or when there is nothing to
            // run.
            Parent.LastOffset = Parent.Offset;

            if (script.Funcs == null || script.Funcs.Count == 0) {
                return;
            }

            if (StateTime != null) {
                // Example: a 0.5 s timer with 0.3 s frames drops to 0.2 s, then to -0.1 s. At that
                // point it is cleared and the state flips.
                StateTime -= elapsed;
                if (StateTime.Value <= TimeSpan.Zero) {
                    StateTime = null;
                    if (State == LSRunState.Running) {
                        State = LSRunState.Paused;
                    } else {
                        State = LSRunState.Running;
                    }
                }
            }

            if (State == LSRunState.Paused) {
                return;
            }

            if (CurFunc == null) {
                CurFunc = "main";
            }
            if (!script.Funcs.TryGetValue(CurFunc, out LSFunc func)) {
                return;
            }
            if (func.Commands == null || func.Commands.Count == 0) {
                return;
            }

            // The first run of a function starts its first command.
            if (CmdIndex < 0) {
                Next(script, func);
            }
            
            int totalCycles = 0;

            Elapsed += elapsed;
            // Each command whose Run returns true is followed straight away by the next one in the
            // same frame. After MaxCycles advances, the loop stops and carries on in the next
            // frame.
            while (func.Commands[CmdIndex].Run(script, func, this)) {
                Next(script, func);
                if (++totalCycles >= MaxCycles) break;
            }
        }
        
        /// <summary>
        /// Wraps past the last command to index 0, so a function repeats, then calls Start on the
        /// new command.
        /// </summary>
        private void Next(LSScript script, LSFunc func) {
            if (++CmdIndex >= func.Commands.Count) {
                CmdIndex = 0;
            }

            func.Commands[CmdIndex].Start(script, func, this);
        }

        /// <summary>
        /// Returns 0 when there is no current scope; SetVar likewise does nothing then.
        /// </summary>
        public double GetVar(string ident, LSFunc func) {
            if (CurScope == null) {
                return 0;
            }
            return CurScope.GetVar(ident, func);
        }

        public void SetVar(string ident, double value) {
            if (CurScope == null) {
                return;
            }
            CurScope.SetVar(ident, value);
        }

        /// <summary>
        /// The start point, end point and easing of a tween. Reset and Call clear it.
        /// </summary>
        public struct TweenState {
            public Vector2 From;
            public Vector2 To;
            public EasingFormula Ease;
            public TweenState(Vector2 from, Vector2 to, EasingFormula ease) {
                From = from;
                To = to;
                Ease = ease;
            }
        }
    }
}
