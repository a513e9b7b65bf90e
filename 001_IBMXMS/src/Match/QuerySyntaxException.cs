/*
 * A serializable exception that carries only the message given to its constructor.
 */
namespace IBM.XMS.Match
{
    using System;

	[Serializable]
	public class QuerySyntaxException : Exception
	{
		public QuerySyntaxException(string msg) : base(msg)
		{
		}
	}
}
