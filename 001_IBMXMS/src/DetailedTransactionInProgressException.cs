/*
 * Adds an explanation, a user action and a dictionary of inserts to a
 * TransactionInProgressException, each stored once by the constructor. The inserts are read
 * through Keys and GetValue, and ToString puts the two texts after the base report.
 */
using System;
using System.Collections;
namespace IBM.XMS
{
	[Serializable] public  class DetailedTransactionInProgressException : TransactionInProgressException, IExceptionDetail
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
		  /// Returns null instead of an empty enumerator when there is no inserts dictionary.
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
				
		public DetailedTransactionInProgressException(String message, String id, String explanation, String useraction,
				IDictionary inserts) : base(message)
		{
			explanation_ =  explanation;
			useraction_ = useraction;
			inserts_ = inserts;
		}

	    /// <summary>
	    /// Any stored value that is not a String makes the cast throw InvalidCastException.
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
		/// Example: with explanation null and user action "U", the result is the base text, then a
		/// newline, then "U".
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
