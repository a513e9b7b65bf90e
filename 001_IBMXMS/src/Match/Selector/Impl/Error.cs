using System;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Unchecked exception raised inside selector processing.
    /// </summary>
    [Serializable]
    class Error : SystemException
	{
		/// <summary> Constructs an <code>Error</code> with no specified detail
		/// message.
		/// </summary>
		public Error() : base()
		{
		}

		/// <summary> Constructs an <code>Error</code> with the specified detail
		/// message.
		/// 
		/// </summary>
		/// <param name="s">the detail message.
		/// </param>
		public Error(System.String s) : base(s)
		{
		}
	}
}
