/*
 * Exception for a missing file that carries the path it could not find in Path, alongside the
 * usual message and inner-exception constructors.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace RalsaFen
{
	[Serializable]
	public sealed class BetterFileNotFoundException : Exception
	{
		public string Path { get; private set; }

		public BetterFileNotFoundException(string path)
		{
			Path = path;
		}

		public BetterFileNotFoundException(string path, string message) : base(message)
		{
			Path = path;
		}

		public BetterFileNotFoundException(string path, string message, Exception inner) : base(message, inner)
		{
			Path = path;
		}

		protected BetterFileNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
