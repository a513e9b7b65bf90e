/*
 * Converts topic strings between three wildcard notations and checks topics against a regular
 * expression. The abstract TopicWildcardTranslation hands out one lazily built
 * TopicWildcardTranslationImpl through Instance. The conversions map '*' to '+' and '//' to '#'
 * levels and back, and turn a separate form with standalone '*' levels into the '//' form. Methods
 * log their input and result through the tc trace component when tracing is enabled.
 */
using System;
using System.Text.RegularExpressions;

#pragma warning disable
namespace IBM.XMS.Util 
{
	public abstract class TopicWildcardTranslation 
	{
		private static TraceComponent tc = Tr.Register(typeof(TopicWildcardTranslation), "XmsUtil", "amqmxmsstd.NLS.CWSIUMessages");
		/// <summary>
		/// This is created on the first read of Instance and returned on every later read.
		/// </summary>
		private static TopicWildcardTranslation twt_ = null;
		public abstract String ConvertSIBToEventBroker(String sibTopic);
		public abstract String ConvertEventBrokerToSIB(String ebTopic);
		public abstract String ConvertMA0CToSIB(String ma0cTopic);
		public abstract bool IsValidSIBTopic(String sibTopic);

		public static TopicWildcardTranslation Instance
		{
			get
			{ if ((tc.EntryEnabled))
			Tr.Entry(tc, "Instance"); if (twt_ == null)
			{
				twt_ = new TopicWildcardTranslationImpl();
			}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Instance"); return twt_;}
		}
	}

	internal class TopicWildcardTranslationImpl : TopicWildcardTranslation 
	{
		private static TraceComponent tc = Tr.Register(typeof(TopicWildcardTranslationImpl), "XmsUtil", "amqmxmsstd.NLS.CWSIUMessages");
		private static NLSHelper nls_ = new NLSHelper("amqmxmsstd.NLS.CWSIUMessages");

		private readonly Regex sibPattern_;

		static TopicWildcardTranslationImpl() 
		{
			tc = Tr.Register(typeof(TopicWildcardTranslation),"XmsUtil", "amqmxmsstd.NLS.CWSIUMessages");
		}

		
		public TopicWildcardTranslationImpl() 
		{
			sibPattern_ = new Regex("\\A(?:(//)?([^:./*][^:/*]*|[*])(//?([^:./*][^:/*]*|[*]|[.]))*)\\z");
		}

		
		public override String ConvertSIBToEventBroker(String sibTopic) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ConvertSIBToEventBroker");

			if (tc.DebugEnabled) 
			{
				Tr.Debug(tc, "SIB Topic string to convert: " + sibTopic);
			}

			if ("//*".Equals(sibTopic)) 
			{
				return ("#");
			} 
			else if ("*".Equals(sibTopic)) 
			{
				return ("+");
			} 
			else 
			{
				int i = 0;
				int j;

				// Each "//." becomes "/#", so "a//." turns into "a/#".
				while ((j = sibTopic.IndexOf("//.", i)) != -1) 
				{
					sibTopic = sibTopic.Substring(0, j) + "/#" + sibTopic.Substring(j + 3);
					i = j + 1;
				}

				i = 0;
				while ((j = sibTopic.IndexOf("/*", i)) != -1)
				{
					sibTopic = sibTopic.Replace('*', '+');
					i = j + 1;
				}

				i = 0;
				// "/./" collapses to "/", dropping a '.' level from the middle of the topic.
				while ((j = sibTopic.IndexOf("/./", i)) != -1) 
				{
					sibTopic = sibTopic.Substring(0, j + 1) + sibTopic.Substring(j + 3);
					i = j + 1;
				}

				// A leading "//" becomes "#/", so "//a" gives "#/a".
				if (sibTopic.StartsWith("//")) 
				{
					sibTopic = "#" + sibTopic.Substring(1);
				}

				i = 0;
				// Each remaining "//" gets a '#' between its slashes, so "a//b" yields "a/#/b";
				// the search resumes at the inserted '#'.
				while ((j = sibTopic.IndexOf("//", i)) != -1) 
				{
					sibTopic = sibTopic.Substring(0, j + 1) + "#" + sibTopic.Substring(j + 1);
					i = j + 1;
				}

				if (tc.DebugEnabled) 
				{
					Tr.Debug(tc, "Returned topic string: " + sibTopic);
				}

				if (tc.EntryEnabled) 
				{
					Tr.Exit(tc, "ConvertSIBToEventBroker");
				}

				return (sibTopic);
			}
		}

		public override String ConvertEventBrokerToSIB(String ebTopic) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ConvertEventBrokerToSIB");

			if (tc.DebugEnabled) 
			{
				Tr.Debug(tc, "EB Topic string to convert: " + ebTopic);
			}

			if ("#".Equals(ebTopic)) 
			{
				return ("//*");
			} 
			else if ("+".Equals(ebTopic)) 
			{
				return ("*");
			}

			int i = 0;
			int j;
			// A trailing "/#" turns every '#' into '/' and appends '.', so "a/#" becomes "a//."; a
			// "/#/" inside the topic becomes "//", so "a/#/b" becomes "a//b".
			while ((j = ebTopic.IndexOf("/#", i)) != -1) 
			{
				if (j + 2 == ebTopic.Length) 
				{
					ebTopic = ebTopic.Replace('#', '/');
					ebTopic = ebTopic.Substring(0, j + 2) + "." + ebTopic.Substring(j + 2);
					i = j + 1;
				} 
				else 
				{
					ebTopic = ebTopic.Substring(0, j + 1) + "/" + ebTopic.Substring(j + 3);
					i = j + 1;
				}
			}

			// A leading "#/" becomes "//", so "#/a" gives "//a".
			if (ebTopic.StartsWith("#/")) 
			{
				ebTopic = "/" + ebTopic.Substring(1);
			}

			i = 0;
			// As in the other direction, one "/+" turns every '+' in the string into '*'.
			while ((j = ebTopic.IndexOf("/+", i)) != -1) 
			{
				ebTopic = ebTopic.Replace('+', '*');
				i = j + 1;
			}

			if (tc.DebugEnabled) 
			{
				Tr.Debug(tc, "Returned topic string: " + ebTopic);
			}

			if (tc.EntryEnabled) 
			{
				Tr.Exit(tc, "ConvertEventBrokerToSIB");
			}

			return (ebTopic);
		}

		public override String ConvertMA0CToSIB(String ma0cTopic) 
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ConvertMA0CToXPath");

			if (tc.DebugEnabled) 
			{
				Tr.Debug(tc, "MA0C Topic string to convert: " + ma0cTopic);
			}

			// Any '?' is rejected with an ArgumentException whose message nls_ formats with the
			// character and the topic.
			if (ma0cTopic.IndexOf("?") != -1) 
			{
				string message = nls_.FormatResString("INVALID_WILDCARD_CHAR_CWSIU0011", new Object[]{"?", ma0cTopic});
				throw new System.ArgumentException(message);
			}

			if (ma0cTopic.Equals("*")) 
			{
				return ("//*");
			}

			int i = 0;
			int j;
			while ((j = ma0cTopic.IndexOf("*", i)) != -1) 
			{
				// we have seen a *, which is not the last character of the string..
				if (j + 1 != ma0cTopic.Length) 
				{
					// we should check the existance of other character
					// in case of /*/, **,
					char prevChar = '/';
					if (!ma0cTopic.StartsWith("*")) 
					{
						prevChar = ma0cTopic[j - 1];
					}

					char nextChar = ma0cTopic[j + 1];
					if (prevChar != '/' || nextChar != '/') {
						string message = nls_.FormatResString("INVALID_ASTERIX_WILDCARD_CWSIU0012", new Object[]{ma0cTopic});
						throw new System.ArgumentException(message);
					}
					if (ma0cTopic.StartsWith("*")) {
						int idx = ma0cTopic.IndexOf("*/");
						ma0cTopic = "/" + ma0cTopic.Substring(idx + 1);
					} else 
					{
						int idx = ma0cTopic.IndexOf("/*/");
						ma0cTopic = ma0cTopic.Substring(0, idx + 1) + ma0cTopic.Substring(idx + 2, ma0cTopic.Length - (idx + 2));
					}
				}
				i = j + 1;
			}

			if (tc.DebugEnabled) 
			{
				Tr.Debug(tc, "Returned topic string: " + ma0cTopic);
			}

			if (tc.EntryEnabled) 
			{
				Tr.Exit(tc, "ConvertMA0CToXPath");
			}
			return (ma0cTopic);
		}

		public override bool IsValidSIBTopic(String sibTopic) 
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "IsValidSIBTopic");
			if (tc.DebugEnabled) 
			{
				Tr.Debug(tc, "sibTopic: " + sibTopic);
			}

			bool isValid = false;

			// null and empty strings are reported valid without consulting the regex.
			if (sibTopic == null || "".Equals(sibTopic)) 
			{
				isValid = true;
			} 
			else
			{
				// IsMatch succeeds only when the whole string matches, since the pattern is
				// anchored at both ends.
				isValid = sibPattern_.IsMatch(sibTopic);
			}

			if (tc.DebugEnabled) {Tr.Debug(tc, "IsValidSIBTopic returning ", new object[]{isValid});}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "IsValidSIBTopic");

			return isValid;
		}
	}
}
