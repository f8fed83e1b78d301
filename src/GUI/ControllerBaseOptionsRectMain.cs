/*
 * Implements a bind editor for one input device: a scrolling list of every BindType, each row
 * showing up to four bind slots as button glyphs. The generic base class keeps the cursor row, the
 * slot column and a binding flag; subclasses supply the device's font, bindings store and checks.
 * Accept starts a capture, and Render calls Update every frame to poll for the next press. A
 * rejected bind or unbind opens the shared BadBindWindow, naming the bind that would be left
 * empty. The gamepad window saves the device config on close but refuses to close while a capture
 * is pending.
 */
using Franca;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.GUI
{
    /// <summary>
    /// Help strings shared by the bind editors; subclasses can replace them through the virtual
    /// help properties.
    /// </summary>
    public static class ControllerBaseText
    {
        #region Help text

        [Franca.Localization.LocalizableAttribute(false, "Directions shown above gamepad/keyboard rebinding window")]
        public static string Help = "[[ACCEPT]]Rebind [[MENU3]]Unbind [[CANCEL]]Back";
        [Franca.Localization.LocalizableAttribute(false, "Directions shown above gamepad/keyboard rebinding window when using a different input device than the one being rebound")]
        public static string WrongDeviceHelp = "[[CANCEL]]Back";

        #endregion
    }
    /// <summary>
    /// TEnum is the device's button enum; binds are held as nullable values so an empty slot can
    /// sit among filled ones.
    /// </summary>
    public abstract class ControllerBaseOptionsRectMain<TEnum> : WindowRect
        where TEnum : struct, Enum
    {
        /// <summary>
        /// The number of slots per bind type; the column moves within these.
        /// </summary>
        public const int MaxBinds = 4;
        /// <summary>
        /// The horizontal pixel step between slots, used in GetBind.
        /// </summary>
        public const int BindWidth = 56;

        public const int WindowWidth = 28;
        public const int WindowHeight = 15;
        /// <summary>
        /// Rows drawn at once; the list scrolls when BindType has more values than this.
        /// </summary>
        public const int VisibleRows = 13;

        private ScrollableWindowState scroll;

        /// <summary>
        /// The slot index of the cursor within its row.
        /// </summary>
        private int column;

        /// <summary>
        /// An empty list used in place of a bind type that has no entry in the store.
        /// </summary>
        private List<TEnum?> noBinds;

        protected abstract bool IsCorrectInputDevice(InputDevice device);
        protected abstract void StartBinding();

        protected abstract bool Unbind(BindType type, int index);

        protected abstract bool TryGetBind(BindType type, out List<TEnum?>? binds);
        protected abstract string GetBindChar(TEnum button);

        /// <summary>
        /// True from Accept until Update sees a press; while it is set, Move, Accept and Special
        /// are ignored and TryClose refuses.
        /// </summary>
        private bool binding;

        protected abstract IFont GetFont();

        protected abstract TEnum? GetBindPressed(InputHandler input);

        /// <summary>
        /// Returns false when the change is refused, with crucialBind naming the bind that would
        /// lose its last button.
        /// </summary>
        protected abstract bool Bind(TEnum button, BindType type, int index,
            out BindType crucialBind);

        public GuiOpenDelegate Open = default!;
        /// <summary>
        /// One dialog instance is created up front and reused for every error.
        /// </summary>
        private BadBindWindow badRebindWindow;
        private Menu badRebindMenu;

        #region Help text

        public virtual string HelpText => ControllerBaseText.Help;
        public virtual string WrongDeviceHelpText => ControllerBaseText.WrongDeviceHelp;
        public virtual string BindingHelpText { get; }

        #endregion
        public ControllerBaseOptionsRectMain(GuiCloseDelegate close, GuiOpenDelegate open)
            : base(0, 0, WindowWidth, WindowHeight)
        {
            noBinds = new List<TEnum?>(0);
            Open = open;

            // The dialog closes through the same close delegate this rect was given.
            badRebindWindow = new BadBindWindow(close);
            badRebindMenu = new Menu(badRebindWindow);
        }

        public override void Reset()
        {
            // A fresh scroll state puts the cursor back on the first bind row, and the column goes
            // back to the first slot.
            scroll = new ScrollableWindowState();
            column = 0;
            badRebindWindow.Reset();
            badRebindMenu.Reset();
        }

        public bool TryClose(GameInput e)
        {
            // Closing is refused while a capture is pending.
            return !binding;
        }

        public void Accept(GameInput e)
        {
            // Input from the other device is ignored, so a keyboard press cannot start a gamepad
            // rebind.
            if (binding || !IsCorrectInputDevice(e.Device))
                return;

            if (column >= 0 && column < MaxBinds)
            {
                binding = true;
                // The capture itself happens in Update, which Render calls every frame.
                StartBinding();
            }
        }

        public void Special(GameInput e)
        {
            if (binding || !IsCorrectInputDevice(e.Device))
                return;

            // A refused unbind opens the dialog with the selected bind as the one that would be
            // left empty.
            if (column >= 0 && column < MaxBinds)
                if (!Unbind(cursor, Calc.Clamp(column, 0, MaxBinds)))
                    BadBindWindow.OpenDialog(cursor, badRebindWindow, badRebindMenu, Open);
        }

        public void Move(InputDirection dir, GameInput e)
        {
            if (binding)
                return;

            if (dir == InputDirection.None)
                return;

            if (dir == InputDirection.Left || dir == InputDirection.Right)
            {
                column += dir == InputDirection.Left ? -1 : 1;
                // Stepping left from the first slot or right from the last goes through Calc.Wrap
                // with MaxBinds.
                column = Calc.Wrap(column, MaxBinds);
            }
            else if (dir == InputDirection.Up || dir == InputDirection.Down)
                ScrollableWindow.MoveCursor(
                    ref scroll,
                    BindTypeExtensions.EnumValues,
                    VisibleRows,
                    dir
                );

            // The sound plays for every direction handled here, whether or not the scroll actually
            // moved.
            Menu.PlayMoveSound();
        }

        private void GetBind(BindType bind, int index, out int x, out string value)
        {
            // Slot x relative to optRight before centering: index 0 gives -224 + 0 + 28 = -196,
            // each further slot adds 56, and slot 3 is at -28.
            x = -7 * 32 + index * BindWidth + WindowWidth;

            // A bind type missing from the store renders as four empty slots.
            if (!TryGetBind(bind, out var binds))
                binds = noBinds ?? (noBinds = new List<TEnum?>(0));

            // Slots past the end of the list, or holding null, show a dash.
            if (index >= binds.Count || !binds[index].HasValue)
                value = "-";
            else
                value = GetBindChar(binds[index]!.Value);

            // Shifted left by half the glyph width so the glyph is centered on the slot position.
            x -= (int)MainFont.Measure(GetFont(), value).Width / 2;
        }

        private void RenderBindOption(BindType bind, int optionLeft, int optionRight, int optY)
        {
            // The label is drawn at the left, and the slot glyphs are placed relative to
            // optionRight.
            MainFont.Draw(bind.GetOptionText(),
                new Vector2(optionLeft, optY - 1),
                Core.Colors.TextColor, Core.Colors.TextStroke);

            for (var index = 0; index < MaxBinds; index++)
            {
                GetBind(bind, index, out var valOffset, out var val);
                valOffset += optionRight;

                MainFont.Draw(GetFont(), val,
                    new Vector2(valOffset, optY - 1),
                    Core.Colors.TextColor, Core.Colors.TextStroke);
            }
        }

        private void Update()
        {
            if (!binding)
                return;

            // Nothing happens until the device reports a press; the capture then ends whether or
            // not the bind is accepted.
            if (GetBindPressed(Core.Container.Input) is { } ctrl)
            {
                binding = false;

                // On refusal, the dialog shows the pressed button's glyph, the bind it was meant
                // for, and the bind that would be left empty.
                if (!Bind(ctrl, cursor, Calc.Clamp(column, 0, MaxBinds), out var crucialBind))
                    BadBindWindow.OpenDialog(GetBindChar(ctrl), cursor, crucialBind, badRebindWindow, badRebindMenu, Open);
            }
        }

        public override void Render(SpriteBatch batch, int x, int y, Palette pal)
        {
            // Update runs before drawing, so a capture that finished this frame is drawn with the
            // new bind.
            Update();
            base.Render(batch, x, y, pal);
            batch.End();

            const int optHeight = 17;
            // Centers the visible rows vertically; 13 rows of 17 pixels take 221 pixels.
            var optTop = y + (Rect.Height * Core.TileSize - VisibleRows * optHeight) / 2;

            var optCenter = Calc.Floor(x + Rect.Width * Core.TileSize / 2);
            var optLeft = optCenter - 24 * 8;
            var optRight = optCenter + 24 * 8;

            // Starts one row above optTop because each call below advances optY before using it,
            // so the first row lands at optTop.
            var optY = optTop - optHeight;

            var bindValues = BindTypeExtensions.EnumValues;

            for (var i = 0; i < VisibleRows; i++)
            {
                // Stops early when the list runs out before the visible rows are filled.
                if (bindValues == null || scroll.View + i >= bindValues.Length)
                    break;

                RenderBindOption(bindValues[scroll.View + i], optLeft, optRight, optY += optHeight);
            }

            var cursorX = optRight;
            var cursorY = optTop + scroll.Relative * optHeight;

            // Only the x offset of the selected slot is needed to place the cursor.
            GetBind(cursor, column, out var cursorOffset, out _);
            cursorX += cursorOffset;

            Menu.DrawCursor(batch, new Vector2(cursorX - 2, cursorY), true, false);

            ScrollableWindow.DrawScrollIndicators(batch, scroll, this, x, y,
                BindTypeExtensions.EnumValues, VisibleRows);

            // The active device comes from Core.ControllerType; when it is not this editor's
            // device, the help offers only Back, and while capturing the binding prompt replaces
            // both texts.
            if (IsCorrectInputDevice((Core.ControllerType == ControllerType.Keyboard) ? InputDevice.Keyboard : InputDevice.Gamepad))
            {
                Window.DrawHelpText(binding ? BindingHelpText : HelpText, x, y);
            }
            else
            {
                Window.DrawHelpText(binding ? BindingHelpText : WrongDeviceHelpText, x, y);
            }
            batch.BeginPalette();
        }

        /// <summary>
        /// Falls back to BindType.Up when the scroll index is outside the bind list.
        /// </summary>
        private BindType cursor => scroll.Selected < 0 || scroll.Selected >= BindTypeExtensions.EnumValues.Length ? BindType.Up : BindTypeExtensions.EnumValues[scroll.Selected];
    }
    /// <summary>
    /// The gamepad version of the editor: every hook goes to GpBindings, and glyphs are drawn in
    /// the gamepad font.
    /// </summary>
    public class GpOptionsRectMain : ControllerBaseOptionsRectMain<GamepadButtons>
    {
        #region Binding help

        [Franca.Localization.LocalizableAttribute(false, "Directions shown while binding gamepad button")]
        public static string BindingHelp = "Press any button to bind button";
        #endregion
        public override string BindingHelpText => BindingHelp;

        public GpOptionsRectMain(GuiCloseDelegate close, GuiOpenDelegate open)
            : base(close, open)
        {
        }

        protected override bool IsCorrectInputDevice(InputDevice device) =>
            device == InputDevice.Gamepad;

        protected override IFont GetFont() => Core.GamepadFont;

        protected override void StartBinding() => GpBindings.StartBinding(Core.Container.Input);

        /// <summary>
        /// The column is clamped again before it reaches the store.
        /// </summary>
        protected override bool Unbind(BindType type, int index) => GpBindings.Unbind(type, Calc.Clamp(index, 0, MaxBinds));

        protected override bool TryGetBind(BindType type,
            out List<GamepadButtons?>? binds) => GpBindings.CurrentBindings.TryGetValue(type, out binds);

        protected override string GetBindChar(GamepadButtons button) =>
            GpBindings.GetGpButtonChar(button);

        protected override GamepadButtons? GetBindPressed(InputHandler input) =>
            GpBindings.GetBindPressed(input);

        protected override bool Bind(GamepadButtons button, BindType type, int index,
            out BindType crucialBind) =>
            GpBindings.Bind(button, type, index, out crucialBind);
    }

    /// <summary>
    /// A window around the gamepad editor that forwards input to its rect.
    /// </summary>
    public class GpOptionsWindow : Window
    {
        private GpOptionsRectMain main;

        public GpOptionsWindow(GuiCloseDelegate close, GuiOpenDelegate open)
        {
            AddChild(main = new GpOptionsRectMain(close, open));
        }

        public override void Reset()
        {
            main.Reset();
        }

        public override void Move(InputDirection dir, GameInput e)
        {
            main.Move(dir, e);
        }

        public override void Accept(GameInput e)
        {
            main.Accept(e);
        }

        public override void Special(GameInput e)
        {
            main.Special(e);
        }

        public override bool TryClose(GameInput e)
        {
            var close = main.TryClose(e);

            // The device config is saved only when closing is allowed, never while a capture is
            // pending.
            if (close)
                DeviceConfig.Save();

            return close;
        }
    }
}
