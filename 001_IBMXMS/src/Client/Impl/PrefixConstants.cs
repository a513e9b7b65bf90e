using System;

namespace IBM.XMS.Client.Impl
{
	/// <summary>
	/// Prefixes for properties stored as text: a type prefix, then PREFIX_SEPARATOR, then the name,
	/// so "INT" with "_" and "count" gives "INT_count".
	/// </summary>
	public class PrefixConstants
	{
		///
		/// Null type.
		///
		
		public const string PREFIX_NULL = "NULL";

		
		///
		/// Boolean property type.
		///
		
		public const string PREFIX_BOOLEAN = "BOOL";

		
		///
		/// Integer property type.
		///
		
		public const string PREFIX_INT = "INT";

		
		///
		/// Byte property type.
		///
		
		public const string PREFIX_BYTE = "BYTE";

		
		///
		/// short property type.
		///
		
		public const string PREFIX_SHORT = "SHORT";

		
		///
		/// String property type.
		///
		
		public const string PREFIX_STRING = "STRING";

		
		///
		/// Float property type.
		///
		
		public const string PREFIX_SINGLE = "FLOAT";

		
		///
		/// Double property type.
		///
		
		public const string PREFIX_DOUBLE = "DOUBLE";

		
		///
		/// long property type.
		///
		
		public const string PREFIX_LONG = "LONG";

		
		///
		/// Separator between property type prefix and property name.
		///
		
		public const string PREFIX_SEPARATOR = "_";

		
		///
		/// Separator between elements in the prefix path.
		///
		
		public const  string PATH_ELEMENT_SEPARATOR = "<#>";
	}
}
