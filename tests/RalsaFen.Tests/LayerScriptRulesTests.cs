/*
 * Tests take layer scripts from text to running commands: LSTokenizer splits the text into tokens,
 * LSScript.LoadFrom builds functions of commands that are looked up by name in Funcs, and
 * LSRuntime runs them against a new MapLayer and keeps the variables that GetVar reads back. Eval
 * wraps an expression in a one-line set command and runs that one command directly, so each
 * expression is checked without the run loop.
 */
using System;
using System.IO;
using System.Linq;
using RalsaFen.Maps;
using RalsaFen.Maps.LayerScript;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// The layer-script language of moving map layers (src/Maps/LayerScript): tokens, prefix
    /// expressions, the run loop with labels and jumps, and how a bad line is reported and dropped.
    /// </summary>
    public class LayerScriptRulesTests
    {
        static double Eval(string expression)
        {
            var script = LSScript.LoadFrom("set v " + expression, "test");
            var func = script.Funcs[LSScript.MainFunc];
            var runtime = new LSRuntime(new MapLayer());
            // Single also checks that exactly one command was loaded, and Run must report success
            // before the variable is read.
            Assert.True(func.Commands.Single().Run(script, func, runtime));
            return runtime.GetVar("v", func);
        }

        [Fact]
        public void TokensFoldCaseButStringLiteralsKeepTheirText()
        {
            var tokens = LSTokenizer.Tokenize("PRINT \"Hello  World\" -2.5 # comment (\n\nJump Top", "test");

            Assert.Equal(new[] { LSTokenType.Print, LSTokenType.StringLit, LSTokenType.Value, LSTokenType.EndCommand,
                LSTokenType.Jump, LSTokenType.Ident, LSTokenType.EndCommand, LSTokenType.EOF }, tokens.Select(t => t.Type));
            Assert.Equal("Hello  World", tokens[1].StringLit);
            // A minus sign in front of a number stays part of one Value token.
            Assert.Equal(-2.5f, tokens[2].Value);
            Assert.Equal("top", tokens[5].Ident);
            Assert.Equal(3, tokens[5].Line);
        }

        [Fact]
        public void PrefixExpressionsEvaluateAsDefined()
        {
            // Worked from the inside out: 7 - 4.5 = 2.5, then 2 * 2.5 = 5, then 1 + 5 = 6.
            Assert.Equal(6, Eval("(+ 1 (* 2 (- 7 4.5)))"));
            Assert.Equal(-3, Eval("(- 3)"));
            Assert.Equal(1, Eval("(and (< 1 2) (>= 2 2))"));
            Assert.Equal(1, Eval("(not 2)"));
            Assert.Equal(3, Eval("(round 2.5)"));
            Assert.Equal(5, Eval("\"hello\""));
            // An unknown operator evaluates to 0 instead of failing the load.
            Assert.Equal(0, Eval("(nosuchop 1 2)"));
        }

        [Fact]
        public void JumpLoopsBackToItsLabelUntilTheConditionFails()
        {
            // n takes the values 1, 2 and 3; at 3 the condition (< n 3) is false, so control falls
            // through to set done.
            var script = LSScript.LoadFrom("set n 0\nlabel top\nset n (+ n 1)\njump top (< n 3)\nset done 1\nend", "test");
            var layer = new MapLayer();
            var runtime = new LSRuntime(layer);

            // One frame of 1/60 s is enough for the whole loop and the end to run.
            runtime.Run(script, TimeSpan.FromSeconds(1 / 60.0));

            var func = script.Funcs["MAIN"];
            Assert.Equal(3, runtime.GetVar("n", func));
            Assert.Equal(1, runtime.GetVar("done", func));
            // After the run, CmdIndex is left pointing at the end command.
            Assert.IsType<LSCmdEnd>(func.Commands[runtime.CmdIndex]);
        }

        [Fact]
        public void ASyntaxErrorIsReportedWithItsLineAndOnlyThatCommandIsDropped()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // The load reports its errors on Console.Out, and finally puts the old writer back
            // even if LoadFrom throws.
            Console.SetOut(output);
            LSScript script;
            try
            {
                script = LSScript.LoadFrom("set a 1\nset x (+ 1 2\nset y 5", "bad");
            }
            finally
            {
                Console.SetOut(console);
            }

            var commands = script.Funcs["main"].Commands;
            Assert.Equal(new[] { "a", "y" }, commands.Cast<LSCmdSet>().Select(c => c.VarName));
            Assert.Contains("on line 2 in layer script 'bad'", output.ToString());
        }
    }
}
