/*
 * Holds one dialogue line with its speaker, portrait, mirror flag and voice-over file, and
 * normalises the text at construction so the ellipsis character becomes three periods and curly
 * quotes become straight ones.
 */
using System;
using System.Linq;
using System.Text;
using RalsaFen.Scenes;
using static Franca.StringHelper;

namespace RalsaFen.Dialogue;

public readonly struct DialogState
{
    /// <summary>
    /// One builder per thread, cleared and reused for each construction, so states built on
    /// different threads do not share it.
    /// </summary>
    [ThreadStatic]
    private static StringBuilder _str;
    private static StringBuilder stringBuilder => _str ?? (_str = new StringBuilder());

    public readonly PortraitState Portrait;
    public readonly Character Character;
    public readonly bool Mirror;
    public readonly string VoiceOver;

    private readonly string text;

    public DialogState(Character character, PortraitState portrait, bool mirror, string text, string voiceOver = null)
    {
        this.Portrait = portrait;
        // A null character falls back to the None character.
        this.Character = character ?? Character.GetCharacter("None");
        this.Mirror = mirror;
        this.VoiceOver = voiceOver;
        this.text = null;

        if (text != null)
        {
            var str = stringBuilder;
            str.Clear();
            str.Append(text.Replace("…", "..."));

            // Quotes are replaced in place, one character for one; the ellipsis was expanded first
            // because it changes the length.
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                switch (c)
                {
                    case '’':
                    case '‘':
                        str[i] = '\'';
                        break;
                    case '“':
                    case '”':
                        str[i] = '"';
                        break;
                }
            }

            this.text = str.ToString();
        }
    }

    /// <summary>
    /// A state built with null text, or a default struct, returns an empty string.
    /// </summary>
    public string Text => this.text ?? "";
}
