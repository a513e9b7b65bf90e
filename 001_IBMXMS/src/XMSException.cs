/*
 * Defines the base exception for this messaging API and its typed subclasses. XMSException adds an
 * optional error code, fixed at construction, and a linked exception that can be set later, and
 * its ToString appends the linked exception's text. The subclasses only forward their two
 * constructors, so callers can catch by type and still use these members; the Detailed classes
 * derive from these types.
 */
using System;
namespace IBM.XMS
{
	  public class XMSException : Exception
	  {
		  /// <summary>
		  /// Stays null when the one-argument constructor is used.
		  /// </summary>
		  private String errorCode_;
		  /// <summary>
		  /// No constructor takes this value, so it is set through LinkedException after
		  /// construction; null means nothing is linked.
		  /// </summary>
		  private Exception linkedException_;

		  public String ErrorCode
		  {
			  get {return errorCode_;}
		  }

		  /// <summary>
		  /// Virtual, and the Detailed classes override it only to delegate back here, so one
		  /// stored value is kept.
		  /// </summary>
		  public virtual System.Exception LinkedException
		  {
		      get {return linkedException_;}
		      set {linkedException_ = value;}
		  }

		  public XMSException(String reason) : base (reason) 
		  {
		  }
		  
		  /// <summary>
		  /// This is the only constructor that sets errorCode_, so ErrorCode is non-null only when
		  /// a non-null code is passed here.
		  /// </summary>
		  public XMSException(String reason, String errorCode) : base(reason)
		  {
			  errorCode_ = errorCode;
		  }

		  /// <summary>
		  /// Starts from the standard Exception text and appends the linked exception after a blank
		  /// line. Example: a linked exception whose text is "inner" adds "\n\nLinked Exception :
		  /// inner"; with nothing linked, the base text is returned unchanged.
		  /// </summary>
		  public override String ToString()
		  {
			  String description = "";
			  description = base.ToString();
			  
			  Exception linked = LinkedException;
			  if (linked != null)
			  {
				  // This calls the linked exception's own ToString, so a linked XMSException
				  // brings in its own linked exception in turn.
				  description += "\n\nLinked Exception : " + linked.ToString();
			  }
			  return description;
		  }
	  }

	  /// <summary>
	  /// None of the subclasses from here on adds members; each one's two constructors mirror
	  /// XMSException's, with or without an error code.
	  /// </summary>
	  public class IllegalStateException: XMSException 
	  {
        public IllegalStateException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public IllegalStateException(String reason) : base(reason){}
	  }

	  public class InvalidClientIDException: XMSException 
	  {
        public InvalidClientIDException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public InvalidClientIDException(String reason) : base(reason){}
	  }

	  public class InvalidDestinationException: XMSException 
	  {
        public InvalidDestinationException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public InvalidDestinationException(String reason) : base(reason){}
	  }
	  
	  public class InvalidSelectorException: XMSException 
	  {
        public InvalidSelectorException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public InvalidSelectorException(String reason) : base(reason){}
	  }

	  public class SecurityException: XMSException 
	  {
        public SecurityException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public SecurityException(String reason) : base(reason){}
	  }

	  public class MessageFormatException: XMSException 
	  {
        public MessageFormatException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public MessageFormatException(String reason) : base(reason){}
	  }

	  public class MessageEOFException: XMSException 
	  {
        public MessageEOFException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public MessageEOFException(String reason) : base(reason){}
	  }

	  public class MessageNotReadableException: XMSException 
	  {
        public MessageNotReadableException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public MessageNotReadableException(String reason) : base(reason){}
	  }

	  public class MessageNotWriteableException: XMSException 
	  {
        public MessageNotWriteableException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public MessageNotWriteableException(String reason) : base(reason){}
	  }

	  public class MessageConversionFailed: XMSException 
	  {
        public MessageConversionFailed(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public MessageConversionFailed(String reason) : base(reason){}
	  }

	  public class ResourceAllocationException: XMSException 
	  {
        public ResourceAllocationException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public ResourceAllocationException(String reason) : base(reason){}
	  }

	  public class TransactionInProgressException: XMSException 
	  {
        public TransactionInProgressException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public TransactionInProgressException(String reason) : base(reason){}
	  }

	  public class TransactionRolledBackException: XMSException 
	  {
        public TransactionRolledBackException(String reason, String errorCode) : base(reason, errorCode) {}
		  	  		 
		  public TransactionRolledBackException(String reason) : base(reason){}
	  }
  }
