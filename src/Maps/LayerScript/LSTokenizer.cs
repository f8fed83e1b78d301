/*
 * Turns layer-script source into a flat token list. Each non-empty line is split by one regular
 * expression, and the pieces are lowercased and classified as comment, number, string literal,
 * operator, keyword or identifier. An EndCommand token closes each line, and an EOF token ends the
 * list. Problems are reported to the console through Warning and the offending piece is dropped,
 * so tokenizing does not stop early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Franca;
using Franca.Text;

namespace RalsaFen.Maps.LayerScript {
    public static class LSTokenizer {
        /// <summary>
        /// One match per token: "#", parens, operators, a "-" together with the non-space text
        /// after it up to any ")" (so "-5" stays one number), a quote, or a run of other non-space characters.
        /// </summary>
        private static Regex regex = new Regex("(#|\\(|\\)|\\+|-[^\\s)]*|\\*|\\/|\"|[^\\s#()+\\-*/\"]+)", RegexFlags.Ordinal);
        private static StringBuilder _stringBuilder;
        /// <summary>
        /// The two-character CR LF break is listed first so it splits once, rather than as a CR and
        /// an LF with an empty line between them.
        /// </summary>
        private static string[] lineSplitChars = new string[] {
            "\r\n",
            "\r",
            "\n"
        };
        private static StringBuilder stringBuilder => _stringBuilder ?? (_stringBuilder = new StringBuilder());

        /// <summary>
        /// Line numbers start at 1. Empty lines are skipped with no EndCommand, but a line holding
        /// only spaces or a comment still ends with one.
        /// </summary>
        public static List<LSToken> Tokenize(string source, string name) {
            source = source.StripByteOrderMark();
            List<LSToken> tokens = new List<LSToken>();

            string[] lines = source.Split(lineSplitChars, StringSplitOptions.None);
            for (int l = 1; l <= lines.Length; l++) {
                string line = lines[l - 1];
                if (line.Length == 0) continue;

                List<Franca.Text.Match> matches = regex.Match(line).ToList();
                for (int i = 0; i < matches.Count; i++) {
                    Franca.Text.Match match = matches[i];
                    
                    // Lowercasing makes keywords case-insensitive and also lowercases identifiers.
                    // String literal values are cut from the raw line, so they keep their case.
                    string text = match.Value.ToLowerInvariant();
                    
                    // handle comments
                    if (text[0] == '#') {
                        // ignore remainder of line
                        break;
                    }
                    
                    // handle numbers
                    if ((text[0] >= '0' && text[0] <= '9') || (text[0] == '-' && text.Length > 1)) {
                        double number;
                        if (!text.TryParseNumber(out number)) {
                            Warning(name, $"Invalid number '{text}' on line {l}");
                        } else {
                            // Stored as a float, so the parsed double loses precision.
                            tokens.Add(new LSToken((float) number, l));
                        }
                        continue;
                    }
                    
                    // handle string literals
                    if (text == "\"") {
                        // The pieces the expression made inside the quotes are skipped by
                        // advancing i until a quote piece not preceded by a backslash is found. A
                        // # inside quotes therefore belongs to the string, and an escaped quote
                        // stays in the value along with its backslash.
                        int start = match.Index + 1; // +1 to exclude starting quote
                        int end = -1;

                        stringBuilder.Clear();

                        while (++i < matches.Count) {
                            if ((string) matches[i] == "\"") {
                                end = matches[i].Index;
                                if (end >= 1 && line[end - 1] != '\\') break;
                                else end = -1;
                            }
                        }

                        // Without a closing quote, a warning is logged and the end is set to the
                        // line's last index.
                        if (end < 0) {
                            Warning(name, $"Unterminated string literal on line {l}");
                            end = line.Length - 1;
                        }

                        string value, original;

                        // Example: for print "hi there", the opening quote is at 6, so start is 7.
                        // The closing quote at 15 gives length 8 and the value hi there. The
                        // original text spans 10 characters from index 6, including both quotes.
                        int totalLength = end - start;
                        totalLength = Math.Min(totalLength, line.Length - start);
                        
                        // Two adjacent quotes give length 0, an empty value, and an original made
                        // of just the two quotes.
                        if (totalLength <= 0) {
                            value = "";
                            original = "\"\"";
                        } else {
                            value = line.Substring(start, totalLength);
                            // The original text adds back one character on each side for the
                            // quotes, clamped to the line.
                            int origStart = Math.Max(0, start - 1);
                            int totalOLength = Math.Min(totalLength + 2, line.Length - origStart);
                            original = line.Substring(origStart, totalOLength);
                        }

                        tokens.Add(new LSToken(value, original, l));
                        continue;
                    }
                    
                    switch(text) {
                        // special characters
                        case "(": tokens.Add(new LSToken(LSTokenType.ParenOpen, l)); break;
                        case ")": tokens.Add(new LSToken(LSTokenType.ParenClose, l)); break;
                        
                        // mathematical operators
                        case "+":
                        case "-":
                        case "*":
                        case "/":
                        
                        // comparison operators
                        case "==":
                        case "!=":
                        case ">":
                        case "<":
                        case ">=":
                        case "<=":
                            // Operators are stored as identifier tokens carrying their text. The
                            // expression treats =, !, < and > as ordinary characters, so
                            // comparisons need spaces around them; x>=1 becomes one identifier.
                            // Only a lone minus lands here, since a minus with text after it was
                            // handled as a number.
                            tokens.Add(new LSToken(text, l));
                            break;
                            
                        // keywords
                        case "func":       tokens.Add(new LSToken(LSTokenType.Func, l)); break;
                        case "set":        tokens.Add(new LSToken(LSTokenType.Set, l)); break;
                        case "label":      tokens.Add(new LSToken(LSTokenType.Label, l)); break;
                        case "jump":       tokens.Add(new LSToken(LSTokenType.Jump, l)); break;
                        case "yield":      tokens.Add(new LSToken(LSTokenType.Yield, l)); break;
                        case "print":      tokens.Add(new LSToken(LSTokenType.Print, l)); break;
                        
                        // direction literals
                        case "up":         tokens.Add(new LSToken(LSTokenType.Up, l)); break;
                        case "down":       tokens.Add(new LSToken(LSTokenType.Down, l)); break;
                        case "left":       tokens.Add(new LSToken(LSTokenType.Left, l)); break;
                        case "right":      tokens.Add(new LSToken(LSTokenType.Right, l)); break;
                        case "upleft":     tokens.Add(new LSToken(LSTokenType.UpLeft, l)); break;
                        case "upright":    tokens.Add(new LSToken(LSTokenType.UpRight, l)); break;
                        case "downleft":   tokens.Add(new LSToken(LSTokenType.DownLeft, l)); break;
                        case "downright":  tokens.Add(new LSToken(LSTokenType.DownRight, l)); break;
                        
                        // commands
                        case "move":       tokens.Add(new LSToken(LSTokenType.Move, l)); break;
                        case "moveabs":    tokens.Add(new LSToken(LSTokenType.MoveAbs, l)); break;
                        case "moveorg":    tokens.Add(new LSToken(LSTokenType.MoveOrg, l)); break;
                        case "setorg":     tokens.Add(new LSToken(LSTokenType.SetOrg, l)); break;
                        case "setorgabs":  tokens.Add(new LSToken(LSTokenType.SetOrgAbs, l)); break;
                        case "shake":      tokens.Add(new LSToken(LSTokenType.Shake, l)); break;
                        case "pause":      tokens.Add(new LSToken(LSTokenType.Pause, l)); break;
                        case "playsfx":    tokens.Add(new LSToken(LSTokenType.PlaySfx, l)); break;
                        case "end":        tokens.Add(new LSToken(LSTokenType.End, l)); break;
                        
                        // functions
                        case "clamp":      tokens.Add(new LSToken(LSTokenType.Clamp, l)); break;
                       
                        // constants
                        case "true":       tokens.Add(new LSToken(LSTokenType.True, l)); break;
                        case "false":      tokens.Add(new LSToken(LSTokenType.False, l)); break;
                        case "pi":         tokens.Add(new LSToken(LSTokenType.Pi, l)); break;
                        case "tau":        tokens.Add(new LSToken(LSTokenType.Tau, l)); break;
                        case "timestep":   tokens.Add(new LSToken(LSTokenType.TimeStep, l)); break;
                        
                        // direction / easing constants
                        case "in":         tokens.Add(new LSToken(LSTokenType.In, l)); break;
                        case "out":        tokens.Add(new LSToken(LSTokenType.Out, l)); break;
                        case "inout":      tokens.Add(new LSToken(LSTokenType.InOut, l)); break;
                        
                        // easing constants
                        case "back":       tokens.Add(new LSToken(LSTokenType.Back, l)); break;
                        case "bounce":     tokens.Add(new LSToken(LSTokenType.Bounce, l)); break;
                        case "circ":       tokens.Add(new LSToken(LSTokenType.Circ, l)); break;
                        case "cubic":      tokens.Add(new LSToken(LSTokenType.Cubic, l)); break;
                        case "elastic":    tokens.Add(new LSToken(LSTokenType.Elastic, l)); break;
                        case "quad":       tokens.Add(new LSToken(LSTokenType.Quad, l)); break;
                        case "sine":       tokens.Add(new LSToken(LSTokenType.Sine, l)); break;
                        
                        // turtle constants
                        case "circlex":    tokens.Add(new LSToken(LSTokenType.CircleX, l)); break;
                        case "circley":    tokens.Add(new LSToken(LSTokenType.CircleY, l)); break;
                        
                        // otherwise
                        default:
                            // Anything else becomes an identifier if it starts with a letter.
                            // Otherwise it is reported and dropped, as with "_x" or "!".
                            if ((text[0] >= 'a' && text[0] <= 'z') || (text[0] >= 'A' && text[0] <= 'Z')) {
                                tokens.Add(new LSToken(text, l));
                            } else {
                                Warning(name, $"Unknown token '{text}' on line {l}");
                            }
                            break;
                            
                    }
                }

                // Marks the end of the line's command. A comment breaks out of the piece loop but
                // still reaches this line.
                tokens.Add(new LSToken(LSTokenType.EndCommand, l));
            }
            
            // EOF uses line -1, since it belongs to no source line.
            tokens.Add(new LSToken(LSTokenType.EOF, -1));
            return tokens;
        }

        /// <summary>
        /// Prints the message with the script's name, or says the script is unnamed when the name
        /// is null or empty.
        /// </summary>
        public static void Warning(string name, string message) {
            if (name.IsNullOrEmpty()) {
                Console.WriteLine(message + " in unnamed layer script");
            } else {
                Console.WriteLine(message + " in layer script '" + name + "'");
            }
        }
    }
}
