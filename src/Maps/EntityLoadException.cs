/*
 * Exception raised when loading an entity fails; the constructors that take a name append it to
 * the message, and a name that IsNullOrEmpty reports leaves the message unchanged.
 */
using System;

namespace RalsaFen.Maps
{
	public class EntityLoadException : Exception
	{
		public EntityLoadException()
		{
		}

		public EntityLoadException(string message) : base(message)
		{
		}

		public EntityLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public EntityLoadException(string message, string name) : base(AddNameToMessage(message, name))
		{
		}

		public EntityLoadException(string message, Exception innerException, string name) : base(AddNameToMessage(message, name), innerException)
		{
		}

		/// <summary>
		/// Adds a period first if the message lacks one: "Bad data" with name "Foo" gives "Bad
		/// data. Name was 'Foo'.", and "Bad data." gives the same result.
		/// </summary>
		private static string AddNameToMessage(string message, string name)
		{
			if(name.IsNullOrEmpty())
				return message;
			if(!message.EndsWith("."))
				message += ". Name was '" + name + "'.";
			else
				message += " Name was '" + name + "'.";
			return message;
		}
	}
}
