/*
 * Serializes a JSON-like tree into a compact binary stream through a BinaryWriter, marking
 * structure with one-char tags: '{' and '}' around objects, '[' and ']' around arrays, 'K' before
 * each key and a single letter or digit before each scalar. A list used as a stack holds the open
 * containers, and a flag records whether a key has just been written. Every public write checks
 * both, so keys appear only where an object member can go, each key is followed by exactly one
 * value, and array members carry no key. Each Open method returns a ContainerCloser whose Dispose
 * closes that container, so closes must come in reverse order of opens. The many typed overloads
 * all funnel into Write(JVal), Write(string, JVal) or the Open and Close methods, so tagging and
 * checking live in WriteKey, WriteValue and CloseContainer.
 */
using System;
using System.IO;
using System.Collections.Generic;
namespace RalsaFen {
	/// <summary>
	/// Binary JSON writer. Caller must call corresponding open and close methods
	/// in FILO order.
	/// </summary>
	public class BinJsonWriter : IDisposable
	{
		/// <summary>
		/// Every byte goes through this BinaryWriter. Chars are encoded with its encoding, and
		/// under the default UTF-8 each ASCII tag takes one byte. Strings are written with a length
		/// prefix.
		/// </summary>
		private BinaryWriter writer;

		/// <summary>
		/// Stack of open containers with the innermost last. Its Count is the nesting depth that
		/// ContainerCloser records and CloseContainer compares against. Only Object and Array are
		/// ever pushed onto it.
		/// </summary>
		private readonly List<ContainerType> containers;

		/// <summary>
		/// Set once Dispose(bool) has run, so a second Dispose does not dispose the BinaryWriter
		/// again.
		/// </summary>
		private bool disposedValue;
		/// <summary>
		/// True between a key and the value that must follow it. WriteKey sets it, and WriteValue
		/// and each Open method clear it. PopContainer refuses to close while it is set, so a
		/// closed container never ends with a key that has no value.
		/// </summary>
		private bool wasKeyWritten = false;

		public BinJsonWriter(string file)
		{
			// FileMode.Create creates the file or truncates an existing one, so earlier content at
			// this path is lost. The writer owns the FileStream and closes it when it is disposed.
			writer = new BinaryWriter(File.Open(file, FileMode.Create, FileAccess.Write));
			containers = new List<ContainerType>();
		}

		public BinJsonWriter(Stream stream)
		{
			// The BinaryWriter is built without the leave-open option, so disposing this writer
			// also closes the caller's stream.
			writer = new BinaryWriter(stream);
			containers = new List<ContainerType>();
		}

		//--------
		// Saving
		//--------

		public void WriteKey(string key)
		{
			// A key is rejected when another key is still waiting for its value, and when the
			// innermost container is an array.
			if (key == null) { throw new ArgumentNullException(nameof(key)); }
			if (wasKeyWritten) { throw new InvalidOperationException($"Only a value, object, or array can follow a key in {nameof(BinJsonWriter)}"); }

			// No open container falls through this switch just as an object does, so a key can
			// also be written at the root.
			switch (Top)
			{
				case ContainerType.Value:
					throw new InvalidOperationException($"Couldn't write key '{key}' to {nameof(BinJsonWriter)}: top level container was a value");
				case ContainerType.Array:
					throw new InvalidOperationException($"Couldn't write key '{key}' to {nameof(BinJsonWriter)}: top level container was an array, expected a value without key");
			}

			// Emits tag 'K' followed by the length-prefixed key. The next write must then be a
			// value or an opened container, and that write clears the flag.
			writer.Write('K');
			writer.Write(key);
			wasKeyWritten = true;
		}

		/// <summary>
		/// Encodes one value and makes no context checks of its own, so Write(JVal) and
		/// Write(string, JVal) validate before calling it. Objects and arrays recurse through the
		/// public Write overloads, which means nested members are checked just like top-level ones.
		/// </summary>
		private void WriteValue(JVal value)
		{
			switch (value.TypeCode)
			{
				// Opens a keyless object right after the pending key, or as an array member, and
				// writes each pair with its key. The using block emits '}' once the loop finishes.
				case JType.Object:
					using (OpenObject())
					{
						foreach (var pair in value.Pairs)
						{
							Write(pair.Key, pair.Value);
						}
					}
					break;
				// Works like the object case, but members are written without keys and the
				// container ends with ']'.
				case JType.Array:
					using (OpenArray())
					{
						foreach (var member in value.ArrayValues)
						{
							Write(member);
						}
					}
					break;
				// A boolean is a bare tag, 'T' or 'F', with no payload, and null is likewise the
				// single tag 'N'.
				case JType.Bool:
					writer.Write((bool)value ? 'T' : 'F');
					break;
				case JType.Null:
					writer.Write('N');
					break;
				case JType.String:
					// A string is the tag 'S' followed by the BinaryWriter's length-prefixed
					// string.
					writer.Write('S');
					writer.Write((string)value);
					break;
				// A number takes the tag of the first test that holds, tried in the order byte,
				// sbyte, ushort, short, uint, int, ulong, long, with double as the fallback. A
				// value that passes IsByte is therefore stored as a byte even if a later test
				// would also hold.
				case JType.Number:
					if (value.IsByte)
					{
						int number = (int)value;
						// Byte values 0 to 9 are stored as the digit char itself with no payload.
						// For example, 7 becomes the single tag '7', while 200 becomes 'B'
						// followed by the byte 200, two bytes in all.
						if (0 <= number && number <= 9)
						{
							writer.Write((char)('0' + number));
						}
						else
						{
							writer.Write('B');
							writer.Write((byte)number);
						}
					}
					else if (value.IsSByte)
					{
						// Each wider type has its own letter, uppercase for unsigned and lowercase
						// for signed. The letter is followed by the value in the BinaryWriter's
						// little-endian layout for that width.
						writer.Write('b');
						writer.Write((sbyte)value);
					}
					else if (value.IsUShort)
					{
						writer.Write('W');
						writer.Write((ushort)value);
					}
					else if (value.IsShort)
					{
						writer.Write('w');
						writer.Write((short)value);
					}
					else if (value.IsUInt)
					{
						writer.Write('I');
						writer.Write((uint)value);
					}
					else if (value.IsInt)
					{
						writer.Write('i');
						writer.Write((int)value);
					}
					else if (value.IsULong)
					{
						writer.Write('L');
						writer.Write((ulong)value);
					}
					else if (value.IsLong)
					{
						writer.Write('l');
						writer.Write((long)value);
					}
					else
					{
						// Anything that none of the tests accepted is written as 'D' followed by
						// an 8-byte double.
						writer.Write('D');
						writer.Write((double)value);
					}
					break;
				// An unknown type code throws here before the key flag is cleared, so the writer
				// is still expecting a value afterwards.
				default:
					throw new InvalidOperationException($"Unknown JVal type {value.TypeCode} in {nameof(BinJsonWriter)}.WriteValue");
			}
			// This clears the key flag for scalars. For objects and arrays, the Open call has
			// already cleared it and the member writes leave it false.
			wasKeyWritten = false;
		}

		/// <summary>
		/// Writes a keyless value. Inside an object a preceding WriteKey is required, while inside
		/// an array or with no container open the value is written directly.
		/// </summary>
		public void Write(JVal value)
		{
			switch (Top)
			{
				case ContainerType.Value:
					throw new InvalidOperationException($"Couldn't write value of type {value.TypeCode} to {nameof(BinJsonWriter)}: top level container was a value");
				case ContainerType.Object:
					if (!wasKeyWritten) { throw new InvalidOperationException($"Couldn't write value of type {value.TypeCode} to {nameof(BinJsonWriter)}: top level container was an object, expected a key-value pair"); }
					break;
			}
			WriteValue(value);
		}

		/// <summary>
		/// Writes a key and its value. The same container checks as in WriteKey run first so that
		/// the error message can name the value's type. For a JVal holding a byte-range 3 inside an
		/// object, the output is 'K', the key, then '3'.
		/// </summary>
		public void Write(string key, JVal value)
		{
			if (key == null) { throw new ArgumentNullException(nameof(key)); }

			switch (Top)
			{
				case ContainerType.Value:
					throw new InvalidOperationException($"Couldn't write key-value pair with key '{key}' of type {value.TypeCode} to {nameof(BinJsonWriter)}: top level container was a value");
				case ContainerType.Array:
					throw new InvalidOperationException($"Couldn't write key-value pair with key '{key}' of type {value.TypeCode} to {nameof(BinJsonWriter)}: top level container was an array, expected a value without key");
			}
			// WriteKey must run before WriteValue so the flag is already set when an object or
			// array value opens its keyless container, which inside an object requires a pending
			// key.
			WriteKey(key);
			WriteValue(value);
		}

		/// <summary>
		/// These convenience overloads wrap a primitive in a JVal and reuse the checks of
		/// Write(JVal) or Write(string, JVal).
		/// </summary>
		public void Write(double value) { Write(new JVal(value)); }
		public void Write(bool value) { Write(new JVal(value)); }
		/// <summary>
		/// A null string is rejected up front rather than wrapped; WriteNull is the way to store a
		/// JSON null.
		/// </summary>
		public void Write(string value) { if (value == null) { throw new ArgumentNullException(nameof(value)); } Write(new JVal(value)); }
		public void WriteNull() { Write(JVal.Null); }
		/// <summary>
		/// A TimeSpan is stored as its tick count through a numeric overload, so it reads back as a
		/// plain number rather than a distinct type.
		/// </summary>
		public void Write(TimeSpan value) { Write(value.Ticks); }
		public void Write(string key, double value) { Write(key, new JVal(value)); }
		public void Write(string key, bool value) { Write(key, new JVal(value)); }
		public void Write(string key, string value) { if (value == null) { throw new ArgumentNullException(nameof(value)); } Write(key, new JVal(value)); }
		public void WriteNull(string key) { Write(key, JVal.Null); }
		public void Write(string key, TimeSpan value) { Write(key, value.Ticks); }
		/// <summary>
		/// Each array overload opens one array, keyed or not, and sends each element through a
		/// single-value Write, so every element is checked and tagged on its own. For example, a
		/// two-element array under key "a" inside an object gives 'K', "a", '[', the two tagged
		/// elements, then ']'.
		/// </summary>
		public void Write(byte[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, byte[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(sbyte[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, sbyte[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(short[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, short[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(ushort[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, ushort[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(int[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, int[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(uint[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, uint[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(long[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, long[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(ulong[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, ulong[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(float[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, float[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(double[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, double[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(bool[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, bool[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string[] values) { using (OpenArray()) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		public void Write(string key, string[] values) { using (OpenArray(key)) { for (int i = 0; i < values.Length; i++) { Write(values[i]); } } }
		/// <summary>
		/// The List and HashSet overloads pass their enumerator to the generic helpers below. A
		/// HashSet is written in its enumeration order.
		/// </summary>
		public void Write(List<byte> values) { WriteBytes(values.GetEnumerator()); }
		public void Write(string key, List<byte> values) { WriteBytes(key, values.GetEnumerator()); }
		public void Write(List<sbyte> values) { WriteSBytes(values.GetEnumerator()); }
		public void Write(string key, List<sbyte> values) { WriteSBytes(key, values.GetEnumerator()); }
		public void Write(List<short> values) { WriteShorts(values.GetEnumerator()); }
		public void Write(string key, List<short> values) { WriteShorts(key, values.GetEnumerator()); }
		public void Write(List<ushort> values) { WriteUShorts(values.GetEnumerator()); }
		public void Write(string key, List<ushort> values) { WriteUShorts(key, values.GetEnumerator()); }
		public void Write(List<int> values) { WriteInts(values.GetEnumerator()); }
		public void Write(string key, List<int> values) { WriteInts(key, values.GetEnumerator()); }
		public void Write(List<uint> values) { WriteUInts(values.GetEnumerator()); }
		public void Write(string key, List<uint> values) { WriteUInts(key, values.GetEnumerator()); }
		public void Write(List<long> values) { WriteLongs(values.GetEnumerator()); }
		public void Write(string key, List<long> values) { WriteLongs(key, values.GetEnumerator()); }
		public void Write(List<ulong> values) { WriteULongs(values.GetEnumerator()); }
		public void Write(string key, List<ulong> values) { WriteULongs(key, values.GetEnumerator()); }
		public void Write(List<float> values) { WriteSingles(values.GetEnumerator()); }
		public void Write(string key, List<float> values) { WriteSingles(key, values.GetEnumerator()); }
		public void Write(List<double> values) { WriteDoubles(values.GetEnumerator()); }
		public void Write(string key, List<double> values) { WriteDoubles(key, values.GetEnumerator()); }
		public void Write(List<bool> values) { WriteBools(values.GetEnumerator()); }
		public void Write(string key, List<bool> values) { WriteBools(key, values.GetEnumerator()); }
		public void Write(List<string> values) { WriteStrings(values.GetEnumerator()); }
		public void Write(string key, List<string> values) { WriteStrings(key, values.GetEnumerator()); }
		/// <summary>
		/// The Dictionary overloads write an object with one member per entry, in the dictionary's
		/// enumeration order.
		/// </summary>
		public void Write(Dictionary<string, byte> values) { WriteBytePairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, byte> values) { WriteBytePairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, sbyte> values) { WriteSBytePairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, sbyte> values) { WriteSBytePairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, short> values) { WriteShortPairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, short> values) { WriteShortPairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, ushort> values) { WriteUShortPairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, ushort> values) { WriteUShortPairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, int> values) { WriteIntPairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, int> values) { WriteIntPairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, uint> values) { WriteUIntPairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, uint> values) { WriteUIntPairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, long> values) { WriteLongPairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, long> values) { WriteLongPairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, ulong> values) { WriteULongPairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, ulong> values) { WriteULongPairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, float> values) { WriteSinglePairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, float> values) { WriteSinglePairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, double> values) { WriteDoublePairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, double> values) { WriteDoublePairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, bool> values) { WriteBoolPairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, bool> values) { WriteBoolPairs(key, values.GetEnumerator()); }
		public void Write(Dictionary<string, string> values) { WriteStringPairs(values.GetEnumerator()); }
		public void Write(string key, Dictionary<string, string> values) { WriteStringPairs(key, values.GetEnumerator()); }
		public void Write(HashSet<byte> values) { WriteBytes(values.GetEnumerator()); }
		public void Write(string key, HashSet<byte> values) { WriteBytes(key, values.GetEnumerator()); }
		public void Write(HashSet<sbyte> values) { WriteSBytes(values.GetEnumerator()); }
		public void Write(string key, HashSet<sbyte> values) { WriteSBytes(key, values.GetEnumerator()); }
		public void Write(HashSet<short> values) { WriteShorts(values.GetEnumerator()); }
		public void Write(string key, HashSet<short> values) { WriteShorts(key, values.GetEnumerator()); }
		public void Write(HashSet<ushort> values) { WriteUShorts(values.GetEnumerator()); }
		public void Write(string key, HashSet<ushort> values) { WriteUShorts(key, values.GetEnumerator()); }
		public void Write(HashSet<int> values) { WriteInts(values.GetEnumerator()); }
		public void Write(string key, HashSet<int> values) { WriteInts(key, values.GetEnumerator()); }
		public void Write(HashSet<uint> values) { WriteUInts(values.GetEnumerator()); }
		public void Write(string key, HashSet<uint> values) { WriteUInts(key, values.GetEnumerator()); }
		public void Write(HashSet<long> values) { WriteLongs(values.GetEnumerator()); }
		public void Write(string key, HashSet<long> values) { WriteLongs(key, values.GetEnumerator()); }
		public void Write(HashSet<ulong> values) { WriteULongs(values.GetEnumerator()); }
		public void Write(string key, HashSet<ulong> values) { WriteULongs(key, values.GetEnumerator()); }
		public void Write(HashSet<float> values) { WriteSingles(values.GetEnumerator()); }
		public void Write(string key, HashSet<float> values) { WriteSingles(key, values.GetEnumerator()); }
		public void Write(HashSet<double> values) { WriteDoubles(values.GetEnumerator()); }
		public void Write(string key, HashSet<double> values) { WriteDoubles(key, values.GetEnumerator()); }
		public void Write(HashSet<bool> values) { WriteBools(values.GetEnumerator()); }
		public void Write(string key, HashSet<bool> values) { WriteBools(key, values.GetEnumerator()); }
		public void Write(HashSet<string> values) { WriteStrings(values.GetEnumerator()); }
		public void Write(string key, HashSet<string> values) { WriteStrings(key, values.GetEnumerator()); }

		/// <summary>
		/// The generic helpers take the enumerator as a type parameter constrained to
		/// IEnumerator&lt;T&gt;, so a struct enumerator is called without boxing. The keyless form
		/// passes null to the shared helper to mean no key.
		/// </summary>
		public void WriteBytes<TEnum>(TEnum enumerator) where TEnum : IEnumerator<byte> { _WriteBytes(null, enumerator); }
		/// <summary>
		/// The keyed form rejects a null key itself, because the shared helper treats null as the
		/// keyless case and would otherwise write an unkeyed array.
		/// </summary>
		public void WriteBytes<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<byte> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteBytes(key, enumerator); }
		/// <summary>
		/// Chooses the keyed or keyless OpenArray and writes every item the enumerator still
		/// yields. Items the caller has already moved past are not written.
		/// </summary>
		private void _WriteBytes<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<byte> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteSBytes<TEnum>(TEnum enumerator) where TEnum : IEnumerator<sbyte> { _WriteSBytes(null, enumerator); }
		public void WriteSBytes<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<sbyte> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteSBytes(key, enumerator); }
		private void _WriteSBytes<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<sbyte> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteShorts<TEnum>(TEnum enumerator) where TEnum : IEnumerator<short> { _WriteShorts(null, enumerator); }
		public void WriteShorts<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<short> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteShorts(key, enumerator); }
		private void _WriteShorts<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<short> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteUShorts<TEnum>(TEnum enumerator) where TEnum : IEnumerator<ushort> { _WriteUShorts(null, enumerator); }
		public void WriteUShorts<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<ushort> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteUShorts(key, enumerator); }
		private void _WriteUShorts<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<ushort> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteInts<TEnum>(TEnum enumerator) where TEnum : IEnumerator<int> { _WriteInts(null, enumerator); }
		public void WriteInts<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<int> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteInts(key, enumerator); }
		private void _WriteInts<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<int> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteUInts<TEnum>(TEnum enumerator) where TEnum : IEnumerator<uint> { _WriteUInts(null, enumerator); }
		public void WriteUInts<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<uint> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteUInts(key, enumerator); }
		private void _WriteUInts<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<uint> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteLongs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<long> { _WriteLongs(null, enumerator); }
		public void WriteLongs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<long> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteLongs(key, enumerator); }
		private void _WriteLongs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<long> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteULongs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<ulong> { _WriteULongs(null, enumerator); }
		public void WriteULongs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<ulong> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteULongs(key, enumerator); }
		private void _WriteULongs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<ulong> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteSingles<TEnum>(TEnum enumerator) where TEnum : IEnumerator<float> { _WriteSingles(null, enumerator); }
		public void WriteSingles<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<float> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteSingles(key, enumerator); }
		private void _WriteSingles<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<float> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteDoubles<TEnum>(TEnum enumerator) where TEnum : IEnumerator<double> { _WriteDoubles(null, enumerator); }
		public void WriteDoubles<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<double> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteDoubles(key, enumerator); }
		private void _WriteDoubles<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<double> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteBools<TEnum>(TEnum enumerator) where TEnum : IEnumerator<bool> { _WriteBools(null, enumerator); }
		public void WriteBools<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<bool> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteBools(key, enumerator); }
		private void _WriteBools<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<bool> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		public void WriteStrings<TEnum>(TEnum enumerator) where TEnum : IEnumerator<string> { _WriteStrings(null, enumerator); }
		public void WriteStrings<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<string> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteStrings(key, enumerator); }
		private void _WriteStrings<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<string> { using (key != null ? OpenArray(key) : OpenArray()) { while (enumerator.MoveNext()) { Write(enumerator.Current); } } }
		/// <summary>
		/// The pair helpers follow the same scheme, but they open an object and write each entry as
		/// key plus value, so every entry's key goes through the usual key checks.
		/// </summary>
		public void WriteBytePairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, byte>> { _WriteBytePairs(null, enumerator); }
		public void WriteBytePairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, byte>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteBytePairs(key, enumerator); }
		/// <summary>
		/// If key is null, the object is opened without a key, which is valid only at the root,
		/// inside an array, or after a pending key.
		/// </summary>
		private void _WriteBytePairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, byte>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteSBytePairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, sbyte>> { _WriteSBytePairs(null, enumerator); }
		public void WriteSBytePairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, sbyte>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteSBytePairs(key, enumerator); }
		private void _WriteSBytePairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, sbyte>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteShortPairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, short>> { _WriteShortPairs(null, enumerator); }
		public void WriteShortPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, short>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteShortPairs(key, enumerator); }
		private void _WriteShortPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, short>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteUShortPairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, ushort>> { _WriteUShortPairs(null, enumerator); }
		public void WriteUShortPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, ushort>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteUShortPairs(key, enumerator); }
		private void _WriteUShortPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, ushort>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteIntPairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, int>> { _WriteIntPairs(null, enumerator); }
		public void WriteIntPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, int>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteIntPairs(key, enumerator); }
		private void _WriteIntPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, int>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteUIntPairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, uint>> { _WriteUIntPairs(null, enumerator); }
		public void WriteUIntPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, uint>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteUIntPairs(key, enumerator); }
		private void _WriteUIntPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, uint>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteLongPairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, long>> { _WriteLongPairs(null, enumerator); }
		public void WriteLongPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, long>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteLongPairs(key, enumerator); }
		private void _WriteLongPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, long>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteULongPairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, ulong>> { _WriteULongPairs(null, enumerator); }
		public void WriteULongPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, ulong>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteULongPairs(key, enumerator); }
		private void _WriteULongPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, ulong>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteSinglePairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, float>> { _WriteSinglePairs(null, enumerator); }
		public void WriteSinglePairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, float>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteSinglePairs(key, enumerator); }
		private void _WriteSinglePairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, float>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteDoublePairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, double>> { _WriteDoublePairs(null, enumerator); }
		public void WriteDoublePairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, double>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteDoublePairs(key, enumerator); }
		private void _WriteDoublePairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, double>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteBoolPairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, bool>> { _WriteBoolPairs(null, enumerator); }
		public void WriteBoolPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, bool>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteBoolPairs(key, enumerator); }
		private void _WriteBoolPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, bool>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }
		public void WriteStringPairs<TEnum>(TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, string>> { _WriteStringPairs(null, enumerator); }
		public void WriteStringPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, string>> { if (key == null) { throw new ArgumentNullException(nameof(key)); } _WriteStringPairs(key, enumerator); }
		private void _WriteStringPairs<TEnum>(string key, TEnum enumerator) where TEnum : IEnumerator<KeyValuePair<string, string>> { using (key != null ? OpenObject(key) : OpenObject()) { while (enumerator.MoveNext()) { Write(enumerator.Current.Key, enumerator.Current.Value); } } }

		/// <summary>
		/// This is the handle returned by every Open method, and disposing it closes exactly the
		/// container it was made for. Because it stores the depth at which that container was
		/// pushed, disposing it while inner containers are still open is rejected instead of
		/// closing the wrong container.
		/// </summary>
		public readonly struct ContainerCloser : IDisposable
		{
			private readonly BinJsonWriter writer;
			/// <summary>
			/// Count of the container stack right after this container was pushed.
			/// </summary>
			private readonly int depth;
			private readonly ContainerType type;

			public ContainerCloser(BinJsonWriter writer, int depth, ContainerType type)
			{
				this.writer = writer;
				this.depth = depth;
				this.type = type;
			}

			public void Dispose()
			{
				// A default ContainerCloser has no writer, so disposing one does nothing.
				if (writer == null) { return; }
				writer.CloseContainer(depth, type);
			}
		}

		/// <summary>
		/// Opens a keyless object. This is allowed at the root, inside an array, or inside an
		/// object right after WriteKey.
		/// </summary>
		public ContainerCloser OpenObject()
		{
			switch (Top)
			{
				case ContainerType.Value:
					throw new InvalidOperationException($"Couldn't open object container in {nameof(BinJsonWriter)}: top level container was a value");
				case ContainerType.Object:
					if (!wasKeyWritten) { throw new InvalidOperationException($"Couldn't open object container in {nameof(BinJsonWriter)}: top level container was an object, expected a key"); }
					break;
			}

			// The container is pushed before its tag is written, and the closer records Count
			// after the push, which is this container's own depth. Opening an object inside one
			// other open container, for example, gives depth 2.
			PushContainer(ContainerType.Object);
			writer.Write('{');
			wasKeyWritten = false;
			return new ContainerCloser(this, containers.Count, ContainerType.Object);
		}

		/// <summary>
		/// Same rules as the keyless OpenObject, but an array is pushed and the '[' tag is written.
		/// </summary>
		public ContainerCloser OpenArray()
		{
			switch (Top)
			{
				case ContainerType.Value:
					throw new InvalidOperationException($"Couldn't open array container in {nameof(BinJsonWriter)}: top level container was a value");
				case ContainerType.Object:
					if (!wasKeyWritten) { throw new InvalidOperationException($"Couldn't open array container in {nameof(BinJsonWriter)}: top level container was an object, expected a key"); }
					break;
			}

			PushContainer(ContainerType.Array);
			writer.Write('[');
			wasKeyWritten = false;
			return new ContainerCloser(this, containers.Count, ContainerType.Array);
		}

		/// <summary>
		/// This keyed open rejects an array parent with its own message. WriteKey then repeats its
		/// checks and writes the key, and the object is opened directly after it, which clears the
		/// flag again.
		/// </summary>
		public ContainerCloser OpenObject(string key)
		{
			if (key == null) { throw new ArgumentNullException(nameof(key)); }

			switch (Top)
			{
				case ContainerType.Value:
					throw new InvalidOperationException($"Couldn't open object container with key '{key}' in {nameof(BinJsonWriter)}: top level container was a value");
				case ContainerType.Array:
					throw new InvalidOperationException($"Couldn't open object container with key '{key}' in {nameof(BinJsonWriter)}: top level container was an array, expected an object without key");
			}

			WriteKey(key);
			PushContainer(ContainerType.Object);
			writer.Write('{');
			wasKeyWritten = false;
			return new ContainerCloser(this, containers.Count, ContainerType.Object);
		}

		/// <summary>
		/// Same as the keyed OpenObject, but the container pushed is an array with the '[' tag.
		/// </summary>
		public ContainerCloser OpenArray(string key)
		{
			if (key == null) { throw new ArgumentNullException(nameof(key)); }

			switch (Top)
			{
				case ContainerType.Value:
					throw new InvalidOperationException($"Couldn't open array container with key '{key}' in {nameof(BinJsonWriter)}: top level container was a value");
				case ContainerType.Array:
					throw new InvalidOperationException($"Couldn't open array container with key '{key}' in {nameof(BinJsonWriter)}: top level container was an array, expected an array without key");
			}

			WriteKey(key);
			PushContainer(ContainerType.Array);
			writer.Write('[');
			wasKeyWritten = false;
			return new ContainerCloser(this, containers.Count, ContainerType.Array);
		}

		/// <summary>
		/// These are manual alternatives to disposing a closer. They pass the current Count as the
		/// depth, so only the type check applies, and they close whatever container is innermost
		/// when its type matches.
		/// </summary>
		public void CloseObject() { CloseContainer(containers.Count, ContainerType.Object); }
		public void CloseArray() { CloseContainer(containers.Count, ContainerType.Array); }
		/// <summary>
		/// Shared close path. Suppose an object is opened (Count 1, closer depth 1) and then an
		/// array (Count 2, depth 2). Disposing the object's closer first compares depth 1 with
		/// Count 2 and throws, while closing the array first brings Count back to 1 so the object's
		/// close then succeeds.
		/// </summary>
		private void CloseContainer(int depth, ContainerType type)
		{
			if (depth != containers.Count) { throw new InvalidOperationException($"Cannot close container in {nameof(BinJsonWriter)}: child containers are still open or container already closed"); }

			// PopContainer also refuses to close while a key is waiting for its value, and the
			// popped type must equal the type the caller expects.
			if (PopContainer() != type) { throw new InvalidOperationException($"Container type mismatch in {nameof(BinJsonWriter)}.CloseContainer"); }
			// Only Object and Array produce an end tag; the other cases throw.
			switch (type)
			{
				case ContainerType.Object:
					writer.Write('}');
					break;
				case ContainerType.Array:
					writer.Write(']');
					break;
				default:
					throw new InvalidOperationException($"Unknown container type {type} in {nameof(BinJsonWriter)}.CloseContainer");
				case ContainerType.None:
					throw new InvalidOperationException($"Invalid container type {type} in {nameof(BinJsonWriter)}.CloseContainer");
				case ContainerType.Value:
					throw new InvalidOperationException($"Invalid container type {type} in {nameof(BinJsonWriter)}.CloseContainer");
			}
		}

		/// <summary>
		/// None is what Top reports when no container is open, which is where root-level values and
		/// containers are written.
		/// </summary>
		public enum ContainerType
		{
			None,
			Object,
			Array,
			Value,
		}

		/// <summary>
		/// Removes and returns the innermost container. An empty stack here means there have been
		/// more closes than opens.
		/// </summary>
		private ContainerType PopContainer()
		{
			if (containers.Count == 0) { throw new InvalidOperationException($"Cannot pop container in {nameof(BinJsonWriter)}: no containers on stack"); }
			if (wasKeyWritten) { throw new InvalidOperationException($"Cannot pop container in {nameof(BinJsonWriter)}: expected value after preceding key"); }
			var result = Top;
			containers.RemoveAt(containers.Count - 1);
			return result;
		}

		/// <summary>
		/// New containers go on the end of the list, which is the top of the stack.
		/// </summary>
		private void PushContainer(ContainerType type) { containers.Add(type); }

		/// <summary>
		/// Returns the innermost open container, or None when nothing is open; every write and open
		/// method branches on it.
		/// </summary>
		private ContainerType Top => containers.Count != 0 ? containers[containers.Count - 1] : ContainerType.None;

		/// <summary>
		/// This follows the standard dispose pattern: the BinaryWriter, and with it the underlying
		/// stream, is disposed only on the explicit path. Containers still open are not closed, so
		/// their end tags are never written.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					writer.Dispose();
				}

				disposedValue = true;
			}
		}

		/// <summary>
		/// Called by using blocks around the writer; suppressing finalization is the usual
		/// companion to Dispose(true).
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
