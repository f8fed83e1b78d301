/*
 * Kinds of JSON value, stored in one byte: null, number, bool, object, array and string.
 */
namespace RalsaFen;

public enum JType : byte
{
    Null,
    Number,
    Bool,
    Object,
    Array,
    String
}
