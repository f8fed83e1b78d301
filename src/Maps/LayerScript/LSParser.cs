/*
 * Builds an LSScript from a token list in one pass. Parse repeatedly hands the shared index to
 * ParseCommand, which picks a builder by the command's first token. Each builder takes tokens
 * through Consume, which advances the index only when the token matches and throws
 * LSParseException otherwise. ParseCommand turns any exception into an LSError, and Parse logs it
 * and skips to the end of that command, so one bad command does not stop the rest of the script.
 * Optional trailing arguments are parsed in their own try blocks, so a bad one is warned about and
 * replaced by a default instead of rejecting the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static RalsaFen.Maps.LayerScript.LSTokenizer;

namespace RalsaFen.Maps.LayerScript {
    public static class LSParser {

        #region Parse

        /// <summary>
        /// Returns null for a null or empty list. Commands before the first func go to the function
        /// keyed main, and later ones go to the most recent func.
        /// </summary>
        public static LSScript Parse(List<LSToken> tokens, string name) {
            if (tokens == null || tokens.Count == 0)
                return null;

            LSScript script = new LSScript(name);
            string func = "main";

            int index = 0;
            // Builders stop before the EndCommand token. The next pass sees it in ParseCommand,
            // which skips it and returns null, so each separator costs one iteration. Extra tokens
            // after a complete command start the next pass instead: in yield 5, the 5 becomes an
            // Unexpected number error.
            while (index < tokens.Count && tokens[index].Type != LSTokenType.EOF) {
                LSCommand cmd = ParseCommand(tokens, ref index, name);

                // The post-increment below also consumes the EndCommand itself, and because at
                // least one token is skipped while any remain, an error that did not advance the
                // index cannot repeat forever.
                if (cmd is LSError error) {
                    cmd = null;
                    Warning(name, error.Message, error.Token.Line);
                    // consume remaining tokens
                    while (index < tokens.Count && tokens[index++].Type != LSTokenType.EndCommand);
                }
                // A func header is not stored as a command. It replaces any function of that name
                // with a new, empty LSFunc, so a duplicate discards the earlier body after the
                // warning, and later commands go into the new function.
                if (cmd is LSCmdFunc cmdFunc) {
                    cmd = null;
                    if (script.Funcs.ContainsKey(cmdFunc.Name))
                        Warning(name, "Duplicate func '" + cmdFunc.Name + "'", cmdFunc.Token.Line);
                    script.Funcs[cmdFunc.Name] = new LSFunc(cmdFunc.Name);
                    func = cmdFunc.Name;
                }

                if (cmd != null)
                    script.Funcs[func].Commands.Add(cmd);

                // Labels are added as commands first and then registered, so AddLabel runs with
                // the label already in the command list; a non-null return is a message to warn
                // with.
                if (cmd is LSCmdLabel cmdLabel) {
                    string labelError = script.Funcs[func].AddLabel(cmdLabel, name);
                    if (labelError != null)
                        Warning(name, labelError, cmdLabel.Token.Line);
                }
            }

            return script;
        }

        /// <summary>
        /// Dispatches on the first token of a command. Any exception from a builder becomes an
        /// LSError instead of propagating to Parse.
        /// </summary>
        private static LSCommand ParseCommand(List<LSToken> tokens, ref int index, string name) {
            // main consumer for commands
            LSToken token = tokens[index];
            try {
                switch (token.Type) {
                    case LSTokenType.Func: return FuncCmd(tokens, ref index, name);
                    case LSTokenType.Set: return SetCmd(tokens, ref index, name);
                    case LSTokenType.Label: return LabelCmd(tokens, ref index, name);
                    case LSTokenType.Jump: return JumpCmd(tokens, ref index, name);
                    case LSTokenType.Yield: return YieldCmd(tokens, ref index, name);
                    case LSTokenType.Print: return PrintCmd(tokens, ref index, name);
                    case LSTokenType.Up:
                    case LSTokenType.Down:
                    case LSTokenType.Left:
                    case LSTokenType.Right:
                    case LSTokenType.UpLeft:
                    case LSTokenType.UpRight:
                    case LSTokenType.DownLeft:
                    case LSTokenType.DownRight:
                        return DirectionCmd(tokens, ref index, name);
                    case LSTokenType.Move:
                    case LSTokenType.MoveAbs:
                    case LSTokenType.MoveOrg:
                        return MoveCmd(tokens, ref index, name);
                    case LSTokenType.SetOrg:
                    case LSTokenType.SetOrgAbs:
                        return SetOrgCmd(tokens, ref index, name);
                    case LSTokenType.Shake: return ShakeCmd(tokens, ref index, name);
                    case LSTokenType.Pause: return PauseCmd(tokens, ref index, name);
                    case LSTokenType.PlaySfx: return PlaySfxCmd(tokens, ref index, name);
                    case LSTokenType.End: return EndCmd(tokens, ref index, name);
                    case LSTokenType.Clamp: return ClampCmd(tokens, ref index, name);
                    // Numbers and easing keywords can only follow a command, so meeting one here
                    // means it was left over from the previous command or began the line.
                    case LSTokenType.Value:
                        return new LSError(token, "Unexpected number " + token.Value.ToStringInvariant() + " at start of command, expected command such as 'up', 'shake', or 'pause'");
                    case LSTokenType.In:
                    case LSTokenType.Out:
                    case LSTokenType.InOut:
                    case LSTokenType.Back:
                    case LSTokenType.Bounce:
                    case LSTokenType.Circ:
                    case LSTokenType.Cubic:
                    case LSTokenType.Elastic:
                    case LSTokenType.Quad:
                    case LSTokenType.Sine:
                    case LSTokenType.CircleX:
                    case LSTokenType.CircleY:
                        return new LSError(token, "Unexpected easing keyword " + token.TypeStr + " at start of command, expected command such as 'up', 'move', 'shake', or 'pause'");

                    // Returning null with the index advanced is how a lone separator is skipped;
                    // Parse adds nothing for null.
                    case LSTokenType.EndCommand:
                    // ignore empty commands
                    case LSTokenType.EOF:
                        index++;
                        return null;
                    default:
                        return new LSError(token, "Unknown token of type " + tokens[index].TypeStr + " in layer script in ParseCommand");
                }
            } catch (LSParseException e) {
                return new LSError(e.Token, e.Message);
            } catch (Exception e) {
                // The builder may have advanced before throwing, so the token at the current index
                // is reported; the bounds check keeps the first token if the index has run off the
                // list.
                if (index >= 0 && index < tokens.Count)
                    token = tokens[index];
                return new LSError(token, "An unknown error of type " + e.GetType().FullName + " occurred in layer script: " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine);
            }
        }

        /// <summary>
        /// Tokens that may begin an expression; Consume lists them in the error message when
        /// another token is found.
        /// </summary>
        private static LSTokenType[] expExpected = {
            LSTokenType.Value,
            LSTokenType.Ident,
            LSTokenType.StringLit,
            LSTokenType.ParenOpen,
            LSTokenType.True,
            LSTokenType.False,
            LSTokenType.Pi,
            LSTokenType.Tau,
            LSTokenType.TimeStep
        };

        /// <summary>
        /// Expressions are prefix: a literal, a variable name, or a parenthesised operator name
        /// followed by one or two expressions.
        /// </summary>
        private static LSExp Expression(List<LSToken> tokens, ref int index, string name) {
            LSToken token = Consume(tokens, ref index, expExpected);

            switch (token.Type) {
                case LSTokenType.Value: return new LSExpValue(token.Value);
                case LSTokenType.Ident: return new LSExpDeref(token.Ident);
                case LSTokenType.StringLit: return new LSExpStringLit(token.StringLit);
                // true and false become the numbers 1 and 0.
                case LSTokenType.True: return new LSExpValue(1);
                case LSTokenType.False: return new LSExpValue(0);
                case LSTokenType.Pi: return new LSExpValue(Math.PI);
                case LSTokenType.Tau: return new LSExpValue(Math.PI * 2);
                // TimeStep is read when the script is parsed, so the stored value does not follow
                // later changes to Core.Container.TimeStep.
                case LSTokenType.TimeStep: return new LSExpValue(Core.Container.TimeStep.TotalSeconds);
                // ( f a ) yields LSExpUnary with name f and operand a, and ( f a b ) yields
                // LSExpBinary; operands recurse, so they can be parenthesised too. A third operand
                // fails at the closing-paren Consume.
                case LSTokenType.ParenOpen: {
                        LSToken id = Consume(tokens, ref index, LSTokenType.Ident);
                        LSExp exp = Expression(tokens, ref index, name);
                        // Peek returns default past the end, so a list that ends after the first
                        // operand falls through to the second Expression, which reports the end of
                        // file.
                        if (Peek(tokens, index).Type == LSTokenType.ParenClose) {
                            Consume(tokens, ref index, LSTokenType.ParenClose);
                            return new LSExpUnary(id.Ident, exp);
                        } else {
                            LSExp exp2 = Expression(tokens, ref index, name);
                            Consume(tokens, ref index, LSTokenType.ParenClose);
                            return new LSExpBinary(id.Ident, exp, exp2);
                        }
                    }
            }

            throw new LSParseException(token, "Unexpected token " + token.TypeStr + ", expected expression");
        }

        #endregion

        #region Commands

        /// <summary>
        /// Takes only a name; Parse uses the result to switch the current function.
        /// </summary>
        private static LSCommand FuncCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.Func);
            LSToken id = Consume(tokens, ref index, LSTokenType.Ident);
            return new LSCmdFunc(cmd, id.Ident);
        }

        /// <summary>
        /// Takes a variable name followed by one expression.
        /// </summary>
        private static LSCommand SetCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.Set);
            LSToken variable = Consume(tokens, ref index, LSTokenType.Ident);
            LSExp exp = Expression(tokens, ref index, name);
            return new LSCmdSet(cmd, variable.Ident, exp);
        }

        private static LSCommand LabelCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.Label);
            LSToken label = Consume(tokens, ref index, LSTokenType.Ident);
            return new LSCmdLabel(cmd, label.Ident);
        }

        /// <summary>
        /// The expression after the label is optional. If it fails to parse, the jump keeps a null
        /// expression, and tokens left where the failed parse stopped are then read by Parse as the
        /// start of the next command.
        /// </summary>
        private static LSCommand JumpCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.Jump);
            LSToken label = Consume(tokens, ref index, LSTokenType.Ident);
            LSExp exp = null;
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    exp = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    exp = null;
                }
            }
            return new LSCmdJump(cmd, label.Ident, exp);
        }

        /// <summary>
        /// Takes no arguments; anything after it before EndCommand is parsed as a new command.
        /// </summary>
        private static LSCommand YieldCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.Yield);
            return new LSCmdYield(cmd);
        }

        /// <summary>
        /// Collects expressions up to EndCommand; a failed one stops collection, and the command
        /// keeps those parsed before it. Without an EndCommand the loop meets EOF, which Expression
        /// rejects, ending collection with a warning.
        /// </summary>
        private static LSCommand PrintCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.Print);
            List<LSExp> exps = new List<LSExp>();
            while (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    exps.Add(Expression(tokens, ref index, name));
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    break;
                }
            }
            return new LSCmdPrint(cmd, exps);
        }

        private static LSTokenType[] dirExpected = {
            LSTokenType.Up,
            LSTokenType.Down,
            LSTokenType.Left,
            LSTokenType.Right,
            LSTokenType.UpLeft,
            LSTokenType.UpRight,
            LSTokenType.DownLeft,
            LSTokenType.DownRight
        };

        /// <summary>
        /// Easing families accepted after a move's time. Each must be followed by one of
        /// easeInOutExpected, even CircleX and CircleY, whose formula ignores it.
        /// </summary>
        private static LSTokenType[] easeExpected = {
            LSTokenType.Back,
            LSTokenType.Bounce,
            LSTokenType.Circ,
            LSTokenType.Cubic,
            LSTokenType.Elastic,
            LSTokenType.Quad,
            LSTokenType.Sine,
            LSTokenType.CircleX,
            LSTokenType.CircleY
        };

        private static LSTokenType[] easeInOutExpected = {
            LSTokenType.In,
            LSTokenType.Out,
            LSTokenType.InOut
        };

        /// <summary>
        /// Takes a direction, an amount and a time, with an optional easing pair. If either easing
        /// token is wrong, both are reset to new tokens, so the move gets neither rather than a
        /// half-parsed pair.
        /// </summary>
        private static LSCommand DirectionCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, dirExpected);
            LSExp amount = Expression(tokens, ref index, name);
            LSExp time = Expression(tokens, ref index, name);
            LSToken ease = new LSToken();
            LSToken easeInOut = new LSToken();
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    ease = Consume(tokens, ref index, easeExpected);
                    easeInOut = Consume(tokens, ref index, easeInOutExpected);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    easeInOut = ease = new LSToken();
                }
            }
            return new LSCmdMove(cmd, amount, time, ease.Type, easeInOut.Type);
        }

        private static LSTokenType[] moveExpected = {
            LSTokenType.Move,
            LSTokenType.MoveAbs,
            LSTokenType.MoveOrg
        };

        /// <summary>
        /// Same as DirectionCmd but with separate x and y; in LSCmdMove.Start, the command token
        /// decides whether they are relative to the offset, absolute, or relative to the origin.
        /// </summary>
        private static LSCommand MoveCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, moveExpected);
            LSExp x = Expression(tokens, ref index, name);
            LSExp y = Expression(tokens, ref index, name);
            LSExp time = Expression(tokens, ref index, name);
            LSToken ease = new LSToken();
            LSToken easeInOut = new LSToken();
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    ease = Consume(tokens, ref index, easeExpected);
                    easeInOut = Consume(tokens, ref index, easeInOutExpected);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    easeInOut = ease = new LSToken();
                }
            }
            return new LSCmdMove(cmd, x, y, time, ease.Type, easeInOut.Type);
        }

        private static LSTokenType[] setOrgExpected = {
            LSTokenType.SetOrg,
            LSTokenType.SetOrgAbs
        };

        /// <summary>
        /// x and y are given together or not at all; if either fails, both become null, and
        /// LSCmdSetOrg receives no coordinates.
        /// </summary>
        private static LSCommand SetOrgCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, setOrgExpected);
            LSExp x = null;
            LSExp y = null;
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    x = Expression(tokens, ref index, name);
                    y = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    x = y = null;
                }
            }
            return new LSCmdSetOrg(cmd, x, y);
        }

        /// <summary>
        /// Strength and angle are each optional and default to 3 and 1. A failed strength leaves
        /// the index on the bad token, so the angle attempt reads the same token and may warn a
        /// second time.
        /// </summary>
        private static LSCommand ShakeCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.Shake);
            LSExp strength = null;
            LSExp angle = null;
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    strength = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    strength = null;
                }
            }
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    angle = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    angle = null;
                }
            }
            return new LSCmdShake(cmd, strength ?? new LSExpValue(3), angle ?? new LSExpValue(1));
        }

        /// <summary>
        /// A missing or malformed time defaults to 1.
        /// </summary>
        private static LSCommand PauseCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.Pause);
            LSExp time = null;
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    time = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    time = null;
                }
            }
            return new LSCmdPause(cmd, time ?? new LSExpValue(1));
        }

        /// <summary>
        /// The path is required, and its failure rejects the whole command. Volume and pitch are
        /// optional, default to 1 and are read in that order, so a pitch needs a volume before it.
        /// </summary>
        private static LSCommand PlaySfxCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.PlaySfx);
            LSExp path = Expression(tokens, ref index, name);
            LSExp volume = null;
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    volume = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    volume = null;
                }
            }
            LSExp pitch = null;
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    pitch = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    pitch = null;
                }
            }
            return new LSCmdPlaySfx(cmd, path, volume ?? new LSExpValue(1), pitch ?? new LSExpValue(1));
        }

        private static LSCommand EndCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.End);
            return new LSCmdEnd(cmd);
        }

        /// <summary>
        /// Takes up to four bounds by position, as left, right, bottom and top; omitted ones stay
        /// null, so a bottom bound cannot be given without left and right.
        /// </summary>
        private static LSCommand ClampCmd(List<LSToken> tokens, ref int index, string name) {
            LSToken cmd = Consume(tokens, ref index, LSTokenType.Clamp);
            LSExp leftExp = null;
            LSExp rightExp = null;
            LSExp botExp = null;
            LSExp topExp = null;

            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    leftExp = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    leftExp = null;
                }
            }
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    rightExp = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    rightExp = null;
                }
            }
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    botExp = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    botExp = null;
                }
            }
            if (index < tokens.Count && tokens[index].Type != LSTokenType.EndCommand) {
                try {
                    topExp = Expression(tokens, ref index, name);
                } catch (LSParseException e) {
                    Warning(name, e.Message, e.Token.Line);
                    topExp = null;
                }
            }
            return new LSCmdClamp(cmd, leftExp, rightExp, botExp, topExp);
        }

        #endregion

        #region Utility

        /// <summary>
        /// Returns the token at index and advances past it only when it has the expected type and a
        /// usable payload; on failure the index stays on the offending token. At the end of the
        /// list the last token is reported, since there is no current one.
        /// </summary>
        private static LSToken Consume(List<LSToken> tokens, ref int index, LSTokenType expected) {
            if (index >= tokens.Count)
                throw new LSParseException(tokens.LastOrDefault(), "Unexpected end of file, expected " + expected.GetName());
            LSToken token = tokens[index];
            if (token.Type != expected)
                throw new LSParseException(token, "Unexpected token " + token.TypeStr + ", expected " + expected.GetName());
            // A NaN value, a null or empty identifier and a null string literal are rejected here,
            // so no builder has to check them.
            if (token.Type == LSTokenType.Value && double.IsNaN(token.Value))
                throw new LSParseException(token, "Unexpected NaN value");
            if (token.Type == LSTokenType.Ident && token.Ident == null)
                throw new LSParseException(token, "Unexpected null identifier");
            if (token.Type == LSTokenType.Ident && token.Ident.Length == 0)
                throw new LSParseException(token, "Unexpected empty identifier");
            if (token.Type == LSTokenType.StringLit && token.StringLit == null)
                throw new LSParseException(token, "Unexpected null string literal");
            index++;
            return token;
        }

        /// <summary>
        /// Accepts any of the listed types and names all of them in the error message; its payload
        /// checks match the single-type form.
        /// </summary>
        private static LSToken Consume(List<LSToken> tokens, ref int index, LSTokenType[] expected) {
            if (index >= tokens.Count)
                throw new LSParseException(tokens.LastOrDefault(), "Unexpected end of file, expected one of " + string.Join(", ",
                    expected.Select(t => t.GetName())));
            LSToken token = tokens[index];
            if (!expected.Contains(token.Type))
                throw new LSParseException(token, "Unexpected token " + token.TypeStr + ", expected one of " + string.Join(", ",
                    expected.Select(t => t.GetName())));
            if (token.Type == LSTokenType.Value && double.IsNaN(token.Value))
                throw new LSParseException(token, "Unexpected NaN value");
            if (token.Type == LSTokenType.Ident && token.Ident == null)
                throw new LSParseException(token, "Unexpected null identifier");
            if (token.Type == LSTokenType.Ident && token.Ident.Length == 0)
                throw new LSParseException(token, "Unexpected empty identifier");
            if (token.Type == LSTokenType.StringLit && token.StringLit == null)
                throw new LSParseException(token, "Unexpected null string literal");
            index++;
            return token;
        }

        /// <summary>
        /// Looks ahead without consuming; an out-of-range index gives default rather than throwing.
        /// </summary>
        private static LSToken Peek(List<LSToken> tokens, int index) {
            if (index < 0 || index >= tokens.Count)
                return default;
            return tokens[index];
        }

        /// <summary>
        /// Writes to the console; a name for which IsNullOrEmpty holds is reported as an unnamed
        /// script.
        /// </summary>
        public static void Warning(string name, string message, int line) {
            if (name.IsNullOrEmpty())
                Console.WriteLine(message + " on line " + line.ToStringInvariant() + " in unnamed layer script");
            else
                Console.WriteLine(message + " on line " + line.ToStringInvariant() + " in layer script '" + name + "'");
        }

        #endregion
    }
}
