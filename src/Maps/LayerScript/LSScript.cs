/*
 * Holds a named layer script's functions, keyed case-insensitively and seeded with an LSFunc under
 * MainFunc. LoadFrom tokenizes and parses the source. Any exception is logged with its type,
 * message and stack trace, and null is returned, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Franca;

namespace RalsaFen.Maps.LayerScript
{
	public class LSScript
	{
		public string Name;
		public Dictionary<string, LSFunc> Funcs;

		/// <summary>
		/// The initial function that is started when you first read a LayerScript-enabled level.
		/// </summary>
		public const string MainFunc = "main";

		public LSScript(string name)
		{
			Name = name;
			Funcs = new Dictionary<string, LSFunc>(StringHelper.CaseInsensitiveComparer);
			Funcs[MainFunc] = new LSFunc(MainFunc);
		}

		public static LSScript LoadFrom(string source, string name)
		{
			try
			{
				return LSParser.Parse(LSTokenizer.Tokenize(source, name), name);
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception when loading layer script for '" + name + "' of type " + e.GetType().FullName + ": " + e.Message);
				Console.WriteLine(e.StackTrace);
				return null;
			}
		}
	}
}
