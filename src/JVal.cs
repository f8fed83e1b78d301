#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Franca;

namespace RalsaFen
{
    [DebuggerDisplay("{DebugToString()}")]
    public readonly struct JVal : IEquatable<JVal>
    {
        /// <summary>
        /// 2^53 = 9007199254740992. Whole numbers from DblMinSafeInt up to this bound convert to
        /// double exactly, so the long and ulong constructors reject anything outside the range
        /// instead of rounding it silently.
        /// </summary>
        public const long DblMaxSafeInt = 9007199254740992;
        public const long DblMinSafeInt = -9007199254740991;

        // _valueMarker is used to determine if the struct is a value-type, or has a reference in objRef.
        // We can re-use objRef as a null reference for a JVal Null (otherwise, would require a separate field to track),
        // and we can re-use structVal for synonyms of `true` and `false`.
        readonly double structVal;
        /// <summary>
        /// Encoding rule: null objRef means JSON null (so default(JVal) is Null). objRef equal to
        /// _valueMarker means a number or bool held in structVal. Any other objRef is the string,
        /// dictionary or list, and structVal then holds its JType code, which TypeCode reads back.
        /// </summary>
        readonly object? objRef; 
        
        /// <summary>
        /// Character budget for ToString and the debugger view. Past it the writer appends "..."
        /// and stops, so a huge tree never builds a huge string.
        /// </summary>
        const int toStringMaxLength = 128;

        #region "Constructors"
        /// <summary>
        /// NaN and the infinities are refused because positive and negative infinity in structVal
        /// are how true and false are stored. An infinite number would read back as a bool.
        /// </summary>
        public JVal(double number)
        {
            // Also keeps every stored number writable as JSON, which has no literal for NaN or
            // Infinity.
            if (double.IsNaN(number) || double.IsInfinity(number)) throw new ArgumentOutOfRangeException(nameof(number));
            this.structVal = number;
            this.objRef = _valueMarker;
        }

        /// <summary>
        /// Range check before the implicit long-&gt;double conversion. For example, 2^53 + 1 would
        /// otherwise round to 2^53 and be stored as a different value without any error.
        /// </summary>
        public JVal(long number)
        {
            if (number > DblMaxSafeInt || number < DblMinSafeInt) throw new ArgumentOutOfRangeException(nameof(number));
            this.structVal = number;
            this.objRef = _valueMarker;
        }

        /// <summary>
        /// Only the upper bound is needed because a ulong is never negative.
        /// </summary>
        public JVal(ulong number)
        {
            if (number > DblMaxSafeInt) throw new ArgumentOutOfRangeException(nameof(number));
            this.structVal = number;
            this.objRef = _valueMarker;
        }

        public JVal(bool boolean)
        {
            // Bools share the number slot: +Infinity is true, -Infinity is false. IsBool, IsTrue,
            // IsFalse, TypeCode and Stringify all depend on this exact pair.
            this.structVal = boolean ? double.PositiveInfinity : double.NegativeInfinity;
            this.objRef = _valueMarker;
        }

        public JVal(string str)
        {
            // Stores the type code so TypeCode can answer from structVal without type-testing
            // objRef.
            this.structVal = (int)JType.String;
            // A null string is refused because a null objRef would make this value read as JSON
            // Null.
            this.objRef = str ?? throw new ArgumentNullException(nameof(str));
        }

        /// <summary>
        /// The dictionary is held by reference, not copied. Later changes made through the caller's
        /// dictionary show up in this JVal, and the reverse holds too.
        /// </summary>
        public JVal(Dictionary<string, JVal> obj)
        {
            this.structVal = (int)JType.Object;
            this.objRef = obj ?? throw new ArgumentNullException(nameof(obj));
        }

        /// <summary>
        /// The list is held by reference, like the dictionary in the object constructor.
        /// </summary>
        public JVal(List<JVal> array)
        {
            this.structVal = (int)JType.Array;
            this.objRef = array ?? throw new ArgumentNullException(nameof(array));
        }

        /// <summary>
        /// default(JVal) has a null objRef and a structVal of 0, which is exactly the Null
        /// encoding.
        /// </summary>
        public static JVal Null => default;
        public static JVal True => new JVal(true);
        public static JVal False => new JVal(false);

        /// <summary>
        /// Each call makes a fresh, separate container. Two calls never share storage, and they
        /// compare unequal because equality is by reference.
        /// </summary>
        public static JVal NewObject() => new JVal(new Dictionary<string, JVal>());
        public static JVal NewArray() => new JVal(new List<JVal>());
        #endregion
        
        #region "As___ Accessors"
        /// <summary>
        /// Gets the underlying string, or null if <see cref="IsString"/> is false.
        /// </summary>
        public string? AsString() => objRef as string;
        /// <summary>
        /// Gets the underlying object, or null if <see cref="IsObject"/> is false.
        /// </summary>
        public Dictionary<string, JVal>? AsObject() => objRef as Dictionary<string, JVal>;
        /// <summary>
        /// Gets the underlying array, or null if <see cref="IsArray"/> is false.
        /// </summary>
        public List<JVal>? AsArray() => objRef as List<JVal>;
        #endregion

        #region "Is___ Accessors"
        /// <summary>
        /// Is true if the underlying type for this JValue is not defined.
        /// </summary>
        public bool IsNull => objRef == null;

        /// <summary>
        /// Return whether this JVal holds a boolean value.
        /// </summary>
        public bool IsBool => ReferenceEquals(objRef, _valueMarker) && double.IsInfinity(structVal);
        /// <summary>
        /// Return whether this JVal is <see cref="True"/>.
        /// </summary>
        public bool IsTrue => ReferenceEquals(objRef, _valueMarker) && double.IsPositiveInfinity(structVal);
        /// <summary>
        /// Return whether this JVal is <see cref="False"/>.
        /// </summary>
        public bool IsFalse => ReferenceEquals(objRef, _valueMarker) && double.IsNegativeInfinity(structVal);

        /// <summary>
        /// Returns true if this JVal is internally a double.
        /// </summary>
        public bool IsNumber => ReferenceEquals(objRef, _valueMarker) && !IsBool;
        /// <summary>
        /// Returns true if this JVal internally holds a dictionary of JVals.
        /// </summary>
        public bool IsObject => objRef is Dictionary<string, JVal>;
        /// <summary>
        /// Returns true if this JVal internally holds a list of JVals.
        /// </summary>
        public bool IsArray => objRef is List<JVal>;
        /// <summary>
        /// Returns true if this JVal internally holds a string.
        /// </summary>
        public bool IsString => objRef is string;
        
        /// <summary>
        /// Returns true if this JVal is a number that can fit in an unsigned byte.
        /// </summary>
        /// <remarks>
        /// This is mostly an implementation detail for the <see cref="ISerializable"/> code.
        /// It might have some small use for external users, though.
        /// </remarks>
        public bool IsByte => IsNumber && Calc.Truncate(structVal) == structVal && structVal >= byte.MinValue && structVal <= byte.MaxValue;
        /// <summary>
        /// Returns true if this JVal is a number that can fit in a signed byte.
        /// </summary>
        /// <remarks>
        /// This is mostly an implementation detail for the <see cref="ISerializable"/> code.
        /// It might have some small use for external users, though.
        /// </remarks>
        public bool IsSByte => IsNumber && Calc.Truncate(structVal) == structVal && structVal >= sbyte.MinValue && structVal <= sbyte.MaxValue;
        /// <summary>
        /// Returns true if this JVal is a number that can fit in an unsigned short.
        /// </summary>
        /// <remarks>
        /// This is mostly an implementation detail for the <see cref="ISerializable"/> code.
        /// It might have some small use for external users, though.
        /// </remarks>
        public bool IsUShort => IsNumber && Calc.Truncate(structVal) == structVal && structVal >= ushort.MinValue && structVal <= ushort.MaxValue;
        /// <summary>
        /// Returns true if this JVal is a number that can fit in a signed short.
        /// </summary>
        /// <remarks>
        /// This is mostly an implementation detail for the <see cref="ISerializable"/> code.
        /// It might have some small use for external users, though.
        /// </remarks>
        public bool IsShort => IsNumber && Calc.Truncate(structVal) == structVal && structVal >= short.MinValue && structVal <= short.MaxValue;
        /// <summary>
        /// Returns true if this JVal is a number that can fit in an unsigned int.
        /// </summary>
        /// <remarks>
        /// This is mostly an implementation detail for the <see cref="ISerializable"/> code.
        /// It might have some small use for external users, though.
        /// </remarks>
        public bool IsUInt => IsNumber && Calc.Truncate(structVal) == structVal && structVal >= uint.MinValue && structVal <= uint.MaxValue;
        /// <summary>
        /// Returns true if this JVal is a number that can fit in a signed int.
        /// </summary>
        /// <remarks>
        /// This is mostly an implementation detail for the <see cref="ISerializable"/> code.
        /// It might have some small use for external users, though.
        /// </remarks>
        public bool IsInt => IsNumber && Calc.Truncate(structVal) == structVal && structVal >= int.MinValue && structVal <= int.MaxValue;
        /// <summary>
        /// Returns true if this JVal is a number that can fit in an unsigned long.
        /// </summary>
        /// <remarks>
        /// This is mostly an implementation detail for the <see cref="ISerializable"/> code.
        /// It might have some small use for external users, though.
        /// </remarks>
        public bool IsULong => IsNumber && Calc.Truncate(structVal) == structVal && structVal >= ulong.MinValue && structVal <= ulong.MaxValue;
        /// <summary>
        /// Returns true if this JVal is a number that can fit in a signed long.
        /// </summary>
        /// <remarks>
        /// This is mostly an implementation detail for the <see cref="ISerializable"/> code.
        /// It might have some small use for external users, though.
        /// </remarks>
        public bool IsLong => IsNumber && Calc.Truncate(structVal) == structVal && structVal >= long.MinValue && structVal <= long.MaxValue;
        #endregion

        #region "Casting"

        /// <summary>
        /// Downcast from a JVal to a double. Will throw if the JVal is not a number.
        /// </summary>
        public static implicit operator double(JVal v)
        {
            // The double cast is the single gate for every numeric cast, arithmetic operator and
            // comparison operator below. All of them throw InvalidCastException for non-numbers
            // through this check.
            if (!v.IsNumber) throw new InvalidCastException("Can't cast JVal of type " + v.ValueTypeString + " to double");
            return v.structVal;
        }

        /// <summary>
        /// Downcast from a JVal to a float. Will throw if the JVal is not a number.
        /// </summary>
        public static explicit operator float(JVal v) => (float)(double)v;

        /// <summary>
        /// Downcast from a JVal to a long. Will throw if the JVal is not a number.
        /// </summary>
        public static explicit operator long(JVal v) => (long)(double)v;

        /// <summary>
        /// Downcast from a JVal to a long. Will throw if the JVal is not a number.
        /// </summary>
        public static explicit operator ulong(JVal v) => (ulong)(double)v;

        /// <summary>
        /// Downcast from a JVal to an int. Will throw if the JVal is not a number.
        /// </summary>
        public static implicit operator int(JVal v) => (int)(double)v;

        /// <summary>
        /// Downcast from a JVal to a uint. Will throw if the JVal is not a number.
        /// </summary>
        public static explicit operator uint(JVal v) => (uint)(double)v;

        /// <summary>
        /// Downcast from a JVal to a short. Will throw if the JVal is not a number.
        /// </summary>
        public static explicit operator short(JVal v) => (short)(double)v;

        /// <summary>
        /// Downcast from a JVal to a ushort. Will throw if the JVal is not a number.
        /// </summary>
        public static explicit operator ushort(JVal v) => (ushort)(double)v;

        /// <summary>
        /// Downcast from a JVal to a byte. Will throw if the JVal is not a number.
        /// </summary>
        public static explicit operator byte(JVal v) => (byte)(double)v;

        /// <summary>
        /// Downcast from a JVal to an sbyte. Will throw if the JVal is not a number.
        /// </summary>
        public static explicit operator sbyte(JVal v) => (sbyte)(double)v;

        /// <summary>
        /// Downcast from a JVal to a bool. Will throw if the JVal is not a bool.
        /// </summary>
        public static implicit operator bool(JVal v)
        {
            // Same gate for bools, and also for the ! operator and for bool equality.
            if (!v.IsBool) throw new InvalidCastException("Can't cast JVal of type " + v.ValueTypeString + " to bool");
            return v.IsTrue;
        }

        /// <summary>
        /// Downcast from a JVal to a JObj. Will throw if the JVal is not an object.
        /// </summary>
        public static explicit operator Dictionary<string, JVal>?(JVal v)
        {
            // JSON Null casts to a null dictionary instead of throwing. This is why the JObj ==
            // and != overloads accept Null without an exception.
            if (v.IsNull) return null;
            if (!v.IsObject) throw new InvalidCastException("Can't cast JVal of type " + v.ValueTypeString + " to object");
            return v.AsObject() ?? throw new NullReferenceException("Unexpected null in JVal->JObj cast");
        }

        /// <summary>
        /// Downcast from a JVal to a JArray. Will throw if the JVal is not an array.
        /// </summary>
        public static explicit operator List<JVal>?(JVal v)
        {
            // Null casts to a null list, as in the dictionary cast above.
            if (v.IsNull) return null;
            if (!v.IsArray) throw new InvalidCastException("Can't cast JVal of type " + v.ValueTypeString + " to array");
            return v.AsArray() ?? throw new NullReferenceException("Unexpected null in JVal->JArray cast");
        }

        /// <summary>
        /// Downcast from a JVal to a string. Will throw if the JVal is not a string.
        /// </summary>
        public static implicit operator string?(JVal v)
        {
            // Null casts to a null string, so comparing Null with a string operand gives true only
            // when that operand is null.
            if(v.IsNull) return null;
            if(!v.IsString) throw new InvalidCastException("Can't cast JVal of type " + v.ValueTypeString + " to string");
            return v.AsString() ?? throw new NullReferenceException("Unexpected null in JVal->string cast");
        }

        #endregion
        
        #region "Array Methods"
        /// <summary>
        /// Adds the specified element to the end of this array. Will throw if the JVal is not an array.
        /// </summary>
        public void Add(JVal value) => ((List<JVal>)this).Add(value);
        #endregion
        #region "Object Methods"
        /// <summary>
        /// Adds the specified key and value to the map. Will throw if the JVal is not an object.
        /// </summary>
        public void Add(string key, JVal value) => ((Dictionary<string, JVal>)this).Add(key, value);
        
        /// <summary>
        /// Determines if the specified key exists in the map. Will throw if the JVal is not an object.
        /// </summary>
        public bool ContainsKey(string key) => ((Dictionary<string, JVal>)this).ContainsKey(key);

        /// <summary>
        /// Unlike the string indexer, this never throws. A non-object, including Null, reports
        /// false and returns Null.
        /// </summary>
        public bool TryGetValue(string key, out JVal result)
        {
            var val = AsObject();
            if (val == null)
            {
                result = Null;
                return false;
            }
            return val.TryGetValue(key, out result);
        }
        #endregion
        
        /// <summary>
        /// Returns a value-look at this given JVal. Only really useful for debugging. Returns an empty
        /// string if this is not a bool, number, or string.
        /// The primary difference between this and <see cref="Stringify()"/> is that this returns
        /// a pure string whereas stringify returns a JSON object literal, string literals included.
        /// This is mostly useful for lexical things where you need a string but can't serialize the type
        /// to a string. E.G. object keys.
        /// </summary>
        /// <seealso cref="Stringify"/>
        public string ToValueString(System.Globalization.CultureInfo? culture = null)
        {
            // Invariant culture is the default so numbers print with '.' as the decimal separator
            // whatever the thread culture is.
            culture = culture ?? System.Globalization.CultureInfo.InvariantCulture;
            // Bool text comes from bool.ToString, so it is "True" or "False" and not the JSON
            // spelling.
            return TypeCode switch
            {
                JType.Number => ((double)this).ToString(culture),
                JType.Bool => ((bool) this).ToString(culture),
                JType.Object => string.Empty,
                JType.Array => string.Empty,
                JType.String => (string)this,
                _ => string.Empty,
            };
        }

        #region "Arithmetic"

        /// <summary>
        /// Get the product of two JVals. Will throw if either JVal is not a number.
        /// </summary>
        public static double operator *(JVal lhs, JVal rhs) => (double)lhs * (double)rhs;
        /// <summary>
        /// Get the product of a JVal and a double. Will throw if the JVal is not a number.
        /// </summary>
        public static double operator *(JVal lhs, double rhs) => (double)lhs * rhs;
        /// <summary>
        /// Get the product of a double and a JVal. Will throw if the JVal is not a number.
        /// </summary>
        public static double operator *(double lhs, JVal rhs) => lhs * (double)rhs;

        /// <summary>
        /// Get the quotient of two JVals. Will throw if either JVal is not a number.
        /// </summary>
        public static double operator /(JVal lhs, JVal rhs) => (double)lhs / (double)rhs;
        /// <summary>
        /// Get the quotient of a JVal and a double. Will throw if the JVal is not a number.
        /// </summary>
        public static double operator /(JVal lhs, double rhs) => (double)lhs / rhs;
        /// <summary>
        /// Get the quotient of a double and a JVal. Will throw if the JVal is not a number.
        /// </summary>
        public static double operator /(double lhs, JVal rhs) => lhs / (double)rhs;

        /// <summary>
        /// Get the value of the JVal. Will throw if the JVal is not a number.
        /// </summary>
        public static double operator +(JVal val) => (double)val;
        /// <summary>
        /// Get the sum of two JVals. Will throw if either JVal is not a number.
        /// </summary>
        public static double operator +(JVal lhs, JVal rhs) => (double)lhs + (double)rhs;
        /// <summary>
        /// Get the sum of a JVal and a double. Will throw if the JVal is not a number.
        /// </summary>
        public static double operator +(JVal lhs, double rhs) => (double)lhs + rhs;
        /// <summary>
        /// Get the sum of a double and a JVal. Will throw if the JVal is not a number.
        /// </summary>
        public static double operator +(double lhs, JVal rhs) => lhs + (double)rhs;

        /// <summary>
        /// Return the negation of the given JVal. Will throw if the JVal is not a number.
        /// </summary>
        public static double operator -(JVal val) => -(double)val;
        /// <summary>
        /// Get the difference of two JVals. Will throw if either JVal is not a number.
        /// </summary>
        public static double operator -(JVal lhs, JVal rhs) => (double)lhs - (double)rhs;
        /// <summary>
        /// Get the difference of a JVal and a double. Will throw if the JVal is not a number.
        /// </summary>
        public static double operator -(JVal lhs, double rhs) => (double)lhs - rhs;
        /// <summary>
        /// Get the difference of a double and a JVal. Will throw if the JVal is not a number.
        /// </summary>
        public static double operator -(double lhs, JVal rhs) => lhs - (double)rhs;

        /// <summary>Returns the dividend of two JVals. Will throw if either JVal is not a number.</summary>
        public static double operator %(JVal lhs, JVal rhs) => (double)lhs % (double)rhs;
        /// <summary>Returns the dividend of a JVal and a double. Will throw if the JVal is not a number.</summary>
        public static double operator %(JVal lhs, double rhs) => (double)lhs % rhs;
        /// <summary>Returns the dividend of a double and a JVal. Will throw if the JVal is not a number.</summary>
        public static double operator %(double lhs, JVal rhs) => lhs % (double)rhs;

        #endregion

        #region "Comparison"
        /// <summary>Returns whether a JVal is less than another. Will throw if either JVal is not a number.</summary>
        public static bool operator <(JVal lhs, JVal rhs) => (double)lhs < (double)rhs;
        /// <summary>Returns whether a JVal is less than a double. Will throw if the JVal is not a number.</summary>
        public static bool operator <(JVal lhs, double rhs) => (double)lhs < rhs;
        /// <summary>Returns whether a double is less than a JVal. Will throw if the JVal is not a number.</summary>
        public static bool operator <(double lhs, JVal rhs) => lhs < (double)rhs;
        /// <summary>Returns whether a JVal is greater than another. Will throw if either JVal is not a number.</summary>
        public static bool operator >(JVal lhs, JVal rhs) => (double)lhs > (double)rhs;
        /// <summary>Returns whether a JVal is greater than a double. Will throw if the JVal is not a number.</summary>
        public static bool operator >(JVal lhs, double rhs) => (double)lhs > rhs;
        /// <summary>Returns whether a double is greater than a JVal. Will throw if the JVal is not a number.</summary>
        public static bool operator >(double lhs, JVal rhs) => lhs > (double)rhs;
        /// <summary>Returns whether a JVal is less than or equal to another. Will throw if either JVal is not a number.</summary>
        public static bool operator <=(JVal lhs, JVal rhs) => (double)lhs <= (double)rhs;
        /// <summary>Returns whether a JVal is less than or equal to a double. Will throw if the JVal is not a number.</summary>
        public static bool operator <=(JVal lhs, double rhs) => (double)lhs <= rhs;
        /// <summary>Returns whether a double is less than or equal to a JVal. Will throw if the JVal is not a number.</summary>
        public static bool operator <=(double lhs, JVal rhs) => lhs <= (double)rhs;
        /// <summary>Returns whether a JVal is greater than or equal to another. Will throw if either JVal is not a number.</summary>
        public static bool operator >=(JVal lhs, JVal rhs) => (double)lhs >= (double)rhs;
        /// <summary>Returns whether a JVal is greater than or equal to a double. Will throw if the JVal is not a number.</summary>
        public static bool operator >=(JVal lhs, double rhs) => (double)lhs >= rhs;
        /// <summary>Returns whether a double is greater than or equal to a JVal. Will throw if the JVal is not a number.</summary>
        public static bool operator >=(double lhs, JVal rhs) => lhs >= (double)rhs;

        /// <summary>Returns whether a JVal is <see cref="False"/>. Will throw if the JVal is not a bool.</summary>
        public static bool operator !(JVal val) => !(bool)val;
        #endregion

        public override bool Equals(object? obj)
        {
            // Equality is on both fields. Numbers compare by value because objRef is the shared
            // marker. Strings compare by content through string.Equals. Dictionaries and lists
            // compare by reference, since neither overrides Equals.
            return obj is JVal val
                && structVal == val.structVal
                && EqualityComparer<object?>.Default.Equals(objRef, val.objRef);
        }

        public bool Equals(JVal other)
        {
            // Same rule as Equals(object), without boxing. Keep the two methods and GetHashCode
            // consistent.
            return structVal == other.structVal && EqualityComparer<object?>.Default.Equals(objRef, other.objRef);
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal values always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 392392026;
            hashCode = hashCode * -1521134295 + structVal.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<object?>.Default.GetHashCode(objRef);
            return hashCode;
        }

        #region "Equality Comparison"

        /// <summary>
        /// Returns if left is equal to right. Objects and arrays are compared by reference, strings by value.
        /// There is no deep comparison for objects.
        /// </summary>
        public static bool operator==(JVal left, JVal right) => left.Equals(right);
        /// <summary> Returns if left and right are not equal. See <see cref="operator==(JVal, JVal)"/> for more information. </summary>
        public static bool operator !=(JVal left, JVal right) => !(left == right);

        /// <summary> Returns whether a JVal is equal to a double. Will throw if the JVal is not a number. </summary>
        public static bool operator==(JVal lhs, double rhs) => (double)lhs == rhs;
        /// <summary> Returns whether a double is equal to a JVal. Will throw if the JVal is not a number. </summary>
        public static bool operator==(double lhs, JVal rhs) => lhs == (double)rhs;
        /// <summary> Returns whether a JVal is equal to a bool. Will throw if the JVal is not a bool. </summary>
        public static bool operator==(JVal lhs, bool rhs) => (bool)lhs == rhs;
        /// <summary> Returns whether a bool is equal to a JVal. Will throw if the JVal is not a bool. </summary>
        public static bool operator==(bool lhs, JVal rhs) => lhs == (bool)rhs;
        /// <summary>
        /// Returns whether a JVal is equal to a string. Will throw if the JVal is not a string. If the
        /// underlying string via <see cref="AsString" /> is null, returns true if RHS is null.
        /// </summary>
        public static bool operator==(JVal lhs, string? rhs) => (string?)lhs == rhs;
        /// <summary>
        /// Returns whether a string is equal to a JVal. Will throw if the JVal is not a string. If the
        /// underlying string via <see cref="AsString" /> is null, returns true if LHS is null.
        /// </summary>
        public static bool operator==(string? lhs, JVal rhs) => lhs == (string?)rhs;
        /// <summary> Returns whether a JVal is equal to a JObj by reference comparison. </summary>
        public static bool operator==(JVal lhs, Dictionary<string, JVal>? rhs) => (Dictionary<string, JVal>?)lhs == rhs;
        /// <summary> Returns whether a JObj is equal to a JVal by reference comparison. </summary>
        public static bool operator==(Dictionary<string, JVal>? lhs, JVal rhs) => lhs == (Dictionary<string, JVal>?)rhs;
        /// <summary> Returns whether a JVal is equal to a JArray by reference comparison. </summary>
        public static bool operator==(JVal lhs, List<JVal>? rhs) => (List<JVal>?)lhs == rhs;
        /// <summary> Returns whether a JArray is equal to a JVal by reference comparison. </summary>
        public static bool operator==(List<JVal>? lhs, JVal rhs) => lhs == (List<JVal>?)rhs;
        
        /// <summary> Returns whether a JVal is not equal to a double. Will throw if the JVal is not a number. </summary>
        public static bool operator!=(JVal lhs, double rhs) => (double)lhs != rhs;
        /// <summary> Returns whether a double is not equal to a JVal. Will throw if the JVal is not a number. </summary>
        public static bool operator!=(double lhs, JVal rhs) => lhs != (double)rhs;
        /// <summary> Returns whether a JVal is not equal to a bool. Will throw if the JVal is not a bool. </summary>
        public static bool operator!=(JVal lhs, bool rhs) => (bool)lhs != rhs;
        /// <summary> Returns whether a bool is not equal to a JVal. Will throw if the JVal is not a bool. </summary>
        public static bool operator!=(bool lhs, JVal rhs) => lhs != (bool)rhs;
        /// <summary>
        /// Returns whether a JVal is not equal to a string. Will throw if the JVal is not a string. If the
        /// underlying string via <see cref="AsString" /> is null, returns true if RHS is not null.
        /// </summary>
        public static bool operator!=(JVal lhs, string? rhs) => (string?)lhs != rhs;
        /// <summary>
        /// Returns whether a string is not equal to a JVal. Will throw if the JVal is not a string. If the
        /// underlying string via <see cref="AsString" /> is null, returns true if LHS is not null.
        /// </summary>
        public static bool operator!=(string? lhs, JVal rhs) => lhs != (string?)rhs;
        /// <summary> Returns whether a JVal is not equal to a JObj by reference comparison. </summary>
        public static bool operator !=(JVal lhs, Dictionary<string, JVal>? rhs) => (Dictionary<string, JVal>?)lhs != rhs;
        /// <summary> Returns whether a JObj is not equal to a JVal by reference comparison. </summary>
        public static bool operator !=(Dictionary<string, JVal>? lhs, JVal rhs) => lhs != (Dictionary<string, JVal>?)rhs;
        /// <summary> Returns whether a JVal is not equal to a JArray by reference comparison. </summary>
        public static bool operator !=(JVal lhs, List<JVal>? rhs) => (List<JVal>?)lhs != rhs;
        /// <summary> Returns whether a JArray is not equal to a JVal by reference comparison. </summary>
        public static bool operator !=(List<JVal>? lhs, JVal rhs) => lhs != (List<JVal>?)rhs;
        
        #endregion

        #region "Other Accessors"
        /// <summary>
        /// Returns the type of the underlying .NET type. 
        /// </summary>
        public Type ValueType {
            // Null reports typeof(void). Strings, objects and arrays report their runtime type.
            get
            {
                if (objRef == null) return typeof(void);
                if(ReferenceEquals(objRef, _valueMarker))
                {
                    // double.IsInfinity returns true for both infinities.
                    if (double.IsInfinity(structVal)) return typeof(bool);
                    return typeof(double);
                }
                return objRef.GetType();
            }
        }
        /// <summary>
        /// Returns the type code for this JVal, indicating the underlying type.
        /// </summary>
        public JType TypeCode {
            // Checks run in encoding order: null reference, then the marker (infinity means bool),
            // then the type code stored by the reference constructors.
            get
            {
                if (objRef == null) return JType.Null;
                if(ReferenceEquals(objRef, _valueMarker))
                {
                    if(double.IsInfinity(structVal)) return JType.Bool;
                    return JType.Number;
                }
                // This holds only for the string, object and array constructors, which are the
                // only ones that store a JType code in structVal with a non-marker objRef.
                return (JType)structVal;
            }
        }

        /// <summary>
        /// Returns a pseudo-typeof name for this JVal: "number", "bool", "object", "array", "string" or "null".
        /// </summary>
        public string ValueTypeString {
            get
            {
                return TypeCode switch
                {
                    JType.Number => "number",
                    JType.Bool => "bool",
                    JType.Object => "object",
                    JType.Array => "array",
                    JType.String => "string",
                    _ => "null"
                };
            }
        }
        #endregion
        
        /// <summary>
        /// Return the value of the object associated with the specific key in this JVal, or <see cref="Null"/>
        /// if the key is missing. Throws if this is not an object.
        /// </summary>
        public JVal this[string key]
        {
            // A missing key yields Null rather than throwing, so lookups can be chained with
            // NullCoalesceObject. A non-object throws InvalidCastException from the cast, but Null
            // first becomes a null dictionary, and calling TryGetValue on it gives
            // NullReferenceException.
            get => ((Dictionary<string, JVal>)this).TryGetValue(key, out var res) ? res : Null;
            // Assignment adds or overwrites the key. The Add(string, JVal) method throws instead
            // on a duplicate key.
            set => ((Dictionary<string, JVal>)this)[key] = value;
        }

        /// <summary>
        /// Gets the underlying array value at the specified index. Setting an index is
        /// only valid if the index is less than <see cref="Count">the count</see>.
        /// </summary>
        public JVal this[int index]
        {
            // An index out of range throws ArgumentOutOfRangeException with the name "index". The
            // cast throws for non-arrays.
            get
            {
                var arr = (List<JVal>)this;
                if (index < 0 || index >= arr.Count) throw new ArgumentOutOfRangeException(nameof(index));
                return arr[index];
            }
            // The setter never grows the array. Use Add to append.
            set
            {
                var arr = (List<JVal>)this;
                if (index < 0 || index >= arr.Count) throw new ArgumentOutOfRangeException(nameof(index));
                arr[index] = value;
            }
        }
        
        /// <summary>
        /// Return the count of items in this object or array. Returns zero if this is <see cref="Null"/> or otherwise
        /// not an object or an array.
        /// </summary>
        public int Count
        {
            // Counting is lenient: Null, numbers, bools and strings give 0 instead of throwing.
            get
            {
                var obj = AsObject();
                if (obj != null) return obj.Count;
                var arr = AsArray();
                if (arr != null) return arr.Count;
                return 0;
            }
        }

        /// <summary> Obtain an enumerator over the underlying object's KeyValuePairs. Throws if object was not an object. </summary>
        public PairsEnumerator Pairs => new PairsEnumerator((Dictionary<string, JVal>)this);
        /// <summary> Obtain an enumerator over the underlying object's keys. Throws if object was not an object. </summary>
        public Dictionary<string, JVal>.KeyCollection Keys => ((Dictionary<string, JVal>)this).Keys;
        /// <summary> Obtain an enumerator over the underlying object's values. Throws if object was not an object. </summary>
        public Dictionary<string, JVal>.ValueCollection ObjectValues => ((Dictionary<string, JVal>)this).Values;
        /// <summary> Obtain an enumerator over the underlying array's values. Throws if object was not an array. </summary>
        public ArrayEnumerator ArrayValues => new ArrayEnumerator((List<JVal>)this);
        /// <summary> Obtain an enumerator over the underlying object or array's values. Throws if neither an object nor an array. </summary>
        public ValuesEnumerator Values => new ValuesEnumerator(this);

        /// <summary>
        /// <para>If this JVal is Null, return the specified JVal valueIfNull. Otherwise, return this.</para>
        /// <para>This is primarily so that instead of a ternary check:
        /// <code>JVal valueThatShouldNotBeNull = computation() == null ? otherValue : computation();</code>
        /// We may say the following:
        /// <code>JVal valueThatShouldNotBeNull = computation().NullCoalesce(otherValue);</code>
        /// This makes it easier to avoid writing computation() twice.
        /// </para>
        /// </summary>
        public JVal NullCoalesce(JVal valueIfNull) => IsNull ? valueIfNull : this;
        /// <summary>
        /// <para>If this JVal is Null, return the specified double valueIfNull. Otherwise, return this.</para>
        /// <para>This is primarily so that instead of a ternary check:
        /// <code>JVal valueThatShouldNotBeNull = computation() == null ? otherValue : computation();</code>
        /// We may say the following:
        /// <code>JVal valueThatShouldNotBeNull = computation().NullCoalesce(otherValue);</code>
        /// This makes it easier to avoid writing computation() twice.
        /// </para>
        /// </summary>
        public JVal NullCoalesce(double valueIfNull) => IsNull ? new JVal(valueIfNull) : this;
        /// <summary>
        /// <para>If this JVal is Null, return the specified bool valueIfNull. Otherwise, return this.</para>
        /// <para>This is primarily so that instead of a ternary check:
        /// <code>JVal valueThatShouldNotBeNull = computation() == null ? otherValue : computation();</code>
        /// We may say the following:
        /// <code>JVal valueThatShouldNotBeNull = computation().NullCoalesce(otherValue);</code>
        /// This makes it easier to avoid writing computation() twice.
        /// </para>
        /// </summary>
        public JVal NullCoalesce(bool valueIfNull) => IsNull ? new JVal(valueIfNull) : this;
        /// <summary>
        /// <para>If this JVal is Null, return the specified string valueIfNull. Otherwise, return this.</para>
        /// <para>This is primarily so that instead of a ternary check:
        /// <code>JVal valueThatShouldNotBeNull = computation() == null ? otherValue : computation();</code>
        /// We may say the following:
        /// <code>JVal valueThatShouldNotBeNull = computation().NullCoalesce(otherValue);</code>
        /// This makes it easier to avoid writing computation() twice.
        /// </para>
        /// </summary>
        public JVal NullCoalesce(string valueIfNull) => IsNull ? new JVal(valueIfNull) : this;
        /// <summary>
        /// <para>If this JVal is Null, return a JSON object. This is primarily used in tandem with the
        /// doctor djinni pattern to make accessing values way easier. IE instead of writing:</para>
        /// <code>
        ///     bool? v = (bool?)json["key1"]?["key2"]?["key3"];
        /// </code>
        /// <para>Where if at any part of the object is missing accessing things will return null,
        /// you can write this:</para>
        /// <code>
        ///     bool? v = (bool?)json["key1"].NullCoalesceObject()["key2"].NullCoalesceObject()["bool_value"];
        /// </code>
        /// <para>This allows you to access any value, potentially undefined, without the constant null checking
        /// that would otherwise be required.</para>
        /// </summary>
        public JVal NullCoalesceObject() => IsNull ? NewObject() : this;
        /// <summary>
        /// <para>If this JVal is Null, return a JSON array. This is primarily used in tandem with the
        /// doctor djinni pattern to make accessing values way easier. IE instead of writing:
        /// <code>
        ///     float? v = (float?)json["data"]?[2]?[5];
        /// </code>
        /// Where if at any part of the array is missing accessing things will return null,
        /// you can write this:
        /// <code>
        ///     foreach(var data in json["data"].NullCoalesceArray()) {
        ///         var element = data.NullCoalesceArray()[5];
        ///         if(element == JVal.Null) continue;
        ///         float v = (float) element 
        ///     }
        /// </code>
        /// This allows you to access any value, potentially undefined, without the constant null checking
        /// that would otherwise be required.</para>
        /// </summary>
        public JVal NullCoalesceArray() => IsNull ? NewArray() : this;

        #region "Stringify and ToString"
        /// <summary>
        /// Each thread keeps one reusable builder so repeated Stringify and ParseString calls do
        /// not allocate a new one every time.
        /// </summary>
        [ThreadStatic]
        private static System.Text.StringBuilder? _strBuilder;
        [ThreadStatic]
        private static bool strBuilderAcquired;

        /// <summary>
        /// Reentrancy guard. If the cached builder is already in use on this thread (for example,
        /// ToString called while Stringify is running), a fresh builder is returned so the cached
        /// one is not overwritten mid-write.
        /// </summary>
        private static System.Text.StringBuilder AcquireStringBuilder()
        {
            if (strBuilderAcquired) return new System.Text.StringBuilder();
            strBuilderAcquired = true;
            return _strBuilder ?? (_strBuilder = new System.Text.StringBuilder());
        }

        /// <summary>
        /// Always clears the builder, so it must be called only after the result string is taken.
        /// The flag is reset only when the cached builder comes back; temporary builders are simply
        /// dropped.
        /// </summary>
        private static void ReleaseStringBuilder(System.Text.StringBuilder str)
        {
            str.Clear();
            if (ReferenceEquals(str, _strBuilder))
                strBuilderAcquired = false;
        }
        
        /// <summary>
        /// Uses a private builder rather than the cached one, since the debugger may evaluate this
        /// while the cached builder is in use on the same thread.
        /// </summary>
        private string DebugToString() {
            var str = new System.Text.StringBuilder();
            Stringify(str, toStringMaxLength, default, 0);
            return str.ToString();
        }

        [Obsolete("Use ToValueString")]
        public override string ToString() 
        {
            // Acquire and release are paired in try/finally so an exception cannot leave the
            // cached builder marked as in use.
            var str = AcquireStringBuilder();
            try
            {
                Stringify(str, toStringMaxLength, default, 0);
                return str.ToString();
            }
            finally
            {
                ReleaseStringBuilder(str);
            }
        }

        /// <summary>
        /// With the default options there is no indentation and ":" and "," have no spaces, e.g.
        /// {"a":[1,2]}.
        /// </summary>
        public string Stringify(JValFormattingOptions formatting = default /* defaults to "minified" formatting, no spaces */)
        {
            var str = AcquireStringBuilder();
            try
            {
                // An int.MaxValue limit means output is never cut short here, so the false return
                // is not checked.
                Stringify(str, int.MaxValue, formatting, 0);
                return str.ToString();
            }
            finally
            {
                ReleaseStringBuilder(str);
            }
        }

        /// <summary>
        /// Appends to the caller's builder, which is not cleared. The length limit applies to the
        /// builder's whole length, including any text already in it.
        /// </summary>
        public void Stringify(System.Text.StringBuilder str, JValFormattingOptions formatting = default)
        {
            if(!Stringify(str, int.MaxValue, formatting, 0)) throw new OverflowException("Size of json was too long for Stringify");
        }

        // To support the debug view, we can avoid using an atrocious amount of string allocations by simply having a max length argument here.
        bool Stringify(System.Text.StringBuilder str, int maxLength, JValFormattingOptions formatting, int indent, bool isKeyValue = false)
        {
            // The limit is checked only when a value starts, so output can run past maxLength by
            // one value before "..." is appended. A false return propagates up through every
            // container and stops the write.
            if(str.Length >= maxLength) {
                str.Append("...");
                return false;
            }
            switch (TypeCode)
            {
                case JType.Null:
                default:
                    str.Append("null");
                    break;
                case JType.Number:
                    // Number text uses the invariant culture, so a '.' decimal point is written
                    // regardless of locale.
                    str.Append(structVal.ToStringInvariant());
                    break;
                case JType.Bool:
                    str.Append(double.IsPositiveInfinity(structVal) ? "true" : "false");
                    break;
                case JType.String:
                    str.Append('"');
                    // Both string values and keys go through JavaScript-style escaping so quotes,
                    // backslashes and control characters stay valid inside the quotes.
                    str.Append(AsString().Escape(StringEscapeStyle.JavaScript));
                    str.Append('"');
                    break;
                case JType.Object:
                    // Only an object that is the value of a key, below the top level, is moved
                    // onto its own line. Array elements pass isKeyValue as false.
                    if(indent > 0 && isKeyValue && formatting.ObjectOpenersOnNewLine) {
                        str.AppendLine();
                        str.Append(' ', indent);
                    }
                    str.Append('{');
                    indent += formatting.IndentPerLevel;
                    // Records where the members start. If the length is unchanged after the loop,
                    // the object was empty and no trailing comma needs removing, so {} is written.
                    var objStartIndex = str.Length;
                    var colon = formatting.Indent ? ": " : ":";
                    foreach (var pair in Pairs)
                    {
                        if (formatting.Indent)
                        {
                            str.AppendLine();
                            str.Append(' ', indent);
                        }
                        str.Append('"');
                        str.Append(pair.Key.Escape(StringEscapeStyle.JavaScript));
                        str.Append('"');
                        str.Append(colon);
                        // Passes true so nested objects and arrays know they follow a "key:" and
                        // can apply ObjectOpenersOnNewLine.
                        if(!pair.Value.Stringify(str, maxLength, formatting, indent, true)) return false;
                        // Every member writes a comma after itself. The last one is cut off after
                        // the loop, which avoids a first or last check inside the loop.
                        str.Append(',');
                    }
                    indent -= formatting.IndentPerLevel;
                    if (str.Length != objStartIndex)
                    {
                        // Removes the trailing ','. When members were written, the character
                        // before the newline is always that comma.
                        str.Length--;
                        if (formatting.Indent)
                        {
                            str.AppendLine();
                            str.Append(' ', indent);
                        }
                    }
                    str.Append('}');
                    break;
                case JType.Array:
                    var maxValsPerLine = formatting.MaxArrayValuesPerLine;
                    if(indent > 0 && isKeyValue && formatting.ObjectOpenersOnNewLine)
                    {
                        str.AppendLine();
                        str.Append(' ', indent);
                    }
                    str.Append('[');
                    indent += formatting.IndentPerLevel;
                    var arrStartIndex = str.Length;
                    // A single-value-per-line layout, or no indent at all, uses a bare ",";
                    // otherwise ", " separates values that share a line. The removal after the
                    // loop cuts exactly this many characters.
                    var comma = maxValsPerLine == 1 || !formatting.Indent ? "," : ", ";
                    // Starts at the limit so the first element always begins a new line when
                    // MaxArrayValuesPerLine is positive.
                    var valsThisLine = maxValsPerLine;
                    foreach (var val in ArrayValues)
                    {
                        var isComplexVal = val.IsArray || val.IsObject;
                        // A zero or negative MaxArrayValuesPerLine turns off line wrapping for
                        // plain values.
                        if(maxValsPerLine > 0)
                        {
                            if(valsThisLine >= maxValsPerLine)
                            {
                                valsThisLine = 0;
                                str.AppendLine();
                                str.Append(' ', indent);
                                // A line break was just written, so a nested container must not
                                // add a second break.
                                isComplexVal = false;
                            }
                        }
                        if(formatting.Indent && isComplexVal)
                        {
                            str.AppendLine();
                            str.Append(' ', indent);
                        }
                        if (!val.Stringify(str, maxLength, formatting, indent)) return false;
                        str.Append(comma);
                        ++valsThisLine;
                    }
                    indent -= formatting.IndentPerLevel;
                    if (str.Length != arrStartIndex)
                    {
                        // Removes the separator after the last element, whose length is 1 or 2
                        // depending on the choice made above.
                        str.Length -= comma.Length;
                        // The closing bracket goes on its own line only inside a nested container.
                        // At the top level it follows the last value directly.
                        if(indent > 0) 
                        {
                            // Checks whether the last element was itself an array or object, so
                            // that the bracket can move to a new line after it.
                            var isObjClose = str[str.Length - 1] == ']' || str[str.Length - 1] == '}';
                            if(maxValsPerLine > 0 || isObjClose)
                            {
                                str.AppendLine();
                                str.Append(' ', indent);
                            }
                        }
                    }
                    str.Append(']');
                    break;
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Parses the specified string as JSON. Will throw a <see cref="InvalidFormatException"/>
        /// if the JSON was incorrectly formatted.
        /// </summary>
        public static JVal Parse(string text)
        {
            // Null text is refused up front. The parser reads Source.Length in its constructor and
            // would otherwise fail with a less clear exception.
            if (text == null) throw new ArgumentNullException(nameof(text));
            // The parser is a struct holding the position state for one parse, so a single parse
            // never shares position with another.
            return new JValParser(text).Parse();
        }

        /// <summary>
        /// One shared instance per process. Number and bool JVals are recognized by reference
        /// identity with it, so it must never be replaced.
        /// </summary>
        private static readonly _ValueMarker _valueMarker = new _ValueMarker();

        /// <summary>
        /// A struct wrapper whose GetEnumerator returns the dictionary's struct enumerator, so
        /// foreach over Pairs does not box. The interface implementations box only when used
        /// through IEnumerable.
        /// </summary>
        public readonly struct PairsEnumerator : IEnumerable<KeyValuePair<string, JVal>>
        {
            readonly Dictionary<string, JVal> obj;

            public PairsEnumerator(Dictionary<string, JVal> obj) =>
                this.obj = obj;

            public Dictionary<string, JVal>.Enumerator GetEnumerator() => obj.GetEnumerator();

            IEnumerator<KeyValuePair<string, JVal>> IEnumerable<KeyValuePair<string, JVal>>.GetEnumerator() => GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Same pattern for arrays: foreach binds to List&lt;JVal&gt;.Enumerator without
        /// allocating.
        /// </summary>
        public readonly struct ArrayEnumerator : IEnumerable<JVal>
        {
            readonly List<JVal> arr;

            public ArrayEnumerator(List<JVal> arr) =>
                this.arr = arr;

            public List<JVal>.Enumerator GetEnumerator() => arr.GetEnumerator();
            IEnumerator<JVal> IEnumerable<JVal>.GetEnumerator() => GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public readonly struct ValuesEnumerator : IEnumerable<JVal>
        {
            readonly JVal val;

            public ValuesEnumerator(JVal val) =>
                this.val = val;

            /// <summary>
            /// The container type is chosen when enumeration starts, not when Values is read. Null,
            /// numbers, bools and strings throw here.
            /// </summary>
            public CombinedValuesEnumerator GetEnumerator()
            {
                if (val.AsObject() is Dictionary<string, JVal> obj) return new CombinedValuesEnumerator(obj.Values.GetEnumerator());
                if (val.AsArray() is List<JVal> arr) return new CombinedValuesEnumerator(arr.GetEnumerator());
                throw new InvalidOperationException("Couldn't enumerate JVal.Values, was neither an object nor an array");
            }
            IEnumerator<JVal> IEnumerable<JVal>.GetEnumerator() => GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
        /// <summary>
        /// Exactly one of the two nullable enumerators is set. Each method works on a copy of it
        /// and writes the copy back, because a mutable struct inside a Nullable cannot be advanced
        /// in place.
        /// </summary>
        [Serializable]
        public struct CombinedValuesEnumerator : IEnumerator<JVal>
        {
            Dictionary<string, JVal>.ValueCollection.Enumerator? objEnum;
            List<JVal>.Enumerator? arrEnum;
            JVal current;

            internal CombinedValuesEnumerator(Dictionary<string, JVal>.ValueCollection.Enumerator objEnum) {
                this.objEnum = objEnum;
                arrEnum = null;
                current = default;
            }

            internal CombinedValuesEnumerator(List<JVal>.Enumerator arrEnum) {
                objEnum = null;
                this.arrEnum = arrEnum;
                current = default;
            }

            public void Dispose() {
                if(objEnum.HasValue) {
                    var e = objEnum.Value;
                    e.Dispose();
                    objEnum = e;   
                }
                if(arrEnum.HasValue) {
                    var e = arrEnum.Value;
                    e.Dispose();
                    arrEnum = e;   
                }
            }

            /// <summary>
            /// Current is taken even after MoveNext returns false, when the framework enumerators
            /// give default. Current is then Null.
            /// </summary>
            public bool MoveNext() {
                if(objEnum.HasValue) {
                    var e = objEnum.Value;
                    var r = e.MoveNext();
                    current = e.Current;
                    // The write-back stores the advanced position; without it the next call would
                    // restart from the same place.
                    objEnum = e;
                    return r;
                }
                if(arrEnum.HasValue) {
                    var e = arrEnum.Value;
                    var r = e.MoveNext();
                    current = e.Current;
                    arrEnum = e;
                    return r;
                }
                return false;
            }

            public JVal Current => current;
            object System.Collections.IEnumerator.Current => Current;
            void System.Collections.IEnumerator.Reset() {
                if(objEnum.HasValue) {
                    // Reset is reached only through the interface, so the enumerator is boxed,
                    // reset, then unboxed back into the field.
                    System.Collections.IEnumerator e = objEnum.Value;
                    e.Reset();
                    objEnum = (Dictionary<string, JVal>.ValueCollection.Enumerator) e;
                }
                if(arrEnum.HasValue) {
                    System.Collections.IEnumerator e = arrEnum.Value;
                    e.Reset();
                    arrEnum = (List<JVal>.Enumerator) e;
                }
                current = default;
            }
        }

        // Only used as an arbitrary non-null value in this.objRef to identity a value type
        // and to differentiate it from a null reference in objRef.
        sealed class _ValueMarker
        {
            public override string ToString() => "ValueMarker";
        }

        #region Backend JVal Parser 
        // A list of valid hexadecimal values, with each value corresponding to the
        // respective index in the array (e.g. 'a' matches 10)
        static readonly int[] hexDigits = new[]
        {
                10, 11, 12,
                13, 14, 15
        };
        /// <summary>
        /// Col and Line are 1-based and feed the error messages. Col advances on every character
        /// taken and resets to 1 after '\n'.
        /// </summary>
        struct JValParser
        {
            public string Source;
            public int Index;
            public int Length;
            public int Col;
            public int Line;

            /// <summary>
            /// Parsing starts at line 1, column 1.
            /// </summary>
            public JValParser(string source)
            {
                Source = source;
                Index = 0;
                Col = 1;
                Line = 1;
                Length = Source.Length;
            }

            public JVal Parse()
            {
                var val = ParseValue();
                // ParseValue does not skip whitespace after a value, so trailing whitespace is
                // skipped here and any other character left over fails.
                ConsumeWhitespace();
                if (Index < Length)
                    throw new Franca.InvalidFormatException("Expected end of file in json after value");

                return val;
            }

            JVal ParseValue()
            {
                ConsumeWhitespace();
                // Reading the first character consumes it. Each branch below continues from the
                // character after it.
                var c = NoEOF(GetChar());
                switch (c)
                {
                    case 't':
                        // 't' is already consumed, so ParseLiteral checks only "rue".
                        ParseLiteral("true");
                        return JVal.True;
                    case 'f':
                        ParseLiteral("false");
                        return JVal.False;
                    case 'n':
                        ParseLiteral("null");
                        return JVal.Null;
                    case '"':
                        return ParseString();
                    case '[':
                        return ParseArray();
                    case '{':
                        return ParseObject();
                    case '-':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        return ParseNumber(c);
                    default:
                        // By this point Col has already moved past the bad character, so the
                        // column reported is one to the right of it.
                        throw new Franca.InvalidFormatException("Unexpected token in json on line " + Line.ToStringInvariant() + " column " + Col.ToStringInvariant() + ", expected value");
                }
            }

            /// <summary>
            /// Builds the value from separate parts. Example "-12.5e2": the whole part is 12, the
            /// fraction is 0.5, the sign gives -12.5, and the exponent gives -12.5 * 10^2 = -1250.
            /// </summary>
            JVal ParseNumber(char c)
            {
                // A digit was already consumed by ParseValue, so the parser steps back to let
                // ParseNumberPart read it. A '-' stays consumed because it is not part of the
                // digits.
                if (c != '-') Index--;
                var isNegative = c == '-';

                double wholePart = ParseNumberPart(false);
                double fracPart = 0;
                // NullEOF turns end of input into '\0', so a number at the very end of the text
                // finishes cleanly.
                c = NullEOF(PeekChar());

                if (c == '.')
                {
                    Advance();
                    fracPart = ParseNumberPart(true);
                }
                double? exponentPart = null;
                c = NullEOF(PeekChar());

                if (c == 'e' || c == 'E')
                {
                    Advance();
                    bool negExp = false;
                    // After 'e' a sign or digit is required, so end of input here is an error.
                    c = NoEOF(PeekChar());
                    if (c == '+' || c == '-')
                    {
                        negExp = c == '-';
                        Advance();
                    }
                    exponentPart = ParseNumberPart(false);
                    if (negExp) exponentPart = -exponentPart;
                }

                // The sign is applied after adding the fraction, so "-0.5" gives -(0 + 0.5) rather
                // than -0 + 0.5.
                var val = wholePart + fracPart;
                if (isNegative) val = -val;
                if (exponentPart.HasValue)
                    val = val * Math.Pow(10, exponentPart.Value);

                // The JVal(double) constructor throws ArgumentOutOfRangeException when the result
                // is infinite, for example with a very large exponent. That exception is not
                // converted to InvalidFormatException.
                return new JVal(val);
            }

            /// <summary>
            /// At least one digit is required, so "-", "1." and "1e" are rejected. Digits are
            /// gathered greedily, and the first non-digit is given back by stepping the index back.
            /// </summary>
            double ParseNumberPart(bool isFraction)
            {
                if (!NullEOF(PeekChar()).IsDigit()) throw new InvalidFormatException("Invalid character in number in json on line " + Line.ToStringInvariant() + " column " + Col.ToStringInvariant() + ", expected digit");

                double val = 0;

                // Fraction digits build a numerator and a divisor together. For example, "25"
                // gives 25 / 100 = 0.25.
                if (isFraction)
                {
                    double divisor = 1;
                    while (true)
                    {
                        var i = GetChar();
                        if (i < 0) break;
                        var c = (char)i;
                        if (!c.IsDigit())
                        {
                            // Steps back so the caller's PeekChar sees the terminating character.
                            // Col is not stepped back, so columns after a number read one high.
                            Index--;
                            break;
                        }

                        val *= 10;
                        divisor *= 10;

                        val += c - '0';
                    }

                    return val / divisor;
                }

                while (true)
                {
                    var i = GetChar();
                    if (i < 0) break;
                    var c = (char)i;
                    if (!c.IsDigit())
                    {
                        Index--;
                        break;
                    }
                    val *= 10;
                    val += c - '0';
                }


                return val;
            }

            JVal ParseObject()
            {
                Dictionary<string, JVal> obj = new Dictionary<string, JVal>();

                // Whitespace is skipped before peeking so that "{ }" is also treated as empty.
                ConsumeWhitespace();

                // check for empty object early
                if (NoEOF(PeekChar()) == '}')
                {
                    GetChar();
                    return new JVal(obj);
                }

                while (true)
                {
                    var keyBeginCol = Col;
                    var keyBeginLine = Line;
                    // Keys are parsed as full values and then type-checked. That way a non-string
                    // key is reported at its starting position, which was captured before parsing.
                    var key = ParseValue();
                    if (!key.IsString) throw new Franca.InvalidFormatException("Invalid value in object in json on line " + keyBeginLine.ToStringInvariant() + " column " + keyBeginCol.ToStringInvariant() +", expected key");
                    ConsumeWhitespace();
                    var c = NoEOF(GetChar());
                    if (c != ':') throw new Franca.InvalidFormatException("Invalid character in object in json on line " + Line.ToStringInvariant() + " column " + Col.ToStringInvariant() + ", expected ':'");
                    // Assignment through the indexer means a repeated key keeps its last value
                    // instead of failing.
                    obj[(string)key] = ParseValue();
                    ConsumeWhitespace();
                    c = NoEOF(GetChar());

                    // A ',' loops back to ParseValue, so a trailing comma as in {"a":1,} fails
                    // with "expected key" rather than being accepted.
                    if (c == '}') break;
                    else if (c == ',') continue;
                    else throw new Franca.InvalidFormatException("Invalid character in object in json on line " + Line.ToStringInvariant() + " column " + Col.ToStringInvariant() + ", expected ',' or '}'");
                }

                return new JVal(obj);
            }

            JVal ParseArray()
            {
                var arr = new List<JVal>();

                // Skipping whitespace first lets "[ ]" parse as empty.
                ConsumeWhitespace();

                // check for empty array early
                if (NoEOF(PeekChar()) == ']')
                {
                    GetChar();
                    return new JVal(arr);
                }

                while (true)
                {
                    arr.Add(ParseValue());
                    ConsumeWhitespace();

                    var c = NoEOF(GetChar());
                    // After a ',' the next ParseValue needs a real value, so [1,] is rejected.
                    if (c == ']') break;
                    else if (c == ',') continue;
                    else throw new Franca.InvalidFormatException("Invalid character in array in json on line " + Line.ToStringInvariant() + " column " + Col.ToStringInvariant() + ", expected ',' or ']'");
                }

                return new JVal(arr);
            }

            JVal ParseString()
            {
                // Uses the shared per-thread builder. This is safe because string parsing never
                // nests, and the release in finally frees it even when an error is thrown.
                var str = AcquireStringBuilder();
                try {
                    while (true)
                    {
                        var c = NoEOF(GetChar());
                        // Raw control characters below U+0020 are not allowed inside strings; they
                        // must be escaped.
                        if (c < ' ') throw new InvalidFormatException("Invalid character in string in json on line " + Line.ToStringInvariant() + " column " + Col.ToStringInvariant());

                        if (c == '\\')
                        {
                            c = NoEOF(GetChar());
                            str.Append(GetEscape(c));
                            continue;
                        }
                        else if (c == '\"')
                            break;
                        else str.Append(c);
                    }

                    // The string is copied out before the finally block clears the builder.
                    return new JVal(str.ToString());
                }
                finally {
                    ReleaseStringBuilder(str);
                }
            }

            char GetEscape(char c)
            {
                return c switch
                {
                    '\\' => '\\',
                    '\"' => '\"',
                    '/' => '/',
                    'b' => '\b',
                    'f' => '\f',
                    'n' => '\n',
                    'r' => '\r',
                    't' => '\t',
                    'u' => GetUnicodeEscape(),
                    _ => throw new InvalidFormatException("Invalid character in string in json on line " + Line.ToStringInvariant() + " column " + Col.ToStringInvariant() + ", expected escape sequence")
                };
            }

            /// <summary>
            /// Reads exactly four hex digits, most significant first: shifts of 12, 8, 4 and 0. For
            /// example, "00e9" gives 0x00E9. Each escape becomes one UTF-16 char, so a surrogate
            /// pair arrives as two separate escapes.
            /// </summary>
            char GetUnicodeEscape()
            {
                int shift = 12;
                int unicode = 0;

                for (int hexDigitsRead = 0; hexDigitsRead < 4; hexDigitsRead++)
                {
                    var c = NoEOF(GetChar());
                    var hex = GetHex(c);
                    // GetHex returns -1 for non-hex characters. Every valid result lies in 0..15.
                    if (hex < 0 || hex >= 16) throw new InvalidFormatException("Invalid character in string in json on line " + Line.ToStringInvariant() + " column " + Col.ToStringInvariant() + ", expected hex character");
                    unicode |= (hex << shift);
                    shift -= 4;
                }

                return (char)unicode;
            }

            void ParseLiteral(string expected)
            {
                // Starts at 1 because ParseValue already consumed and matched the first letter.
                int i = 1;

                while (i < expected.Length)
                {
                    char c = expected[i++];
                    // Peek before advancing, so a mismatch is reported without consuming the bad
                    // character.
                    if (NoEOF(PeekChar()) != c) throw new Franca.InvalidFormatException("Unexpected char in json on line " + Line.ToStringInvariant() + " column " + Col.ToStringInvariant() + ", expected " + c);
                    Advance(); // this could be done outside the loop to avoid an if-check
                }
            }

            void ConsumeWhitespace()
            {
                while (Index < Length)
                {
                    // A newline starts a new line for error reporting. Every other whitespace
                    // character advances the column by one, including '\r', so CRLF counts as one
                    // line.
                    if (NullEOF(PeekChar()) == '\n')
                    {
                        Col = 1;
                        Line++;
                        Index++;
                    }
                    // JSON only requires ' ', '\n', '\t' and '\r'; char.IsWhiteSpace also accepts others such as \v and \f,
                    // which are tolerated here.
                    else if (char.IsWhiteSpace(Source, Index))
                    {
                        Col++;
                        Index++;
                    }
                    else break;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            char NoEOF(int c)
            {
                // Converts the -1 end-of-input value into a format error. Use it wherever more
                // input is required.
                if (c < 0) throw new Franca.InvalidFormatException("Unexpected end of file in json");
                return (char)c;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            char NullEOF(int c)
            {
                // Maps end of input to '\0', which is not a digit, whitespace or any token
                // character, so callers simply stop.
                if (c < 0) return '\0';
                return (char)c;
            }

            /// <summary>
            /// Returns -1 at end of input instead of throwing, so callers choose between NoEOF and
            /// NullEOF.
            /// </summary>
            int GetChar()
            {
                if (Index >= Length) return -1;

                Col++;
                return Source[Index++];
            }

            /// <summary>
            /// Does nothing at the end of input, which keeps Index from passing Length.
            /// </summary>
            void Advance()
            {
                if (Index >= Length) return;
                Col++;
                Index++;
            }

            int PeekChar()
            {
                if (Index >= Length) return -1;
                return Source[Index];
            }

            /// <summary>
            /// Letters map through hexDigits by offset from 'a' or 'A'. For example, 'c' - 'a' = 2
            /// gives 12, in either case.
            /// </summary>
            int GetHex(char c)
            {
                if (c.IsDigit()) return c - '0';
                if (c >= 'a' && c <= 'f') return hexDigits[c - 'a'];
                if (c >= 'A' && c <= 'F') return hexDigits[c - 'A'];
                return -1;
            }
        }
        #endregion
    }
}
