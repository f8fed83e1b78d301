/*
 * Holds one page of menu options and a selection index that counts selectable options only, and
 * turns direction, accept and URL input into calls on the chosen option. When ChildWindow is set,
 * each input method, TryClose and CanClose hand off to that window and the option list is ignored.
 * Add, Insert and Remove keep SelectableCount in step with Options. Move, Accept and OpenUrl walk
 * Options, counting only selectable entries, to find the one whose count equals Selected.
 * MenuOption carries the text callback, layout and handlers, and marks itself selectable only when
 * it has an accept or URL action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;

namespace RalsaFen
{
    /// <summary>
    /// Represents the contents and state of a menu or similar in-game page
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// Backing value for CanClose, read only when there is no ChildWindow.
        /// </summary>
        bool canClose;

        public const int DefaultCursorOffset = 2;
        public const double CancelSoundPitch = 1.0;
        public const double AcceptSoundPitch = 1.0;
        public const double MoveSoundPitch = 1.0;
        public const AssetType AcceptSound = AssetType.SfxMenu3;
        public const AssetType CancelSound = AssetType.SfxMenu2;
        public const AssetType MoveSound = AssetType.SfxMenu1;

        /// <summary>
        /// The window shown and controlled in place of this menu's options, if any
        /// </summary>
        public RalsaFen.GUI.Window ChildWindow;

        public List<MenuOption> Options;
        /// <summary>
        /// The index of the currently selected option
        /// </summary>
        public int Selected;
        /// <summary>
        /// The number of options that aren't skipped when selecting; basically the
        /// number of options with an accept or URL action.
        /// </summary>
        public int SelectableCount;
        public Action<Franca.SpriteBatch, Franca.Rectangle, Sprites.Palette, bool> OnRender;

        public static void PlayCancelSound()
        {
            Audio.PlaySound(CancelSound, volume: 2.0, pitch: CancelSoundPitch);
        }

        public static void PlayAcceptSound()
        {
            Audio.PlaySound(AcceptSound, volume: 2.0, pitch: AcceptSoundPitch);
        }

        public static void PlayMoveSound()
        {
            Audio.PlaySound(MoveSound, volume: 2.0, pitch: MoveSoundPitch);
        }

        /// <summary>
        /// Draws the cursor texture so that it ends just left of pos, with its position floored to
        /// whole pixels. When flashing, the x offset is fixed at -3 and the alpha pulses through
        /// Calc.WaveF, using wave parameter 8 instead of 45 when Core.ReduceFlashing is set.
        /// Otherwise alpha is 1 and the cursor bobs horizontally with Calc.Wave. Pass beginEndBatch
        /// as false only when the caller has already begun the batch.
        /// </summary>
        public static void DrawCursor(Franca.SpriteBatch batch, Franca.Vector2 pos, bool beginEndBatch = true, bool flashing = false)
        {
            float shine = flashing
                ? Calc.WaveF(Time.Real, Core.ReduceFlashing ? 8 : 45) * 1.5f
                : 1f;
            var cursor = Assets.Get<Franca.Texture>(AssetType.Cursor);
            if (beginEndBatch)
            {
                batch.Begin(Franca.BatchSortMode.Deferred, Franca.TextureFilter.Point, Franca.TextureWrap.Point, null);
            }
            double offx = flashing ? -3 : -(Calc.Wave(Time.Real, 7) * 3);
            batch.Draw(cursor, new Franca.Vector2(pos.X - cursor.Width + offx, pos.Y).Floor(), Franca.Color.White * (double)shine);
            if (beginEndBatch)
            {
                batch.End();
            }
        }

        /// <summary>
        /// The selectable options are counted once here; later changes must go through Add, Insert
        /// and Remove to keep SelectableCount right.
        /// </summary>
        public Menu(params MenuOption[] options)
        {
            Options = (options ?? new MenuOption[0]).ToList();
            CanClose = true;
            foreach (var opt in options)
            {
                if (opt.Selectable)
                {
                    SelectableCount++;
                }
            }
        }

        /// <summary>
        /// A window-backed menu: input, closing and rendering go to the window instead of Options.
        /// </summary>
        public Menu(RalsaFen.GUI.Window window)
        {
            ChildWindow = window;
        }

        /// <summary>
        /// Only moves the selection back to the first selectable option; options and counts are
        /// left untouched.
        /// </summary>
        public void Reset()
        {
            Selected = 0;
        }

        public void Add(MenuOption opt)
        {
            Options.Add(opt);
            if (opt.Selectable)
            {
                SelectableCount++;
            }
        }

        /// <summary>
        /// Out-of-range indexes are clamped to the list ends rather than throwing. For example, -1
        /// inserts at the front, and 99 on a 3-item list inserts at position 3 (the end).
        /// </summary>
        public void Insert(int index, MenuOption opt)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index > Options.Count)
            {
                index = Options.Count;
            }
            Options.Insert(index, opt);
            if (opt.Selectable)
            {
                SelectableCount++;
            }
        }

        /// <summary>
        /// If no option has that text, IndexOf gives -1 and Insert clamps it to 0, so the new
        /// option goes first.
        /// </summary>
        public void InsertBefore(string beforeText, MenuOption opt)
        {
            Insert(IndexOf(beforeText), opt);
        }

        /// <summary>
        /// With no match, -1 + 1 is 0, so the new option also goes first.
        /// </summary>
        public void InsertAfter(string afterText, MenuOption opt)
        {
            Insert(IndexOf(afterText) + 1, opt);
        }

        /// <summary>
        /// Compares against each option's current Text getter result and scans from the end, so
        /// with duplicate texts the last match wins; -1 means no option matched.
        /// </summary>
        public int IndexOf(string optText)
        {
            for (int i = Options.Count - 1; i >= 0; i--)
            {
                if (Options[i].Text == optText)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Removes only the last option with that text and lowers SelectableCount if that option
        /// was selectable; Selected is left unchanged.
        /// </summary>
        public bool Remove(string optText)
        {
            var i = IndexOf(optText);
            if (i >= 0)
            {
                if (Options[i].Selectable)
                {
                    SelectableCount--;
                }
                Options.RemoveAt(i);
                return true;
            }
            return false;
        }

        public bool TryClose(GameInput e)
        {
            if (ChildWindow != null)
            {
                return ChildWindow.TryClose(e);
            }
            return CanClose;
        }

        /// <summary>
        /// A Left or Right press first goes to the selected option's OnLeft or OnRight handler,
        /// which consumes it without moving the selection. In any other case the selection steps:
        /// Left and Up go back, while Down, Right and any other value go forward.
        /// </summary>
        public void Move(InputDirection dir, GameInput e)
        {
            if (ChildWindow != null)
            {
                ChildWindow.Move(dir, e);
                return;
            }
            // index counts selectable options only, matching how Selected is numbered.
            int index = 0;
            foreach (var opt in Options)
            {
                if (opt.Selectable)
                {
                    if (index == Selected)
                    {
                        if ((dir == InputDirection.Left && opt.OnLeft != null) || (dir == InputDirection.Right && opt.OnRight != null))
                        {
                            if (dir == InputDirection.Left && opt.OnLeft != null)
                            {
                                opt.OnLeft(e);
                            }
                            else if (dir == InputDirection.Right && opt.OnRight != null)
                            {
                                opt.OnRight(e);
                            }
                            return;
                        }
                    }
                    index++;
                }
            }
            int prev = Selected;
            int direct = (dir == InputDirection.Left || dir == InputDirection.Up ? -1 : 1);
            // Calc.Mod keeps the stepped index within SelectableCount rather than letting it run
            // past the last selectable option or below the first.
            Selected = Calc.Mod(Selected + direct, SelectableCount);
            // The move sound plays only when the wrapped index actually differs from the previous
            // one.
            if (Selected != prev)
            {
                PlayMoveSound();
            }
        }

        /// <summary>
        /// Runs OnAccept of the selected option only; a selected option whose only action is OnUrl
        /// is found but ignored here. The option's own AcceptSound, played at its own pitch,
        /// replaces the shared accept sound, and no sound plays when PlaySound is false. The sound
        /// starts before the handler runs.
        /// </summary>
        public void Accept(GameInput e)
        {
            if (ChildWindow != null)
            {
                ChildWindow.Accept(e);
                return;
            }
            int index = 0;
            foreach (var opt in Options)
            {
                if (opt.Selectable)
                {
                    if (index == Selected && opt.OnAccept != null)
                    {
                        if (opt.PlaySound)
                        {
                            if (opt.AcceptSound != null)
                            {
                                Audio.PlaySound(opt.AcceptSound.Value, pitch: opt.AcceptSoundPitch);
                            }
                            else
                            {
                                PlayAcceptSound();
                            }
                        }
                        opt.OnAccept(e);
                        return;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// A menu without a window has no special action of its own, so this only forwards to
        /// ChildWindow.
        /// </summary>
        public void Special(GameInput e)
        {
            if (ChildWindow != null)
            {
                ChildWindow.Special(e);
                return;
            }
        }

        /// <summary>
        /// Uses the same lookup and sound rules as Accept, but calls OnUrl and passes the device
        /// that sent the input.
        /// </summary>
        public void OpenUrl(Franca.InputDevice device, GameInput e)
        {
            if (ChildWindow != null)
            {
                ChildWindow.OpenUrl(device, e);
                return;
            }
            int index = 0;
            foreach (var opt in Options)
            {
                if (opt.Selectable)
                {
                    if (index == Selected && opt.OnUrl != null)
                    {
                        if (opt.PlaySound)
                        {
                            if (opt.AcceptSound != null)
                            {
                                Audio.PlaySound(opt.AcceptSound.Value, pitch: opt.AcceptSoundPitch);
                            }
                            else
                            {
                                PlayAcceptSound();
                            }
                        }
                        opt.OnUrl(device, e);
                        return;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// A child window's own CanClose overrides the stored value, so setting this has no visible
        /// effect while ChildWindow is set.
        /// </summary>
        public bool CanClose
        {
            get
            {
                if (ChildWindow != null)
                {
                    return ChildWindow.CanClose;
                }
                return canClose;
            }
            set { canClose = value; }
        }
    }

    public class MenuOption
    {
        public Func<string> TextGetter;
        public Franca.Point Location;
        public Franca.HAlign Align;
        public bool Selectable;
        public Action<GameInput> OnAccept;
        public Action<Franca.InputDevice, GameInput> OnUrl;
        public Action<GameInput> OnLeft;
        public Action<GameInput> OnRight;
        public bool PlaySound;
        public AssetType? AcceptSound;
        public double AcceptSoundPitch;
        public bool IsUrl;
        /// <summary>
        /// TextColor and StrokeColor are not set by the constructors; when left null,
        /// MenuStack.Render falls back to Core.Colors.
        /// </summary>
        public Franca.Color? TextColor;
        public Franca.Color? StrokeColor;

        public MenuOption(Func<string> textGetter, int x, int y, Franca.HAlign align = Franca.HAlign.Center, Action<GameInput> onAccept = null, Action<GameInput> onRight = null, Action<GameInput> onLeft = null, bool playSound = true, AssetType? acceptSound = null, double acceptSoundPitch = 1.0, Action<Franca.InputDevice, GameInput> onUrl = null)
            : this(textGetter, new Franca.Point(x, y), align, onAccept, onRight, onLeft, playSound, acceptSound, acceptSoundPitch, onUrl)
        { }

        public MenuOption(Func<string> textGetter, Franca.Point location, Franca.HAlign align = Franca.HAlign.Center, Action<GameInput> onAccept = null, Action<GameInput> onRight = null, Action<GameInput> onLeft = null, bool playSound = true, AssetType? acceptSound = null, double acceptSoundPitch = 1.0, Action<Franca.InputDevice, GameInput> onUrl = null)
        {
            TextGetter = textGetter;
            Location = location;
            Align = align;
            // Only accept or URL actions make an option selectable. An option with just OnLeft or
            // OnRight is skipped by the selection and never receives those calls.
            Selectable = (onAccept != null || onUrl != null);
            OnAccept = onAccept;
            OnLeft = onLeft;
            OnRight = onRight;
            PlaySound = playSound;
            AcceptSound = acceptSound;
            AcceptSoundPitch = acceptSoundPitch;
            OnUrl = onUrl;
        }

        /// <summary>
        /// Re-evaluated on every read, so the text can change between frames; a missing getter or a
        /// null result yields an empty string.
        /// </summary>
        public string Text { get { return TextGetter?.Invoke() ?? ""; } }
    }
}
