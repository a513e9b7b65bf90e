namespace IBM.XMS.Util
{
    using System;

    /// <summary> Represents an exception thrown when an operation
    /// is not allowed due to an invalid mark</summary> 
    public 
    sealed 
    class InvalidMarkException : InvalidOperationException
    { 
        /// <summary>
        /// Constructor.
        /// </summary>
        public InvalidMarkException()
        {  
        } 

        /// <summary> Constructor </summary> 
        /// <param name="description">
        /// The reason of why the failure occurs. 
        /// </param> 
        public InvalidMarkException(string description) : base(description)  
        { 
        } 
    } // end class InvalidMarkException 
} // end namespace IBM.XMS.Util
