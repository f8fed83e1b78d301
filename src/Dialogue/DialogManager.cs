/*
 * Runs a dialogue box in which each line of a sequence is typed out over time, paged in blocks of
 * LinesPerBox wrapped lines, and framed by a box that slides in at the start and out after the
 * last line. StartSequence resets all state and loads the first line. Render moves the typing or
 * the slide forward each frame, draws the hanging ropes and then hands off to DialogBox.Render.
 * Every input handler funnels into Advance, which completes the block, scrolls it or moves to the
 * next line. Update starts the current line's voice-over once no slide is running, and the Set*
 * methods return disposable structs that restore a setting.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Franca;
using Franca.Easing;
using Franca.Gui;
using Franca.Localization;
using RalsaFen.Scenes;
using RalsaFen.Entities;

using static RalsaFen.Assets;
using static RalsaFen.Audio;
using static RalsaFen.Core;
using static Franca.Calc;
using static Franca.Color;
using static Franca.StringHelper;
using static RalsaFen.Dialogue.DialogBox;

using static Franca.TextureWrap;
using static Franca.TextureFilter;
using static Franca.SpriteEffects;
using static Franca.BatchSortMode;
using HdrColors = Franca.HdrColors;

namespace RalsaFen.Dialogue;
public class DialogManager : DefaultSceneActionInput
{
    /// <summary>
    /// Vertical box positions: topY is above the screen while hidden and bottomY is where the box
    /// rests; Animate interpolates between them.
    /// </summary>
    private const int topY = -80, bottomY = 48;
    /// <summary>
    /// Default slide durations in seconds, overridden while CustomInAnimDuration or
    /// CustomOutAnimDuration is set.
    /// </summary>
    private const double inAnimDuration = 0.67;
    private const double outAnimDuration = 0.2;
    /// <summary>
    /// Seconds that must pass after the last text appears before a press moves on, unless
    /// textForceAdvanced is set.
    /// </summary>
    private const double advanceWaitTime = 0.33;

    private static ScreenString _screenStr;
    /// <summary>
    /// Created lazily and static, so every manager shares one wrapped string; the font is
    /// reassigned on each read so it follows the current Core.MainFont.
    /// </summary>
    private static ScreenString screenStr
    {
        get
        {
            _screenStr = _screenStr ?? MakeDefaultScreenString(true);
            _screenStr.Font = Core.MainFont;
            return _screenStr;
        }
    }

    /// <summary>
    /// Used when StartSequence receives null; since it adds no lines, its Lines holds only the
    /// error line from DialogSequence.
    /// </summary>
    private static readonly MissingSequence defaultSequence = new();

    public class MissingSequence : DialogSequence
    {
        public MissingSequence() : base("None") { }

        [Localizable(false, null)]
        public static string Missing = "Missing dialogue sequence. Please report this error to support@studio.example";
    }

    /// <summary>
    /// -1 before the first advance, and int.MaxValue from the constructor so IsActive stays false
    /// until a sequence starts.
    /// </summary>
    private int lineIndex;
    /// <summary>
    /// Characters of the wrapped text revealed so far, capped at the end of the visible block.
    /// </summary>
    private int length;
    /// <summary>
    /// Time not yet turned into revealed characters; fractions of a character carry across frames.
    /// </summary>
    private TimeSpan elapsedTime;
    private bool startedVoiceLine;
    /// <summary>
    /// Time.Real of the last accepted Advance; it starts negative so the first call is never
    /// ignored.
    /// </summary>
    private TimeSpan lastAdvanceTime = TimeSpan.FromSeconds(-1);

    private enum Animation
    {
        None, In, Out
    }

    private Animation anim;

    /// <summary>
    /// animSeconds counts time in the current slide, and animAlpha is that progress clamped to
    /// 0..1.
    /// </summary>
    private double animSeconds;
    private double animAlpha;

    /// <summary>
    /// Clamping makes lineIndex -1 yield the first line and one past the end yield the last, so the
    /// slides still have a line to draw.
    /// </summary>
    public DialogState Current => Sequence.Lines[Clamp(lineIndex, 0, Sequence.Lines.Count - 1)];

    public DialogManager()
    {
        // TicksPerSecond / 30 is 333,333 ticks, about 30 characters per second.
        TimePerChar = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 30);
        Sequence = defaultSequence;
        lineIndex = int.MaxValue;
        ShowCursor = true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private TimeSpan GetTimePerChar()
    {
        // A custom value is in seconds and overrides TimePerChar while it is set.
        if (CustomTimePerChar != null)
        {
            return TimeSpan.FromSeconds(CustomTimePerChar.Value);
        }

        return TimePerChar;
    }

    public override void Update()
    {
        OnTick?.Invoke();

        // The voice-over waits until no slide runs, then starts once for the current line; a line
        // without a voice file only sets the flag.
        if (!startedVoiceLine && anim == Animation.None)
        {
            startedVoiceLine = true;
            var current = this.Current;
            if (!current.VoiceOver.IsNullOrEmpty())
            {
                PlayVoiceOver(current.VoiceOver);
            }
        }
    }

    public override bool MainButton(bool held, GameInput e)
    {
        // Button handlers act on the press, not while held, and every handler returns true so the
        // input is consumed.
        if (!held)
        {
            Advance(e);
        }

        return true;
    }

    public override bool AltButton(bool held, GameInput e)
    {
        if (!held)
        {
            Advance(e);
        }

        return true;
    }

    public override bool SpecialButton(bool held, GameInput e)
    {
        if (!held)
        {
            Advance(e);
        }

        return true;
    }

    public override bool Accept(GameInput e)
    {
        Advance(e);
        return true;
    }

    public override bool Cancel(GameInput e)
    {
        Advance(e);
        return true;
    }

    public override bool MenuSpecial(GameInput e)
    {
        Advance(e);
        return true;
    }

    public override bool BackButton(GameInput e, bool held)
    {
        if (!held)
        {
            Advance(e);
        }

        return true;
    }

    public override bool StartButton(GameInput e)
    {
        Advance(e);
        return true;
    }

    private int y;
    private int textBlockLine, textCurLine;
    private Scene scene;
    private Entity emotingEntity;
    private int scrollLines;
    /// <summary>the time at which the full text was shown; skipping to the next dialog waits a while after it</summary>
    private TimeSpan textFullyShownTime = TimeSpan.Zero;
    private bool wasFinalBlock = false;
    
    /// <summary>this will skip pausing at the end of the dialog box when enabled</summary>
    private bool textForceAdvanced = false;
    
    /// Set's the value of <see cref="DialogManager.ShowCursor"/> until the <see cref="DialogSetShowCursor.Dispose"/> method is called.
    public DialogSetShowCursor SetShowCursor(bool value)
    {
        var lastValue = new DialogSetShowCursor(this, this.ShowCursor);
        this.ShowCursor = value;
        return lastValue;
    }

    /// Set's the value of <see cref="DialogManager.OnTick"/> until the <see cref="DialogSetOnTick.Dispose"/> method is called.
    public DialogSetOnTick SetOnTick(Action onTick)
    {
        var lastValue = new DialogSetOnTick(this, this.OnTick);
        this.OnTick = onTick;
        return lastValue;
    }

    /// <summary>
    /// Dispose restores the value saved at creation, and a default instance has no Manager and does
    /// nothing; nested scopes must be disposed in reverse order to get the first value back.
    /// </summary>
    public readonly struct DialogSetShowCursor : IDisposable
    {
        public readonly DialogManager Manager;
        public readonly bool CachedValue;
        public DialogSetShowCursor(DialogManager manager, bool currentValue)
        {
            this.Manager = manager;
            this.CachedValue = currentValue;
        }

        public void Dispose()
        {
            if (Manager == null) return;
            Manager.ShowCursor = CachedValue;
        }
    }

    public readonly struct DialogSetOnTick : IDisposable
    {
        public readonly DialogManager Manager;
        public readonly Action CachedValue;
        public DialogSetOnTick(DialogManager manager, Action currentValue)
        {
            this.Manager = manager;
            this.CachedValue = currentValue;
        }

        public void Dispose()
        {
            if (Manager == null) return;
            Manager.OnTick = CachedValue;
        }
    }

    public enum AnimType
    {
        InAnim,
        OutAnim,
        TimePerChar
    }
    
    /// Set's the custom duration selected by <paramref name="type"/> until the <see cref="DialogSetCustomAnimDuration.Dispose"/> method is called.
    public DialogSetCustomAnimDuration SetCustomAnimDuration(double? animDuration, AnimType type)
    {
        // Only the field selected by type is saved and replaced, and the returned struct restores
        // that same field.
        double? lastValue = default;
        switch (type)
        {
            case AnimType.InAnim:
                lastValue = CustomInAnimDuration;
                CustomInAnimDuration = animDuration;
                break;
            case AnimType.OutAnim:
                lastValue = CustomOutAnimDuration;
                CustomOutAnimDuration = animDuration;
                break;
            case AnimType.TimePerChar:
                lastValue = CustomTimePerChar;
                CustomTimePerChar = animDuration;
                break;
        }

        return new DialogSetCustomAnimDuration(this, lastValue, type);
    }


    public readonly struct DialogSetCustomAnimDuration : IDisposable
    {
        public readonly DialogManager Manager;
        public readonly double? CachedValue;
        public readonly AnimType Type;
        public DialogSetCustomAnimDuration(DialogManager manager, double? currentValue, AnimType type)
        {
            this.Manager = manager;
            this.CachedValue = currentValue;
            this.Type = type;
        }

        public void Dispose()
        {
            if (Manager == null) return;
            switch (Type)
            {
                case AnimType.InAnim:
                    Manager.CustomInAnimDuration = CachedValue;
                    break;
                case AnimType.OutAnim:
                    Manager.CustomOutAnimDuration = CachedValue;
                    break;
                case AnimType.TimePerChar:
                    Manager.CustomTimePerChar = CachedValue;
                    break;
            }
        }
    }

    public void StartSequence(DialogSequence sequence, Scene scene)
    {
        Sequence = sequence ?? defaultSequence;
        this.scene = scene;
        lineIndex = -1;
        elapsedTime = TimeSpan.Zero;
        textBlockLine = textCurLine = scrollLines = 0;
        emotingEntity = null;
        anim = Animation.None;
        animSeconds = animAlpha = 0;
        y = topY;
        textForceAdvanced = false;
        wasFinalBlock = false;
        textFullyShownTime = TimeSpan.Zero;
        Advance();
        // Set after Advance, because Advance returns early while an animation runs and would then
        // not load the first line.
        anim = Animation.In;
    }

    public DialogSequence Sequence { get; private set; }

    /// <summary>
    /// True while sliding in or out, or while lineIndex points at a real line.
    /// </summary>
    public override bool IsActive => anim != Animation.None || (lineIndex >= 0 && lineIndex < Sequence.Lines.Count);

    /// <summary>
    /// Takes a one-based line number capped at the wrapped line count: with 5 wrapped lines, 3
    /// returns Lines[2] and 7 returns Lines[4].
    /// </summary>
    private Franca.Gui.StringLine GetTextLine(int textLine)
    {
        var str = screenStr;
        int wrappedLine = Math.Min(str.Lines.Count, textLine) - 1;
        return str.Lines[wrappedLine];
    }

    private StringLine GetFinalLineInCurrentBlock(int blockStart)
    {
        return GetTextLine(blockStart + LinesPerBox);
    }

    /// <summary>
    /// Offset just past the last line visible in a block starting at blockStart; with LinesPerBox 3
    /// and blockStart 0 that is the end of the third wrapped line, or of the text if shorter.
    /// </summary>
    private int GetCurrentBlockLength(int blockStart)
    {
        var finalLine = GetFinalLineInCurrentBlock(blockStart);
        return finalLine.Index + finalLine.Value.Length;
    }

    /// <summary>
    /// Final once every character is revealed; the time is stamped whenever this result changes,
    /// which starts the advanceWaitTime countdown in CanAdvance.
    /// </summary>
    private bool IsFinalBlock()
    {
        var str = screenStr;
        var b = length >= str.Value.Length;
        if (b != wasFinalBlock)
        {
            textFullyShownTime = Time.Real;
        }

        wasFinalBlock = b;
        return b;
    }

    private bool CanAdvance()
    {
        // A forced advance drops the 0.33 second wait so the next press moves on at once.
        var additionalWait = textForceAdvanced ? TimeSpan.Zero : TimeSpan.FromSeconds(advanceWaitTime);
        return IsFinalBlock() && Time.Real >= textFullyShownTime + additionalWait;
    }

    public override void Render(Franca.SpriteBatch batch)
    {
        var current = Current;
        
        if (anim != Animation.None)
        {
            Animate();
        }
        else
        {
            // Typing runs only while no slide animation is active.
            elapsedTime += Time.RealElapsed;
            var timePerChar = GetTimePerChar();
            // letters is the floored Alpha of the pending time over the per-character time, and
            // that many character durations are removed so the rest carries into the next frame.
            int letters = Floor(Alpha(elapsedTime, timePerChar, false));
            elapsedTime -= timePerChar.Multiply(letters);

            int newLength = GetCurrentBlockLength(textCurLine);
            // Once the reveal reaches the block's end, a pending scroll moves textCurLine down one
            // line, which extends the block so typing continues; this repeats until scrollLines is
            // 0.
            length = Math.Min(newLength, length + letters);
            if (length == newLength && scrollLines > 0)
            {
                scrollLines--;
                textCurLine++;
            }
        }

        if (!HideDialog)
        {
            var dialogTexture = Assets.Get<Franca.Texture>(AssetType.DialogBoxRope);
            int totalWidth = BackgroundSize.Width;

            batch.Begin(BatchSortMode.Default, TextureFilter.Linear, TextureWrap.Wrap, null);

            int fadeFrame;
            double animAlpha2;
            // During the slide-in the rope uses frame 2 of four side-by-side frames below
            // animAlpha 0.25, frame 1 below 0.35 and frame 0 after that.
            if (anim == Animation.In)
            {
                if (animAlpha >= 0.35)
                {
                    fadeFrame = 0;
                }
                else if (animAlpha >= 0.25)
                {
                    fadeFrame = 1;
                }
                else
                {
                    fadeFrame = 2;
                }

                animAlpha2 = BackEase.Out.Ease(animAlpha);
            }
            else
            {
                fadeFrame = 0;
                animAlpha2 = animAlpha;
            }

            // Rounds y up to whole texture tiles: with y 48 and a 32 pixel texture, Ceiling(1.5)
            // is 2 and height is 64; BackEase overshoot above 1 stretches it further.
            int height = Ceiling(y / (double)dialogTexture.Height) * dialogTexture.Height;
            double height2 = height * Math.Max(1, animAlpha2);

            // The same rope strip is drawn at the left and right edges of a BackgroundSize-wide
            // area centred on screen, hanging down to y.
            RectangleF source = new RectangleF(dialogTexture.Width * fadeFrame / 4, 0, dialogTexture.Width / 4, height),
                       target = new RectangleF((ScreenWidth - totalWidth) / 2, y - height2, source.Width, height2),
                       target2 = new RectangleF(target.Left + totalWidth - source.Width, target.Top, target.Width, target.Height);

            batch.DrawSrc(dialogTexture, source, target, HdrColors.White, SpriteEffects.None, 0);
            batch.DrawSrc(dialogTexture, source, target2, HdrColors.White, SpriteEffects.None, 0);

            batch.End();

            // The continue marker shows when the block is fully typed but more text follows; the
            // skip marker shows once CanAdvance allows the next line.
            bool pointerAvailable = !IsFinalBlock() && length == GetCurrentBlockLength(textBlockLine);
            bool skipAvailable = CanAdvance();
            DialogBox.Render(batch, y, current, screenStr, length, textCurLine, ShowCursor & pointerAvailable, ShowCursor & skipAvailable);
        }
    }

    private void Advance(GameInput e)
    {
        // When the mode lets the back button skip cutscenes, input bound to OpenMenu does not
        // advance the dialogue; keyboard input is checked against KbBindings and gamepad input
        // against each bound button.
        if (Core.CurrentMode != null && Core.CurrentMode.CanSkipCutscenesWithBackButton)
        {
            if (Core.ControllerType == ControllerType.Keyboard)
            {
                if (KbBindings.InputOverlapsWith(e, BindType.OpenMenu))
                {
                    return;
                }
            }
            else
            {
                if (GpBindings.CurrentBindings.TryGetValue(BindType.OpenMenu, out var binds) && e.GamepadButton.HasValue)
                {
                    var inputButton = e.GamepadButton.Value;
                    foreach (var bind in binds)
                    {
                        if (bind != null && bind.Value == inputButton)
                        {
                            return;
                        }
                    }
                }
            }

            Advance();
        }
        else
        {
            Advance();
        }
    }
    
    public void Advance()
    {
        // ignores further advances within the same frame
        if (Time.Real == lastAdvanceTime)
        {
            return;
        }

        lastAdvanceTime = Time.Real;

        // Presses during a slide are dropped.
        if (anim != Animation.None) return;

        bool advance = false;
        if (lineIndex >= 0)
        {
            // A press on a partly typed block reveals the whole block; on the final block it also
            // cancels the wait before the next line.
            if (length < GetCurrentBlockLength(textBlockLine))
            {
                length = GetCurrentBlockLength(textBlockLine);
                textCurLine = textBlockLine;
                scrollLines = 0;

                if (IsFinalBlock())
                {
                    textForceAdvanced = true;
                }
            }
            else if (!IsFinalBlock())
            {
                var str = screenStr;
                // Pages forward by up to LinesPerBox lines: with 7 wrapped lines and LinesPerBox
                // 3, block 0 gives 3 and block 3 gives 1; a result of 0 or less moves to the next
                // line.
                scrollLines = Math.Min(LinesPerBox, str.Lines.Count - (textBlockLine + LinesPerBox));
                if (scrollLines > 0)
                {
                    textBlockLine += scrollLines;
                }
                else
                {
                    advance = true;
                }
            }
            else if (CanAdvance())
            {
                advance = true;
            }
            else
            {
                textForceAdvanced = true;
            }
        }
        else
        {
            advance = true;
        }

        if (advance)
        {
            // A new line restarts typing from zero, and Next rewraps the text.
            lineIndex++;
            length = 0;
            elapsedTime = TimeSpan.Zero;
            Next();
        }

        // Past the last line the slide-out starts once from the resting position; the Out check
        // keeps repeated presses from restarting it.
        if (lineIndex >= Sequence.Lines.Count && anim != Animation.Out)
        {
            anim = Animation.Out;
            animSeconds = 0;
            animAlpha = 0;
            y = bottomY;
        }
    }

    private void StopVoice()
    {
        Audio.StopVoiceOver();
    }

    private void Next()
    {
        StopVoice();
        // Clearing these gives each line its own wait and no carried-over forced advance.
        textForceAdvanced = false;
        textFullyShownTime = TimeSpan.Zero;
        if (emotingEntity != null)
        {
            emotingEntity.StopEmoting();
            emotingEntity = null;
        }

        // Past the end nothing is loaded, so the screen string keeps the last line's text for the
        // slide-out.
        if (lineIndex < 0 || lineIndex >= Sequence.Lines.Count) return;

        var line = Current;
        startedVoiceLine = false;

        var str = screenStr;
        // The wrap width depends on the line, so the text is rewrapped for every line.
        str.MaxWidth = DialogBox.GetTextMaxWidth(line);
        str.Value = line.Text;
        str.WordWrap();

        textBlockLine = textCurLine = 0;
    }

    public bool ShowCursor { get; set; }
    public Action OnTick { get; set; }
    public double? CustomInAnimDuration { get; set; }
    public double? CustomOutAnimDuration { get; set; }
    public double? CustomTimePerChar { get; set; }
    
    private void Animate()
    {
        animSeconds += Time.RealElapsed.TotalSeconds;
        if (anim == Animation.In)
        {
            // In slides from topY to bottomY with BackEase.Out, which overshoots before settling;
            // Out returns with SineEase.In, 0.2 seconds by default.
            animAlpha = Clamp(animSeconds / (this.CustomInAnimDuration ?? inAnimDuration), 0, 1);
            y = Round(Lerp(topY, bottomY, BackEase.Out.Ease(animAlpha)));
        }
        else
        {
            animAlpha = Clamp(animSeconds / (this.CustomOutAnimDuration ?? outAnimDuration), 0, 1);
            y = Round(Lerp(bottomY, topY, SineEase.In.Ease(animAlpha)));
        }

        // Finishing the slide-out fades the music back in; either way the manager goes back to
        // typing.
        if (animAlpha >= 1)
        {
            if (anim == Animation.Out)
            {
                Audio.FastFadeInMusic();
            }

            anim = Animation.None;
        }
    }

    public TimeSpan TimePerChar { get; set; }
}
