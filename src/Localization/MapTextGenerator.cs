/*
 * Collects map text entries keyed by ID and holds templates for emitting them as localizable
 * static string fields of a partial MapText class. Varify turns text into a form that contains
 * only ASCII letters and digits.
 */
using System.Collections.Generic;
using System.Text;
using Franca;

namespace RalsaFen.Localization {
    public readonly struct MapTextInfo {
        public readonly string Text;
        public readonly string ID;
        public readonly string Desc;
        public MapTextInfo(string text, string id, string desc) {
            Text = text;
            ID = id;
            Desc = desc;
        }

        public override string ToString() {
            return Text;
        }
    }

    public static class MapTextGenerator {
        /// <summary>
        /// Doubled braces stand for literal braces in composite formatting, and {0} is where the
        /// generated members go.
        /// </summary>
        private const string locaCodeGenTemplate = @"
using Franca;
using Franca.Localization;

namespace RalsaFen.Maps {{
    partial class MapText {{
{0}
    }}
}}
";

        private const string locaCodeGenAttrTemplate = "[Localizable(false, {0})]";
        private const string locaCodeGenAttrTemplateDescNull = "[Localizable(false)]";
        private const string locaCodeGenTextTemplate = "public static string {0} = {1};";

        static Dictionary<string, MapTextInfo> mapText = new Dictionary<string, MapTextInfo>();

        static StringBuilder strBuilder;

        public static void Add(string text, string id, string desc) {
            // A second Add with the same ID replaces the earlier entry.
            mapText[id] = new MapTextInfo(text, id, desc);
        }

        public static void GenerateCodeFile() {
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, in their original order: "Hello, World 2!" becomes
        /// "HelloWorld2". The builder is shared static state, reused and cleared on each call.
        /// </summary>
        public static string Varify(string text) {
            strBuilder = strBuilder ?? new StringBuilder();
            strBuilder.Clear();

            string unvaried = text;

            for (int i = 0; i < unvaried.Length; i++) {
                char c = unvaried[i];

                if (c.IsAsciiLetter() || c.IsDigit()) {
                    strBuilder.Append(c);
                }
            }

            return strBuilder.ToString();
        }
    }
}
