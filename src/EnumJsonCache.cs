/*
 * Converts values of one enum type to and from JSON, with one cache for each type argument.
 * Defined values map to their name string, and reading accepts either a name or a number.
 */
using Franca;
using System;
using System.Collections.Generic;


namespace RalsaFen
{
    public static class EnumJsonCache<T> where T : struct, Enum
    {
        /// <summary>
        /// Runs once per T and stores a JVal holding each defined value's name.
        /// </summary>
        static EnumJsonCache()
        {
            enumToJson = new Dictionary<T, JVal>();
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                string str = value.ToString();
                enumToJson[value] = new JVal(str);
            }
        }

        /// <summary>
        /// Values with no entry in the map are written as the number enumValue.
        /// </summary>
        public static JVal ToJson(T e, int enumValue)
        {
            if (enumToJson.TryGetValue(e, out JVal val))
                return val;
            return new JVal((long)enumValue);
        }

        /// <summary>
        /// Numbers are cast to int without checking that the value is defined. Any other JSON type
        /// returns fallbackValue.
        /// </summary>
        public static int FromJson(JVal value, int fallbackValue, bool ignoreCase)
        {
            if (value.IsString)
            {
                return EnumStringCache<T>.IntFromStringCached((string)value, fallbackValue, ignoreCase);
            }
            else if (value.IsNumber)
            {
                return (int)value;
            }
            else
            {
                return fallbackValue;
            }
        }

        static Dictionary<T, JVal> enumToJson;
    }
}
