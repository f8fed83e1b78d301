// Stand-in for the Franca engine's Franca.Text Regex, Match and RegexFlags (written from their callers).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Franca.Text
{
    public enum RegexFlags
    {
        /// <summary>Matches without regard to the current culture.</summary>
        Ordinal
    }

    public class Regex
    {
        private readonly System.Text.RegularExpressions.Regex regex;

        public Regex(string pattern, RegexFlags flags)
        {
            this.regex = new System.Text.RegularExpressions.Regex(pattern, RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Every match in the input, in order.
        /// </summary>
        public IEnumerable<Match> Match(string input)
        {
            foreach (System.Text.RegularExpressions.Match m in this.regex.Matches(input))
            {
                yield return new Match(m.Index, m.Value);
            }
        }
    }

    public class Match
    {
        public Match(int index, string value)
        {
            this.Index = index;
            this.Value = value;
        }

        public int Index { get; }

        public string Value { get; }

        public static explicit operator string(Match match)
        {
            return match.Value;
        }
    }
}
