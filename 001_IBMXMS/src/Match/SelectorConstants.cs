namespace IBM.XMS.Match
{
    using System;

    /// <summary>
    /// Selector types are zero or negative and value kinds are small positives, so the two sets
    /// must not be mixed in one field.
    /// </summary>
    public class SelectorConstants
	{
		/// <summary>
		/// Format version byte for selectors.
		/// </summary>
		public  const byte VERSION    =  1 ;

		// These describe the type of a selector.

		/// <summary> Selector type: Identifier.</summary>
		public  const int IDENTIFIER	=  0 ;

		/// <summary> Selector type: Double precision floating point number.</summary>
		public  const int DOUBLE		= -1 ;

		/// <summary> Selector type: Single precision floating point number.</summary>
		public  const int FLOAT		= -2 ;

		/// <summary> Selector type: Long precision integer.</summary>
		public  const int LONG		= -3 ;

		/// <summary> Selector type: Integer.</summary>
		public  const int INT			= -4 ;

		/// <summary> Selector type: String.</summary>
		public  const int STRING		= -5 ;

		/// <summary> Selector type: Boolean.</summary>
		public  const int BOOLEAN		= -6 ;

		/// <summary> Selector type: Object.</summary>
		public  const int OBJECT		= -7 ;

		// These describe the value of a selector.

		/// <summary> Selector value: unknown.</summary>
		public  const int UNKNOWN		= 0 ;

		/// <summary> Selector value: numeric.</summary>
		public  const int NUMERIC		= 1 ;

		/// <summary> Selector value, invalid.</summary>
		public  const int INVALID		= 2 ;

		/// <summary> Selector value, Topic.</summary>
		public  const int TOPIC			= 3 ;

		// These constants describe unary operators.

		/// <summary> Unary operator: logical negation.</summary>
		public  const int NOT			= 1 ;

		/// <summary> Unary operator: arithmetic negation.</summary>
		public  const int NEG			= 2 ;

		/// <summary> Unary operator: value is null test.</summary>
		public  const int ISNULL		= 3 ;

		/// <summary> Unary operator: matches a pattern.</summary>
		public  const int LIKE		= 4 ;

		/// <summary> Unary operator: matches a topic pattern.</summary>
		public  const int TOPIC_LIKE		= 5 ;

		/// <summary> The smallest defined value for a binary operator.</summary>
		public  const int FIRST_BINARY = 40 ;

		// These constants describe binary operators.

		/// <summary> Binary operator: not equal</summary>
		public  const int NE			  = 40 ;
		/// <summary> Binary operator: greater than.</summary>
		public  const int GT			  = 41 ;
		/// <summary> Binary operator: less than.</summary>
		public  const int LT			  = 42 ;
		/// <summary> Binary operator: greater than or equal.</summary>
		public  const int GE			  = 43 ;
		/// <summary> Binary operator: less than or equal.</summary>
		public  const int LE			  = 44 ;
		/// <summary> Binary operator: equal.</summary>
		public  const int EQ			  = 45 ;
		/// <summary> Binary operator: logical and.</summary>
		public  const int AND			  = 46 ;
		/// <summary> Binary operator: logical or.</summary>
		public  const int OR			  = 47 ;
		/// <summary> Binary operator: arithmetic plus.</summary>
		public  const int PLUS		  = 48 ;
		/// <summary> Binary operator: arithmetic minus.</summary>
		public  const int MINUS		  = 49 ;
		/// <summary> Binary operator: arithmetic times.</summary>
		public  const int TIMES		  = 50 ;
		/// <summary> Binary operator: arithmetic divides.</summary>
		public  const int DIV			  = 51 ;
	}
}
