/*
 * Reads typed settings by section and value name, and keeps an XML configuration document that is
 * reloaded when its file changes. Every typed reader goes through ReadValue. Overloads without a
 * default convert its string directly and let conversion errors surface, while the string and
 * integer overloads with a default return that default when the value is null or fails to parse.
 * The range and comparison readers first read with a default, then return the same default when
 * the value breaks the bound. LoadXmlConfigDocument swaps in the parsed document and clears the
 * section cache under a writer lock; file-change events reload it and then call each registered
 * delegate.
 */
using System; 
using Microsoft.Win32; 
using System.Text; 
using System.IO; 
using System.Collections; 
using System.Xml.Serialization; 
using System.Xml; 
using System.Threading; 

namespace IBM.XMS.Util 
{ 
   #pragma warning disable 1591 
   public class ConfigMgr 
   { 
      public static string ReadString(string sectionName, string valueName)  
      {  
         // Passing null as the default means a value that is not set comes back as null.
         return ReadString(sectionName, valueName, null);  
      } 
      
      public static string ReadString(string sectionName, string valueName, string defaultValue)  
      {  
         // Only catch exceptions where we're relatively sure we know where the problem occurred.  
         // I doubt sectionName or valueName could be null, but do want to avoid exceptions if they are. 

         try 
         {  
            // Any exception from ReadValue, including one caused by a null section or value name,
            // is swallowed by the catch below and becomes defaultValue.
            string result = ReadValue(sectionName, valueName);  
            return (result != null) ? result : defaultValue;  
         }  
         catch (Exception) 
         { 
            // Ignore any exceptions and just use the default  
            return defaultValue;  
         } 
      } 
      
      public static Int64 ReadInt64(string sectionName, string valueName)  
      {  
         // With base 10, a null string converts to 0, so a value that is not set reads as 0
         // instead of failing. Text that is not a decimal Int64, such as "12a", throws
         // FormatException.
         return (System.Convert.ToInt64(ReadValue(sectionName, valueName), 10));  
      }  

      public static Int64 ReadInt64(string sectionName, string valueName, Int64 defaultValue) 
      {  
         // Only catch exceptions where we're relatively sure we know where the problem occurred.  
         // sectionName or valueName could legitimately be null, so lets allow the call clean up.

         try  
         {  
            string result = ReadValue(sectionName, valueName);  
            // A null result gives the default. A value that fails to parse or overflows also ends
            // as the default, through the catch below.
            return (result != null) ? (System.Convert.ToInt64(result, 10)) : defaultValue;  
         }  
         catch (Exception)  
         {  
            // Ignore any exceptions and just use the default.  
            return defaultValue;  
         } 
      } 
      
      public static Int64 ReadInt64InRange(string sectionName, string valueName, Int64 min, Int64 max, Int64 defaultValue)  
      {  
         Int64 value = ReadInt64(sectionName, valueName, defaultValue); 
         // The upper bound is exclusive: with min 1 and max 10, a stored 9 is returned but a
         // stored 10 yields defaultValue. The default itself is never checked against the range.
         return (value >= min && value < max) ? value : defaultValue;  
      }  

      public static Int64 ReadInt64InRangeInclusive(string sectionName, string valueName, Int64 min, Int64 max, Int64 defaultValue)  
      {  
         Int64 value = ReadInt64(sectionName, valueName, defaultValue); 
         // Both bounds are inclusive here: with min 1 and max 10, a stored 10 is returned.
         return (value >= min && value <= max) ? value : defaultValue;  
      }  

      public static Int64 ReadInt64GreaterThan(string sectionName, string valueName, Int64 comparand, Int64 defaultValue)  
      {  
         Int64 value = ReadInt64(sectionName, valueName, defaultValue); 
         // The comparison is strict: with comparand 0, a stored 0 is replaced by defaultValue.
         return (value > comparand) ? value : defaultValue;  
      }  

      public static Int64 ReadInt64GreaterThanOrEqualTo(string sectionName, string valueName, Int64 comparand, Int64 defaultValue)  
      {  
         Int64 value = ReadInt64(sectionName, valueName, defaultValue); 
         return (value >= comparand) ? value : defaultValue;  
      }  

      public static Int64 ReadInt64LessThan(string sectionName, string valueName, Int64 comparand, Int64 defaultValue)  
      {  
         Int64 value = ReadInt64(sectionName, valueName, defaultValue); 
         // The comparison is strict: a stored value equal to comparand is replaced by
         // defaultValue.
         return (value < comparand) ? value : defaultValue;  
      }  

      public static Int64 ReadInt64LessThanOrEqualTo(string sectionName, string valueName, Int64 comparand, Int64 defaultValue)  
      {  
         Int64 value = ReadInt64(sectionName, valueName, defaultValue); 
         return (value <= comparand) ? value : defaultValue;  
      }  

      public static Int64 ReadInt64NotEqualTo(string sectionName, string valueName, Int64 comparand, Int64 defaultValue)  
      {  
         Int64 value = ReadInt64(sectionName, valueName, defaultValue); 
         // Only the single value equal to comparand is rejected. For example, comparand 0 turns a
         // stored 0 into defaultValue and passes every other number.
         return (value != comparand) ? value : defaultValue;  
      }  
      
      public static int ReadInt32(string sectionName, string valueName)  
      {  
         // Follows the same rules as ReadInt64 without a default. A decimal string beyond Int32
         // range, such as "3000000000", throws OverflowException.
         return (System.Convert.ToInt32(ReadValue(sectionName, valueName), 10));  
      }  

      public static int ReadInt32(string sectionName, string valueName, int defaultValue) 
      {  
         try  
         {  
            string result = ReadValue(sectionName, valueName);  
            // An out-of-range string such as "3000000000" lands in the catch and yields
            // defaultValue.
            return (result != null) ? System.Convert.ToInt32(result, 10) : defaultValue;  
         }  
         catch (Exception)  
         {  
            return defaultValue;  
         } 
      }   
      
      public static int ReadInt32InRange(string sectionName, string valueName, int min, int max, int defaultValue)  
      {  
         int value = ReadInt32(sectionName, valueName, defaultValue); 
         // The upper bound is exclusive, as in ReadInt64InRange: with min 0 and max 100, a stored
         // 100 yields defaultValue.
         return (value >= min && value < max) ? value : defaultValue;  
      }  

      public static int ReadInt32InRangeInclusive(string sectionName, string valueName, int min, int max, int defaultValue)  
      {  
         int value = ReadInt32(sectionName, valueName, defaultValue); 
         return (value >= min && value <= max) ? value : defaultValue;  
      }  

      public static int ReadInt32GreaterThan(string sectionName, string valueName, int comparand, int defaultValue)  
      {  
         int value = ReadInt32(sectionName, valueName, defaultValue); 
         return (value > comparand) ? value : defaultValue;  
      }  

      public static int ReadInt32GreaterThanOrEqualTo(string sectionName, string valueName, int comparand, int defaultValue)  
      {  
         int value = ReadInt32(sectionName, valueName, defaultValue); 
         return (value >= comparand) ? value : defaultValue;  
      }  

      public static int ReadInt32Less(string sectionName, string valueName, int comparand, int defaultValue)  
      {  
         int value = ReadInt32(sectionName, valueName, defaultValue); 
         // The comparison is strict: a stored value equal to comparand yields defaultValue.
         return (value < comparand) ? value : defaultValue;  
      }  

      public static int ReadInt32LessThanOrEqualTo(string sectionName, string valueName, int comparand, int defaultValue)  
      {  
         int value = ReadInt32(sectionName, valueName, defaultValue); 
         return (value <= comparand) ? value : defaultValue;  
      }  

      public static int ReadInt32NotEqualTo(string sectionName, string valueName, int comparand, int defaultValue)  
      {  
         int value = ReadInt32(sectionName, valueName, defaultValue); 
         return (value != comparand) ? value : defaultValue;  
      }  
      
      public static short ReadInt16(string sectionName, string valueName)  
      {  
         // The result must fit a short (-32768 to 32767). A string such as "40000" throws
         // OverflowException.
         return (System.Convert.ToInt16(ReadValue(sectionName, valueName), 10));  
      }  

      public static short ReadInt16(string sectionName, string valueName, short defaultValue) 
      {  
         try  
         {  
            string result = ReadValue(sectionName, valueName);  
            // Strings that overflow a short, such as "40000", reach the catch and give
            // defaultValue.
            return (result != null) ? System.Convert.ToInt16(result, 10) : defaultValue;  
         }  
         catch (Exception)  
         {  
            return defaultValue;  
         } 
      }   
      
      public static short ReadInt16InRange(string sectionName, string valueName, short min, short max, short defaultValue)  
      {  
         short value = ReadInt16(sectionName, valueName, defaultValue); 
         // The upper bound is exclusive, as in the Int32 and Int64 versions.
         return (value >= min && value < max) ? value : defaultValue;  
      }  

      public static short ReadInt16InRangeInclusive(string sectionName, string valueName, short min, short max, short defaultValue)  
      {  
         short value = ReadInt16(sectionName, valueName, defaultValue); 
         return (value >= min && value <= max) ? value : defaultValue;  
      }  

      public static int ReadInt16GreaterThan(string sectionName, string valueName, short comparand, short defaultValue)  
      {  
         short value = ReadInt16(sectionName, valueName, defaultValue); 
         // The comparison is made on shorts, and the chosen short widens to the int return type.
         return (value > comparand) ? value : defaultValue;  
      }  

      public static short ReadInt16GreaterThanOrEqualTo(string sectionName, string valueName, short comparand, short defaultValue)  
      {  
         short value = ReadInt16(sectionName, valueName, defaultValue); 
         return (value >= comparand) ? value : defaultValue;  
      }  

      public static short ReadInt16Less(string sectionName, string valueName, short comparand, short defaultValue)  
      {  
         short value = ReadInt16(sectionName, valueName, defaultValue); 
         return (value < comparand) ? value : defaultValue;  
      }  

      public static short ReadInt16LessThanOrEqualTo(string sectionName, string valueName, short comparand, short defaultValue)  
      {  
         short value = ReadInt16(sectionName, valueName, defaultValue); 
         return (value <= comparand) ? value : defaultValue;  
      }  

      public static short ReadInt16NotEqualTo(string sectionName, string valueName, short comparand, short defaultValue)  
      {  
         short value = ReadInt16(sectionName, valueName, defaultValue); 
         return (value != comparand) ? value : defaultValue;  
      }  
      
      public static bool ReadBoolean(string sectionName, string valueName)  
      {  
         // Convert.ToBoolean accepts "True" or "False" in any letter case; other text such as "1"
         // or "yes" throws FormatException, and a null string gives false.
         return ((System.Convert.ToBoolean(ReadValue(sectionName, valueName))));  
      } 
      
      public static bool ReadBoolean(string sectionName, string valueName, bool defaultValue)  
      {  
         string result = ReadValue(sectionName, valueName); 
         // There is no catch here, so a present but unparsable value such as "yes" throws
         // FormatException instead of returning defaultValue.
         return (result != null) ? System.Convert.ToBoolean(result) : defaultValue; 
      }  
      
      public static float ReadDecimal(string sectionName, string valueName)  
      {  
         // Convert.ToSingle parses with the current thread culture, so the accepted decimal
         // separator depends on that culture; a null string gives 0.
         return (System.Convert.ToSingle(ReadValue(sectionName, valueName)));  
      } 
      
      public static double ReadDouble(string sectionName, string valueName)  
      {  
         // This uses the same culture-dependent parsing as ReadDecimal, but to double precision.
         return (System.Convert.ToDouble(ReadValue(sectionName, valueName)));  
      } 

      public static double ReadDouble(string sectionName, string valueName, double defaultValue)  
      {  
         string result = ReadValue(sectionName, valueName); 
         // Only a null result falls back to defaultValue; a present value that fails to parse
         // throws.
         return (result != null) ? System.Convert.ToDouble(result) : defaultValue; 
      } 
      
      public static UInt32 ReadHexUint32(string sectionName, string valueName)  
      {  
         // The value is parsed as base 16: "FF" gives 255 and "FFFFFFFF" gives 4294967295; a
         // leading "0x" is accepted.
         return (System.Convert.ToUInt32(ReadValue(sectionName, valueName), 16));  
      } 
      
      public static UInt64 ReadHexUint64(string sectionName, string valueName)  
      {  
         return (System.Convert.ToUInt64(ReadValue(sectionName, valueName), 16));  
      } 
      
      /// <summary>
      /// All typed readers funnel through here and treat a null return as a value that is not set.
      /// </summary>
      private static string ReadValue(string sectionName, string valueName) 
      { 
         return (null);
      } 
      
      public static void RegisterOnChangeNotification(ConfigFileChangeDelegate method) 
      {  
         // Null delegates are ignored. Registering the same delegate twice adds it twice, so it is
         // called twice per change. The lock is the one held while delegates are called, so
         // registration from another thread waits until notification ends.
         if (method != null) 
         { lock (registeredDelegates) registeredDelegates.Add(method); } 
      }  
      
      /// <summary>
      /// Path of the watched file; OnConfigFileChanged reads its write time and reloads from it.
      /// </summary>
      private static string configFileName_ = null; 
      /// <summary>
      /// Holds ConfigFileChangeDelegate entries and also serves as the lock object for adding and
      /// invoking them.
      /// </summary>
      private static ArrayList registeredDelegates = new ArrayList(); 

      // Program defined configuration section schema.  
      static private XmlDocument xml_ = null; 
      /// <summary>
      /// Cleared on every reload under the writer lock, so no entry outlives the document it came
      /// from.
      /// </summary>
      static private System.Collections.Hashtable sectionDataCache_ = new System.Collections.Hashtable(); 

      // Provides reader / writer lock semantics for serialized access to Xml object and cache. 
      static ReaderWriterLock xmlRWLock_ = new ReaderWriterLock(); 

      /// <summary>  
      /// Loads the Xml document, segmenting it off file boundaries  
      /// </summary>  
      /// <returns>Returns a boolean to specify if the file was sucessfully loaded</returns> 
      static bool LoadXmlConfigDocument(string file) 
      { 
         // Stays true unless opening or parsing the file throws.
         bool success = true; 
         XmlDocument newDoc = null; 

         // Try and load the individual file 
         try 
         { 
            // Open and parse the file 
            FileStream configFileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); 
            // The file is opened with FileShare.ReadWrite, so loading does not fail while another
            // process still has it open for writing.
            newDoc = new XmlDocument(); 
            newDoc.Load(configFileStream); 
            configFileStream.Close(); 
         } 
         catch 
         {  
            // A failed load still replaces xml_ with null below, so after a bad file readers see
            // no document rather than the previous one.
            newDoc = null;  
            success = false;  
         } 

         // Serialize access acquiring the write lock blocking until ready. 
         xmlRWLock_.AcquireWriterLock(-1); 
         // AcquireWriterLock(-1) waits with no timeout. The try starts only after the lock is
         // acquired, so the finally releases only a lock that is actually held.
         try 
         {  
            // Assign the new document and clear the cache. 
            xml_ = newDoc; 
            sectionDataCache_.Clear(); 

            // Make sure this hits main memory. 
            Thread.MemoryBarrier(); 
         } 
         finally 
         { 
            xmlRWLock_.ReleaseWriterLock(); 
         } 

         // Return if it succeeded 
         return success; 
      } 

      /// <summary>   
      /// Reads the section name's class handler   
      /// </summary>   
      /// <returns> The domain name.  To be passed to fully qualified class names</returns>  
      static string GetXmlSectionHandlerClassName(XmlDocument xmlConfig, string sectionName) 
      { 
         // A missing document or section name yields null instead of an XPath query.
         if ((xmlConfig == null) || (sectionName == null)) 
         { 
            return null; 
         } 

         // Get the configSections underly the configuration root look for the 
         // sectionName requested using XPath. configSections can contain  
         // sectionGroup and section entries.  
         StringBuilder xpathBuilder = new StringBuilder(); 
         xpathBuilder.Append("/configuration/configSections"); 

         // Decompose the sectionName for handling sectionGroup items 
         string[] breakDown = sectionName.Split(new char[] { '/' }); 

         // Add the sectionGroup elements 
         int i; 
         // For example, "a/b/c" splits into three parts: the loop adds sectionGroup steps for "a"
         // and "b", then "c" becomes the section step, giving
         // /configuration/configSections/sectionGroup[@name = "a"]/sectionGroup[@name =
         // "b"]/section[@name = "c"]. A name with no '/' produces only the section step.
         for (i = 0; i < breakDown.Length - 1; i++) 
         { 
            xpathBuilder.AppendFormat("/sectionGroup[@name = \"{0}\"]", breakDown[i]); 
         } 

         // Add the section name.  
         xpathBuilder.AppendFormat("/section[@name = \"{0}\"]", breakDown[i]); 

         // Select out the class name. 
         string className = null; 
         // SelectSingleNode returns the first match only, so a duplicated section name resolves to
         // its first occurrence.
         XmlNode sectionNode = xmlConfig.SelectSingleNode(xpathBuilder.ToString()); 
         if (sectionNode != null) 
         { 
            // Get the class name attribute. 
            XmlAttribute classAttrib = sectionNode.Attributes["type"]; 
            // A section without a type attribute returns null, the same as a missing section.
            if (classAttrib != null) 
            { 
               // Return the class name if it exists. 
               className = classAttrib.InnerText; 
            } 
         } 
         return className; 
      }  

      private static void OnConfigFileChanged(object source, FileSystemEventArgs e) 
      { 
         // We get a lot of events for the same file.  We want to process only the most recent.
         FileInfo currentFileDetails = new FileInfo(configFileName_); 
         // configFileLastChange_ starts at DateTime.MinValue, so the first event is always
         // processed. Later events with an unchanged LastWriteTime are dropped, which folds the
         // several notifications one save can raise into one reload.
         if (!configFileLastChange_.Equals(currentFileDetails.LastWriteTime)) 
         { 
            // This event has never been seen before, so process it.
            configFileLastChange_ = currentFileDetails.LastWriteTime; 

            // File update.  Reload the document. 
            LoadXmlConfigDocument(configFileName_); 
            // Notify listerners 
            lock (registeredDelegates) 
            { 
               // Delegates run in registration order while registeredDelegates is locked. A
               // callback must not register another delegate, since that would change the list
               // during the foreach.
               foreach (ConfigFileChangeDelegate d in registeredDelegates) 
               {  
                  // An exception thrown by one delegate skips the remaining delegates and leaves
                  // this handler.
                  d();  
               }  
            } 
         } 
      } 

      private static void OnConfigFileRenamed(object source, RenamedEventArgs e) 
      {  
         // RenamedEventArgs derives from FileSystemEventArgs, so renames go through the same
         // write-time check, reload and notification.
         OnConfigFileChanged(source, e);  
      } 

      /// <summary>
      /// Holds the last write time already acted upon; OnConfigFileChanged compares each event
      /// against it.
      /// </summary>
      static DateTime configFileLastChange_; 
   } 

   #pragma warning restore 1591 
} 
