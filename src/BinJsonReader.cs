/*
 * Decodes a binary, tag-prefixed encoding of JSON-like data into a JVal tree, read from a file
 * path or a stream. Each value starts with one byte taken as a char tag. ReadValue switches on
 * that tag and calls itself for array elements and object values, while ReadKey reads object keys.
 * The closing tags ']' and '}' come back as results with no value, and that is how the container
 * loops find their end. Both Read overloads put a new BinaryReader in the shared field that the
 * private readers use, then dispose it, so one Read call must finish before another starts on the
 * same instance.
 */
using System;
using System.IO;

namespace RalsaFen
{
    public class BinJsonReader
    {
        /// <summary>
        /// Holds the reader for the current Read call only. It is disposed when that call returns
        /// and replaced by the next call.
        /// </summary>
        private BinaryReader reader;

        public JVal Read(string file)
        {
            // FileMode.Open requires the file to already exist, and FileAccess.Read opens it
            // read-only.
            using (reader = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)) )
            {
                var res = ReadValue();
                // A top-level closing tag produces no value and is rejected here. Unknown tags
                // throw inside ReadValue instead.
                if (!res.HasValue) throw new InvalidOperationException("Error in " + typeof(BinJsonReader).Name + ".Read: missing data");
                return res.Value;
            }
        }

        public JVal Read(Stream stream)
        {
            // The BinaryReader is created without leaveOpen, so disposing it also closes the
            // caller's stream.
            using (reader = new BinaryReader(stream))
            {
                var res = ReadValue();
                if (!res.HasValue) throw new InvalidOperationException("Error in " + typeof(BinJsonReader).Name + ".Read: missing data");
                return res.Value;
            }
        }

        /// <summary>
        /// Pairs the tag that was read with its decoded value. When HasValue is false, a closing
        /// tag was read and Value is left as JVal.Null.
        /// </summary>
        private readonly struct ReadResult
        {
            public readonly JVal Value;
            public readonly char Token;

            public readonly bool HasValue;

            public ReadResult(char token, JVal value)
            {
                Value = value;
                Token = token;
                HasValue = true;
            }

            public ReadResult(char token)
            {
                Value = JVal.Null;
                Token = token;
                HasValue = false;
            }
            
            public override string ToString() => $"{Token}:{Value}";
        }

        private ReadResult ReadValue()
        {
            // ReadByte throws EndOfStreamException at the end of the data, so truncated input
            // fails here rather than returning a partial result.
            var token = (char)reader.ReadByte();
            switch (token)
            {
                case '[':
                    {
                        var arr = JVal.NewArray();
                        // Reads elements until a ']' tag arrives. For example, the bytes '[' '1'
                        // 'T' ']' decode to the array [1, true]. A '}' inside an array throws.
                        for (;;)
                        {
                            var res = ReadValue();
                            if (!res.HasValue)
                            {
                                if (res.Token == ']') break;
                                throw new InvalidOperationException($"Unexpected token '{res.Token}' in {typeof(BinJsonReader).Name}.ReadValue: expected value");
                            }
                            arr.Add(res.Value);
                        }
                        return new ReadResult('[', arr);
                    }
                
                case ']': return new ReadResult(']');
                
                case '{':
                {
                    var obj = JVal.NewObject();
                    for (;;)
                    {
                        // A ']' here returns no value, but only '}' ends the object, so the ']'
                        // falls through to the throw.
                        var res = ReadKey();
                        if (!res.HasValue)
                        {
                            if (res.Token == '}') break;
                            throw new InvalidOperationException($"Unexpected token '{res.Token}' in {typeof(BinJsonReader).Name}.ReadValue: expected key");
                        }

                        if (!res.Value.IsString) 
                            throw new InvalidOperationException("Unexpected non-string key in " + typeof(BinJsonReader).Name + ".ReadValue");
                        
                        var res2 = ReadValue();
                        if (!res2.HasValue) throw new InvalidOperationException($"Unexpected token '{res.Token}' in {typeof(BinJsonReader).Name}.ReadValue: expected value");
                        
                        var key = (string) res.Value;
                        obj[key] = res2.Value;
                    }
                    return new ReadResult('{', obj);
                }
                
                case '}': return new ReadResult('}');
                
                case 'S':
                {
                    // BinaryReader.ReadString reads a 7-bit-encoded length prefix, then that many
                    // UTF-8 bytes.
                    var val = new JVal(reader.ReadString());
                    return new ReadResult('S', val);
                }
                
                case 'T': return new ReadResult('T', JVal.True);
                
                case 'F': return new ReadResult('F', JVal.False);
                
                case 'N': return new ReadResult('N', JVal.Null);
                
                // Digit tags '0' to '9' carry their value in the tag itself and have no payload
                // bytes.
                case '0': return new ReadResult('0', new JVal(0L));
                
                case '1': return new ReadResult('1', new JVal(1L));
                
                case '2': return new ReadResult('2', new JVal(2L));
                
                case '3': return new ReadResult('3', new JVal(3L));
                
                case '4': return new ReadResult('4', new JVal(4L));
                
                case '5': return new ReadResult('5', new JVal(5L));
                
                case '6': return new ReadResult('6', new JVal(6L));
                
                case '7': return new ReadResult('7', new JVal(7L));
                
                case '8': return new ReadResult('8', new JVal(8L));
                
                case '9': return new ReadResult('9', new JVal(9L));
                
                // Uppercase tags read unsigned payloads and lowercase tags read signed ones: B/b
                // take 1 byte, W/w 2, I/i 4 and L/l 8, all little-endian. For example, 'b'
                // followed by 0xFF gives -1, while 'B' followed by 0xFF gives 255.
                case 'B':
                {
                    var val = new JVal((long) reader.ReadByte());
                    return new ReadResult('B', val);
                }

                case 'b':
                {
                    var val = new JVal((long) reader.ReadSByte());
                    return new ReadResult('b', val);
                }

                case 'W':
                {
                    var val = new JVal((long) reader.ReadUInt16());
                    return new ReadResult('W', val);
                }

                case 'w':
                {
                    var val = new JVal((long) reader.ReadInt16());
                    return new ReadResult('w', val);
                }

                case 'I':
                {
                    var val = new JVal((long) reader.ReadUInt32());
                    return new ReadResult('I', val);
                }

                case 'i':
                {
                    var val = new JVal((long) reader.ReadInt32());
                    return new ReadResult('i', val);
                }

                case 'L':
                {
                    // The ulong is passed without the long cast that the other widths use, so no
                    // narrowing happens on this line.
                    var val = new JVal(reader.ReadUInt64());
                    return new ReadResult('L', val);
                }

                case 'l':
                {
                    var val = new JVal(reader.ReadInt64());
                    return new ReadResult('l', val);
                }

                case 'D':
                    {
                        // Reads an 8-byte IEEE 754 double.
                        var val = new JVal(reader.ReadDouble());
                        return new ReadResult('D', val);
                    }
            }
            
            // Any tag the switch does not handle, including a 'K' outside an object, ends up here.
            throw new InvalidOperationException($"Unexpected token '{token}' in {typeof(BinJsonReader).Name}.ReadValue");
        }

        /// <summary>
        /// Reads the next tag inside an object body. A 'K' followed by a length-prefixed string
        /// yields a key, ']' or '}' yields no value, and anything else throws.
        /// </summary>
        private ReadResult ReadKey()
        {
            var token = (char)reader.ReadByte();
            switch (token)
            {
                case 'K':
                {
                    var val = new JVal(reader.ReadString());
                    return new ReadResult('K', val);
                }
                case ']': return new ReadResult(']');
                case '}': return new ReadResult('}');
            }
            
            throw new InvalidOperationException($"Unexpected token '{token}' in {typeof(BinJsonReader).Name}.ReadKey");            
        }
    }
}
