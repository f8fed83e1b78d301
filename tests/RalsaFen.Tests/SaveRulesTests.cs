/*
 * Round-trips values through BinJsonWriter and BinJsonReader over in-memory streams, pins the
 * exact bytes chosen for small numbers, and checks that both sides throw on misuse or malformed
 * input. Write hands a fresh writer to a callback and returns the bytes, and Read parses those
 * bytes back into a JVal. The last test instead parses text JSON and exercises the JVal load
 * getters and their fallbacks.
 */
using System;
using System.IO;
using Xunit;

namespace RalsaFen.Tests
{
    /// <summary>
    /// The binary JSON the saves use (src/BinJsonWriter.cs, src/BinJsonReader.cs): what is written
    /// reads back, each number takes its narrowest tag, and calls out of order or broken data fail.
    /// </summary>
    public class SaveRulesTests
    {
        static byte[] Write(Action<BinJsonWriter> write)
        {
            var stream = new MemoryStream();
            // The bytes are copied only after the using block ends, so they are taken once the
            // writer has been disposed.
            using (var writer = new BinJsonWriter(stream))
                write(writer);
            return stream.ToArray();
        }

        static JVal Read(byte[] data) => new BinJsonReader().Read(new MemoryStream(data));

        [Fact]
        public void WhatTheWriterWritesReadsBackWithEveryNumberWidth()
        {
            // The values sit on both sides of the byte, 16-bit, 32-bit and 2^40 magnitudes, in
            // both signs, plus a fraction, so the round trip covers each width the writer may
            // pick.
            var numbers = new double[] { 7, 200, -100, 60000, -30000, 4000000000, -2000000000, 1099511627776, -1099511627776, 1.5 };
            var data = Write(w =>
            {
                using (w.OpenObject())
                {
                    w.Write("name", "Ralsa \u00e9");
                    w.Write("flags", new JVal(true));
                    w.WriteNull("none");
                    using (w.OpenArray("nums"))
                        foreach (var n in numbers)
                            w.Write(n);
                    using (w.OpenObject("inner"))
                        w.Write("off", false);
                }
            });

            var v = Read(data);

            Assert.Equal("Ralsa \u00e9", (string)v["name"]);
            Assert.True(v["flags"].IsTrue);
            Assert.True(v.ContainsKey("none") && v["none"].IsNull);
            // The comparison is exact on doubles, so every width has to restore its value without
            // loss.
            Assert.Equal(numbers, v["nums"].AsArray().ConvertAll(n => (double)n).ToArray());
            Assert.True(v["inner"]["off"].IsFalse);
        }

        [Fact]
        public void NumbersTakeTheNarrowestTag()
        {
            // A single digit is its own one-byte encoding, 200 takes 'B' plus one unsigned byte,
            // and -5 takes 'b' plus its two's-complement byte, 251.
            Assert.Equal(new byte[] { (byte)'7' }, Write(w => w.Write(7)));
            Assert.Equal(new byte[] { (byte)'B', 200 }, Write(w => w.Write(200)));
            Assert.Equal(new byte[] { (byte)'b', unchecked((byte)-5) }, Write(w => w.Write(-5)));
            // Only the tag byte is checked for the fraction, not the bytes that follow it.
            Assert.Equal((byte)'D', Write(w => w.Write(0.25))[0]);
        }

        [Fact]
        public void WriterRefusesCallsOutOfOrder()
        {
            var w = new BinJsonWriter(new MemoryStream());
            var obj = w.OpenObject();
            // an object entry needs its key first
            Assert.Throws<InvalidOperationException>(() => w.Write(1));
            w.WriteKey("k");
            // a key must not be left without its value
            Assert.Throws<InvalidOperationException>(() => w.WriteKey("k2"));
            w.Write(1);
            // This close is balanced by the value written just before it, so it succeeds.
            obj.Dispose();
            // a closer used twice
            Assert.Throws<InvalidOperationException>(() => obj.Dispose());
        }

        [Fact]
        public void ReaderRefusesTruncatedOrMismatchedData()
        {
            // With no closer the stream runs out, which is a different exception from a wrong
            // closer ('}' for '['), a number where an object key belongs, or an unknown tag.
            Assert.Throws<EndOfStreamException>(() => Read(new byte[] { (byte)'[', (byte)'1' }));
            Assert.Throws<InvalidOperationException>(() => Read(new byte[] { (byte)'[', (byte)'1', (byte)'}' }));
            Assert.Throws<InvalidOperationException>(() => Read(new byte[] { (byte)'{', (byte)'1', (byte)'}' }));
            Assert.Throws<InvalidOperationException>(() => Read(new byte[] { (byte)'?' }));
        }

        [Fact]
        public void LoadGettersFallBackOnWrongTypesAndRefuseANonObjectParent()
        {
            var json = JVal.Parse("{\"i\":3,\"f\":1.5,\"s\":\"3\",\"list\":[\"a\",1,\"b\"],\"notList\":\"a\"}");

            Assert.Equal(3, json.GetInt("i", -1));
            // A non-integer number gets the fallback rather than an exception, while a non-object
            // parent throws.
            Assert.Equal(-1, json.GetInt("f", -1));
            Assert.Throws<SaveCorruptionException>(() => json["list"].GetInt("i", -1));
            // GetStrings drops the non-string 1, returns empty for a missing key, and throws when
            // the key holds something other than a list.
            Assert.Equal(new[] { "a", "b" }, json.GetStrings("list"));
            Assert.Empty(json.GetStrings("missing"));
            Assert.Throws<SaveCorruptionException>(() => json.GetStrings("notList"));
        }
    }
}
