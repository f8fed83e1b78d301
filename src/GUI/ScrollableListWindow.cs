/*
 * Wraps a single scrollable list rect as a window and forwards reset, movement and accept to it.
 * The optional getValue callback is passed on to the rect as its GetValue.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen.GUI {
    public class ScrollableListWindow : Window {
        private ScrollableListRectMain main;

        public ScrollableListWindow(int width, int height, List<string> options, List<Action> actions, Func<int, string, string> getValue = null) {
            AddChild(main = new ScrollableListRectMain(width, height, options, actions) {
                GetValue = getValue
            });
        }

        public override void Reset() {
            main.Reset();
        }

        public override void Move(InputDirection dir, GameInput e) {
            main.Move(dir, e);
        }

        public override void Accept(GameInput e) {
            main.Accept(e);
        }
    }
}
