/*
 * Builds a ResourceManager whose base name gets a language suffix picked from the calling thread's
 * UI culture; the one-argument overload passes the executing assembly to the two-argument one.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Threading;

namespace IBM.XMS.NLS
{
	public class ResourceHelper
	{
		public static ResourceManager GetResourceManager(String baseName)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			return GetResourceManager(baseName, assembly);
		}

		public static ResourceManager GetResourceManager(String baseName, Assembly assembly)
		{
			// The suffix follows the calling thread's UI culture at call time, so different
			// threads can get different managers.
			CultureInfo info = Thread.CurrentThread.CurrentUICulture;

			String language =
				info.TwoLetterISOLanguageName;

			// Each listed language appends its two-letter code: UI culture fr-CA turns "Msgs" into
			// "Msgs.fr"; unlisted languages keep the name unchanged.
			switch (language)
			{
				case "cs":
				case "hu":
				case "pl":
				{
					baseName += "." + info.TwoLetterISOLanguageName;
					break;
				}

				case "ru":
				{
					baseName += "." + info.TwoLetterISOLanguageName;
					break;
				}

				case "pt":
				case "de":
				case "es":
				case "fr":
				case "it":
				{
					baseName += "." + info.TwoLetterISOLanguageName;
					break;
				}

				case "ja":
				{
					baseName += "." + info.TwoLetterISOLanguageName;
					break;
				}

				case "ko":
				{
					baseName += "." + info.TwoLetterISOLanguageName;
					break;
				}

				// Special code for Chinese !!
				case "zh":
				{
					// Chinese uses the parent culture's name, and only when it matches one of the
					// three cases below; any other parent adds no suffix.
					String countryCode =
						info.Parent.Name;

					switch (countryCode)
					{
						case "zh-CHT":
						{
							baseName += "." + info.Parent.Name;
							break;
						}

						case "zh-CHS":	// Asssume its Simplified Chinese
						{

							baseName += "." + info.Parent.Name;
							break;
						}

						case "zh-TW":
						{
							baseName += "." + info.Parent.Name;
							break;
						}
					}
					break;
				}
			}

			ResourceManager resManager = new ResourceManager(baseName, assembly);
			return resManager;
		}
	}
}
