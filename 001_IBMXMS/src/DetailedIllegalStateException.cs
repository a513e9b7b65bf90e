/*
 * Extends IllegalStateException with an explanation, a suggested user action and a dictionary of
 * inserts, all set once by the constructor. Keys and GetValue read the inserts, and ToString
 * appends both texts after the base report.
 */
using System;
using System.Collections;
namespace IBM.XMS
{
	[Serializable] public  class DetailedIllegalStateException : IllegalStateException, IExceptionDetail
	{
		private String explanation_;
		private String useraction_;
		private IDictionary inserts_;

		  public virtual String Explanation
		  {
		      get {return explanation_;}
		  }

		  public virtual String UserAction
		  {
		      get {return useraction_;}
		  }

		  /// <summary>
		  /// Returns null rather than an empty enumerator when the constructor was given no inserts
		  /// dictionary.
		  /// </summary>
		  public virtual IEnumerator Keys
		  {
		      get
		      {
		          if (inserts_ == null)
		              return null;
		          else
		              return inserts_.Keys.GetEnumerator();

		      }
		  }
				
		public DetailedIllegalStateException(String message, String id, String explanation, String useraction,
				IDictionary inserts) : base(message)
		{
			explanation_ =  explanation;
			useraction_ = useraction;
			inserts_ = inserts;
		}

	    /// <summary>
	    /// A stored value that is not a String makes the cast throw InvalidCastException.
	    /// </summary>
	    public virtual String GetValue(String insertKey)
	    {
	        if (inserts_ == null)
	            return null;
	        else
	            return (String)inserts_[insertKey];
	    }

		public override Exception LinkedException
		{
			get {return base.LinkedException;}
			set {base.LinkedException = value;}
		}

		/// <summary>
		/// A null explanation or user action is skipped, and each one present starts on a new line.
		/// </summary>
		public override String ToString()
		{
			String description = base.ToString();
			if (explanation_ != null)
				description += Environment.NewLine + explanation_;
			if (useraction_ != null)
				description += Environment.NewLine + useraction_;
			return description;
		}
	}
}
