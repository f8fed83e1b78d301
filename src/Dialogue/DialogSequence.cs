/*
 * Builds a dialogue sequence's lines on first access. Subclasses give text, speaker and voice file
 * through FillLines, and GetLines turns each entry into a DialogState with the speaker's portrait
 * and a mirror flag. The result is cached, so FillLines runs only on the first read of Lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;
using Franca.Gui;
using RalsaFen.Scenes;

namespace RalsaFen.Dialogue;

public abstract class DialogSequence
{
    public readonly struct DialogInfo
    {
        public readonly string Text;
        public readonly string Character;
        public readonly string VoiceFile;

        public DialogInfo(string text, string character, string voiceFile = null)
        {
            Text = text;
            Character = character;
            VoiceFile = voiceFile;
        }
    }
    
    private List<DialogState> lines;
    private List<DialogInfo> lineInfo;

    public DialogSequence(string povChar, bool povMirrored = false)
    {
        PovCharacter = povChar;
        PovMirrored = povMirrored;
    }

    /// <summary>
    /// Subclasses add entries in playback order; the default adds none.
    /// </summary>
    protected virtual void FillLines(List<DialogInfo> lines) { }

    private List<DialogState> GetLines()
    {
        lineInfo = lineInfo ?? new List<DialogInfo>();
        lineInfo.Clear();
        FillLines(lineInfo);

        lines = new List<DialogState>();
        for (int i = 0; i < lineInfo.Count; i++)
        {
            var info = lineInfo[i];
            var text = info.Text;
            var character = info.Character;

            var chr = Character.GetCharacter(character);
            // A line belongs to the point-of-view speaker when its character key or display name
            // matches PovCharacter ignoring case; those lines get PovMirrored and all others its
            // opposite.
            var isPov = StringHelper.CaseInsensitiveComparer.Equals(character, PovCharacter) || StringHelper.CaseInsensitiveComparer.Equals(chr.DisplayName, PovCharacter);
            SubTexture portrait = null;

            // A portrait that fails to load is logged, and the line is kept without one.
            try
            {
                if (chr.Portrait != AssetType.None)
                {
                    portrait = Assets.Get<SubTexture>(chr.Portrait);
                }
            }
            catch
            {
                portrait = null;
                System.Console.WriteLine($"Warning! Invalid portrait for character '{chr.DisplayName}' (internal name '{chr.InternalName}'), with portrait type {chr.Portrait}");
            }

            var state = new PortraitState(portrait);

            // Only text holding both [[ and ]] goes through StringMacros.ProcessBinds.
            if (text.Contains("[[") && text.Contains("]]"))
            {
                text = StringMacros.ProcessBinds(text);
            }

            lines.Add(new DialogState(chr, state, isPov ? PovMirrored : !PovMirrored, text, info.VoiceFile));
        }

        // An empty sequence gets one error line so Lines is never empty, which
        // DialogManager.Current needs for its Count - 1 clamp.
        if (lines.Count == 0)
        {
            lines.Add(new DialogState(Character.GetCharacter("None"), default, false, "Error: empty dialogue sequence!"));
        }

        return lines;
    }

    public List<DialogState> Lines => lines != null ? lines : (lines = GetLines());

    public string PovCharacter { get; set; }
    public bool PovMirrored { get; set; }
}
