using System;
using Franca;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// The game's JSON value (src/JVal.cs): what its parser accepts and refuses, and that Stringify
    /// writes text the parser reads back to the same tree.
    /// </summary>
    public class JsonRulesTests
    {
        [Fact]
        public void ParseReadsEveryKindOfValueWithEscapesAndExponents()
        {
            var v = JVal.Parse(" {\"a\":[0, -12.5e2, 3E+1, true, false, null], \"s\":\"q\\\"b\\\\n\\n\\u00e9\\/\", \"o\":{ }, \"e\":[ ]}");

            Assert.True(v.IsObject);
            Assert.Equal(4, v.Count);
            var a = v["a"];
            Assert.Equal(6, a.Count);
            Assert.Equal(0.0, (double)a[0]);
            Assert.Equal(-1250.0, (double)a[1]);
            Assert.Equal(30.0, (double)a[2]);
            Assert.True(a[3].IsTrue);
            Assert.True(a[4].IsFalse);
            Assert.True(a[5].IsNull);
            Assert.Equal("q\"b\\n\n\u00e9/", (string)v["s"]);
            Assert.True(v["o"].IsObject && v["o"].Count == 0);
            Assert.True(v["e"].IsArray && v["e"].Count == 0);
        }

        [Fact]
        public void ParseSkipsTrailingWhitespaceAndRefusesAnythingElseAfterTheValue()
        {
            Assert.Equal(1.0, (double)JVal.Parse("{\"a\":1} \n")["a"]);
            Assert.Throws<InvalidFormatException>(() => JVal.Parse("[1]x"));
        }

        [Theory]
        [InlineData("[1,]")]                // value required after ','
        [InlineData("{\"a\":1,}")]          // key required after ','
        [InlineData("{\"a\" 1}")]           // ':' missing
        [InlineData("{1:2}")]               // key is not a string
        [InlineData("[1 2]")]               // ',' or ']' missing
        [InlineData("\"a\\qb\"")]           // unknown escape
        [InlineData("\"\\u12g4\"")]         // bad hex digit
        [InlineData("\"a\nb\"")]            // raw control character in a string
        [InlineData("1.")]                  // fraction needs a digit
        [InlineData("1e")]                  // exponent needs a digit
        [InlineData("tru")]                 // literal cut short
        [InlineData("[1")]                  // end of input inside an array
        [InlineData("")]                    // no value at all
        public void ParseRejectsMalformedText(string text)
        {
            Assert.Throws<InvalidFormatException>(() => JVal.Parse(text));
        }

        [Fact]
        public void StringifyWritesMinifiedJsonThatParsesBackToTheSameTree()
        {
            var obj = JVal.NewObject();
            obj["n"] = new JVal(-1.5);
            obj["s"] = new JVal("say \"hi\"\\\t\u0001");
            var arr = JVal.NewArray();
            arr.Add(new JVal(7L));
            arr.Add(JVal.True);
            arr.Add(JVal.Null);
            arr.Add(JVal.NewObject());
            obj["arr"] = arr;

            var text = obj.Stringify();
            var back = JVal.Parse(text);

            Assert.Equal("{\"n\":-1.5,\"s\":\"say \\\"hi\\\"\\\\\\t\\u0001\",\"arr\":[7,true,null,{}]}", text);
            Assert.Equal(text, back.Stringify());
            Assert.Equal("say \"hi\"\\\t\u0001", (string)back["s"]);
        }
    }
}
