// Stand-in for the Parse SDK and its server: the error that faulted tasks carry (inside their AggregateException).
using System;

namespace Parse
{
	public class ParseException : Exception
	{
		public ParseException(string message) : base(message) { }
	}
}
