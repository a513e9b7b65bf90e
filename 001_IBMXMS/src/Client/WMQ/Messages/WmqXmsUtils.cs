/*
 * Converts between binary message identifiers and their hex text forms, copies byte ranges, and
 * encodes or decodes message text through the .NET encoding that WmqCcsid maps a CCSID to.
 * GetCharacterSetString keeps a one-entry per-thread cache of its last CCSID lookup.
 * IsNPMClassHigh asks the queue manager about a destination. It opens the queue for inquiry
 * through the session's Nmqi handles, reads its non-persistent message class and closes the handle
 * in a finally block. It answers false for topics and for any failed step. All methods write to
 * the shared trace component tc when its levels are on.
 */
using System;

using System.Text;
using System.Collections;


using IBM.WMQ;

using IBM.XMS;
using IBM.XMS.Client.WMQ;
using IBM.XMS.Client.WMQ.Common;

using IBM.WMQ.Nmqi;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Messages
{
   public class WmqXmsUtils
   {
      /// This method converts an input byte[] to stream of ASCII characters 
      /// For example, converts {0xD3, 0x40} to "D340"
      public static int BinToHex(
         byte[] bin,
         int start,
         int length,
         StringBuilder hex
      )
      {
         int b;
         int sum = 0;

         for (int i = start; i < start + length; i++)
         {
            b = bin[i];
            if (b < 0) // Convert 2's complement byte codes
            {
               b += 256;
            }
            sum += b;
            hex.Append(BIN2HEX[b / 16]);
            hex.Append(BIN2HEX[b % 16]);
         }

         return sum;
      }
      // Convert an id to its "ID:" prefixed hex string form
      internal static string IdToString(byte[] id)
      {
         if (id == null)
            return null;
         int count = id.Length;
         // The buffer holds the three prefix characters plus two hex digits per byte. For example,
         // {0x01, 0x2B} becomes "ID:012b".
         char[] dst = new char[3 + 2*count];
         dst[0] = 'I';
         dst[1] = 'D';
         dst[2] = ':';

         // The byte sum is kept only so that an id made entirely of zero bytes can be reported as
         // null instead of as a string of zeros.
         int sum = 0;
         int b;

         for (int i = 0; i < count; i++)
         {
            b = id[i];
            if (b < 0) // convert 2's complement byte codes
               b += 256;
            sum += b;
            dst[2 * i + 3] = BIN2HEX[b / 16];
            dst[2 * i + 4] = BIN2HEX[b % 16];
         }

         // convert only if something is there other than zeroes
         if (sum == 0)
            return null;

         return new string(dst);
      }
      /// <summary>
      /// Lookup table indexed by a value from 0 to 15. It yields lowercase digits, so ids produced
      /// here always use lowercase a to f.
      /// </summary>
      static char[] BIN2HEX = new char[16]
      {
         '0', '1', '2', '3', '4', '5', '6', '7',
         '8', '9', 'a', 'b', 'c', 'd', 'e', 'f',
      };

      // the CORRELID string to byte[]
      public static byte[] StringToId(string idString)
      {
         // Skips the first three characters, the "ID:" prefix that IdToString writes. "ID:012b"
         // becomes {0x01, 0x2B}, and "ID:" alone becomes an empty array.
         return HexToBin(idString, 3);
      }
      // convert any hex digits starting at "start" into a new byte array
      // ignore any trailing string beyond a two-digit hex byte
      internal static byte[] HexToBin(string hex, int start)
      {
         // Number of characters after start. Integer division below drops an odd trailing
         // character: "ID:abc" gives count 3, then 1 byte, 0xAB, and the 'c' is ignored.
         int count = hex.Length - start;
         if (count == 0)
            return new byte[0];

         if (count < 0 && count%2 != 0)
         {
            if (tc.DebugEnabled)
               Tr.Debug(tc, "Convert(): Bad hex string: " + hex);
            throw new Exception("Bad hex string.");
         }
         count /= 2;
         byte[] dst = new byte[count];
         // Convert.ToByte with base 16 accepts either letter case. Any character pair that is not
         // hex makes it throw, and that is reported as a plain Exception with the whole remainder
         // of the string in the trace.
         try
         {
           
            for (int i = 0; i < count; i++)
            {
               string substring = hex.Substring(2 * i + start, 2);
               dst[i] = Convert.ToByte(substring,16);
            }
         }
         catch (Exception)
         {
            if (tc.DebugEnabled)
               Tr.Debug(tc, "HexToBin(): Invalid hex string " + hex.Substring(start));
            throw new Exception("Invalid hex string conversion.");
         }

         return dst;
      }
      /// This method computes the new byte array from a given byte array
      public static byte[] ComputeNewBytesFromBytes(byte[] input,
                                                    int startIndex,
                                                    int endIndex)
      {
         if (input == null)
         { return null; }

         byte[] output;
         int length;

         // endIndex is exclusive, and -1 means the end of the array. For input of length 10 with
         // startIndex 2 and endIndex -1, length is 8 and bytes 2 to 9 are copied. An empty range
         // returns null rather than an empty array.
         length = (endIndex == -1 ? input.Length : endIndex) - startIndex;

         if (length == 0)
         { return null; }

         output = new byte[length];
         // BlockCopy throws if startIndex or length go past the bounds of input. No check is made
         // here first.
         Buffer.BlockCopy(input, startIndex, output, 0, length);

         return output;
      }

      /// This method computes the new byte array from a given string 
      public static byte[] ComputeBytesFromText(
                   string input, 
                   int cSet
                   )
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "ComputeBytesFromText()", cSet);
         if (tc.DebugEnabled)
            Tr.Debug(tc, "ComputeBytesFromText() : characterSet = " + cSet.ToString());
         byte[] bytes = null;
         try
         {
            // Get a .NET encoding
            System.Text.Encoding encoding = WmqCcsid.GetDotnetEncoding(cSet);

            if (tc.DebugEnabled && encoding != null)
            {
               Tr.Debug(tc, "ComputeBytesFromText() : Decoding message body byte[] using: ");
               Tr.Debug(tc, "ComputeBytesFromText() :   .NET EncodingName = " + encoding.EncodingName);
               Tr.Debug(tc, "ComputeBytesFromText() :   .NET CodePage     = " + encoding.CodePage.ToString());
               Tr.Debug(tc, "ComputeBytesFromText() :   .NET BodyName     = " + encoding.BodyName);
            }
            // When WmqCcsid has no encoding for cSet, the encoding is null and this call throws.
            // The catch below traces the input and CCSID and then rethrows the same exception to
            // the caller.
            bytes = encoding.GetBytes(input);
         }
         catch (System.Exception e)
         {
            if (tc.DebugEnabled)
            {
               Tr.Debug(tc, "ComputeBytesFromText() : Exception caught. input = " + input);
               Tr.Debug(tc, "ComputeBytesFromText() : Exception caught. characterSet = " + cSet.ToString());
               Tr.Exception(tc, e);
            }
            throw;
         }
         finally
         {
            // Runs on both normal return and rethrow, so every traced entry gets a matching exit.
            if (tc.EntryEnabled) Tr.Exit(tc, "ComputeBytesFromText()");
         }
         return bytes;
      } // end of ComputeBytesFromText()

      /// <summary>
      /// The three ThreadStatic fields form a one-entry cache that each thread keeps separately.
      /// Threads therefore never share or overwrite each other's values and no locking is needed.
      /// On a new thread they start as 0 and null.
      /// </summary>
      [ThreadStatic]
      private static int cachedCcsid;

      [ThreadStatic]
      private static string cachedCharset;

      [ThreadStatic]
      private static int cachedEncoding;

      /// <summary>
      ///   Return the .NET code page from the CCSID and encoding of a given message.
      /// </summary>
      /// <param name="ccsid">The CCSID of the message to decode.</param>
      /// <param name="encoding">The encoding of the message to decode.</param>
      /// <returns>The .NET code page corresponding to the CCSID of the given message, as a string.</returns>
      public static string
         GetCharacterSetString(int ccsid, int encoding)
      {
         // The null test stops a fresh thread, whose cached fields are still 0, from matching a
         // call with ccsid 0 and encoding 0. The encoding is used only as part of the cache key
         // and does not affect the result.
         if (cachedCharset != null && cachedCcsid == ccsid && cachedEncoding == encoding)
            return cachedCharset;

         if (ccsid == 0)
            ccsid = 819; // Default to ISO8859-1 code page and ignore the CCSID.

         // The result is the numeric .NET code page written as decimal text, not an encoding name.
         String charSet = System.Convert.ToString(WmqCcsid.GetDotnetCodepage(ccsid));
         // The cache stores the CCSID after the 0-to-819 substitution, so a repeat call with 819
         // and the same encoding returns the cached string.
         cachedCcsid = ccsid;
         cachedEncoding = encoding;
         cachedCharset = charSet;
         return charSet;
      }
      public static Boolean IsNPMClassHigh(
         WmqSession session, WmqDestination destination)
      {
         if (tc.EntryEnabled)
            Tr.Entry(tc, "IsNPMClassHigh(WmqSession , WmqDestination )");
         //Adding FFST for Tracing
         if (session == null || destination == null)
         {
            // Parameters value are Null.
            Hashtable data = new Hashtable();
            data.Add("methodName", "IsNPMClassHigh(WmqSession,WmqDestination)");
            data.Add("session", session);
            data.Add("destination", destination);
            FFDCFilter
                .WriteFFST("IsNPMClassHigh(WmqSession,WmqDestination)", "XN00A003", data, null);
         }

         // A topic has no queue to inquire on, so the answer is false without any MQ call.
         if (destination.IsTopic)
         {
            if (tc.EntryEnabled)
               Tr.Exit(tc, "IsNPMClassHigh(WmqSession,final WmqDestination)");
            return false;
         }



         NmqiEnvironment environment = session.NmqiEnvironment;
         Hconn hConn = session.Hconn;
         NmqiMQ mq = session.NmqiMQ;

         //Adding FFST for Tracing
         if (environment == null || hConn == null || mq == null)
         {
            // Value for one of the parameter(s) is Null.
            Hashtable data = new Hashtable();
            data.Add("methodName", "IsNPMClassHigh(WmqSession,WmqDestination)");
            data.Add("NmqiEnvironment", environment);
            data.Add("Hconn", hConn);
            data.Add("NmqiMQ", mq);
            FFDCFilter
                .WriteFFST("IsNPMClassHigh(WmqSession,WmqDestination)", "XN00A004", data, null);
         }

         // Sets the optional queue manager name in the descriptor from the destination's
         // XMSC_WMQ_QUEUE_MANAGER property. It is set only when that property exists and is
         // non-empty; otherwise the descriptor keeps whatever NewMQOD set. A failed property read
         // ends the method with false.
         MQObjectDescriptor mqod = environment.NewMQOD();

         try
         {
            if (destination.PropertyExists("XMSC_WMQ_QUEUE_MANAGER"))
            {
               String objectQmgrName = destination.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");

               if (objectQmgrName != null && objectQmgrName.Length > 0)
               {
                  mqod.ObjectQMgrName = objectQmgrName;

               }
            }
         }
         catch (XMSException exc)
         {
            if (tc.EventEnabled)
               Tr.Exception(tc, exc);
            if (tc.EntryEnabled)
               Tr.Exit(tc, "IsNPMClassHigh(WmqSession,WmqDestination)");
            return false;
         }

         mqod.ObjectType = MQC.MQOT_Q;
         mqod.ObjectName = destination.Name;
         // The queue is opened only for inquiry, which is enough for MQINQ and does not allow
         // getting or putting messages.
         int openOptions = MQC.MQOO_INQUIRE;

         Phobj object_handle = environment.NewPhobj();
         int comp_code;
         int reason_code;


         mq
            .MQOPEN(hConn, ref mqod, openOptions, object_handle, out comp_code, out reason_code);

         // Open succeeded if MQCC == MQCC_OK
         if (reason_code != MQC.MQRC_NONE || comp_code != MQC.MQCC_OK)
         {
            if (tc.DebugEnabled)
               Tr.Debug(tc, "IsNPMClassHigh(WmqSession,WmqDestination) MQOPEN did not succeed. cc=" +
                 comp_code
                     + " and rc=" + reason_code + ", returning false");
            if (tc.EntryEnabled)
               Tr.Exit(tc, "IsNPMClassHigh(WmqSession, WmqDestination)");
            return false;
         }

         // The handle is copied out here and written back before MQCLOSE. The finally block
         // therefore closes exactly the object that MQOPEN opened, on every exit path after a
         // successful open.
         Hobj object_handle_int = object_handle.HOBJ;

         try
         {

            // MQInquire the NPM class of the queue
            int[] IntSelector = { MQC.MQIA_NPM_CLASS };
            int[] IntAttrs = new int[1];
            mq.MQINQ(hConn,
                       object_handle_int,
                       IntSelector.Length,
                       IntSelector,
                       IntAttrs.Length,
                       IntAttrs,
                       0, null,
                       out comp_code,
                       out reason_code);

            if (reason_code != MQC.MQRC_NONE || comp_code != MQC.MQCC_OK)
            {
               // MQINQ call failed.
               if (tc.DebugEnabled)
                  Tr.Debug(tc, "IsNPMClassHigh(WmqSession,WmqDestination) MQINQ did not succeed. cc=" +
                    comp_code.ToString() + " and rc=" +
                     reason_code.ToString() + ", returning false");

               if (tc.EntryEnabled)
                  Tr.Exit(tc, "IsNPMClassHigh(WmqSession, WmqDestination)");
               return false;
            }

            int qtype = IntAttrs[0];
            if (tc.DebugEnabled)
               Tr.Debug(tc, "isNPMClassHigh(WMQSession,WMQDestination) MQIA_NPM_CLASS value = " +
                qtype.ToString());

            // Only the high class gives true. Any other value the queue reports gives false.
            if (qtype == MQC.MQNPM_CLASS_HIGH)
            {
               if (tc.EntryEnabled)
                  Tr.Exit(tc, "IsNPMClassHigh(WmqSession,WmqDestination)");
               return true;
            }


            if (tc.EntryEnabled)
               Tr.Exit(tc, "IsNPMClassHigh(WmqSession,WmqDestination)");
            return false;
         }
         finally
         {
            // MQClose
            if (tc.DebugEnabled)
               Tr.Debug(tc, "IsNPMClassHigh( WmqSession, WmqDestination)");

            int closeOptions = MQC.MQCO_NONE;
            object_handle.HOBJ = object_handle_int;
            // A failed close is only traced. It does not change the value already returned, and it
            // does not replace it with an exception.
            mq.MQCLOSE(hConn, object_handle, closeOptions,
                       out comp_code, out reason_code);

            if ((reason_code != MQC.MQRC_NONE) || (comp_code != MQC.MQCC_OK))
            {
               // MQCLOSE call failed.
               if (tc.DebugEnabled)
                  Tr.Debug(tc, "IsNPMClassHigh(WmqSession,WmqDestination) MQCLOSE did not succeed. cc=" +
                      comp_code.ToString() + " and rc=" +
                      reason_code.ToString()
                    );
            }

         }

      }


      /// This method converts a WMQ format byte array to a .NET string.
      /// 
      /// INPUT: (format conversion is performed on the Body).
      /// input - byte[] Represents the input string.
      /// cSet - int Represents the character set.
      /// offset - starting position of the buffer.
      /// 
      /// OUTPUT:
      /// This function returns string.
      /// 
      public static String ComputeTextFromBytes(byte[] input,
                                                  int cSet,
                                                  int offset
                                                  )
      {
         if (tc.EntryEnabled)
            Tr.Entry(tc, "ComputeTextFromBytes()");

         if (tc.DebugEnabled)
            Tr.Debug(tc, "ComputeTextFromBytes() : characterSet = " + cSet.ToString());
         
         String conv = null;

         try
         {
            // Get a .NET encoding
            System.Text.Encoding encoding = WmqCcsid.GetDotnetEncoding(cSet);

            if (tc.DebugEnabled && encoding != null)
            {
               Tr.Debug(tc, "ComputeTextFromBytes() : Decoding message body byte[] using: ");
               Tr.Debug(tc, "ComputeTextFromBytes() :   .NET EncodingName = " + encoding.EncodingName);
               Tr.Debug(tc, "ComputeTextFromBytes() :   .NET CodePage     = " + encoding.CodePage.ToString());
               Tr.Debug(tc, "ComputeTextFromBytes() :   .NET BodyName     = " + encoding.BodyName);
            }

            // Decodes from offset to the end of the array. An offset of input.Length yields an
            // empty string, and an offset past the end throws, which is traced and rethrown.
            conv = encoding.GetString(input, offset, (input.Length - offset));

         }
         catch (System.Exception e)
         {
            if (tc.DebugEnabled)
            {
               Tr.Debug(tc, "ComputeTextFromBytes() : Exception caught.");
               Tr.Bytes(tc, input, offset, (input.Length - offset), "BytesToStringForDesiredCcsid() : Input byte[] to convert");
               Tr.Debug(tc, "ComputeTextFromBytes() : Character set mentioned for this byte[] = " + cSet.ToString());
               Tr.Exception(tc, e);
            }
            throw;
         }
         finally
         {
            if (tc.EntryEnabled)
               Tr.Exit(tc, "ComputeTextFromBytes()");
         }
         return conv;
      }

      /// <summary>
      /// Same as the overload above, but it decodes exactly length bytes from offset instead of
      /// everything to the end. The trace on failure still dumps the bytes from offset to the end
      /// of the array.
      /// </summary>
      public static String ComputeTextFromBytes(byte[] input,
                                                  int cSet,
                                                  int offset,
                                                  int length
                                                  )
      {
         if (tc.EntryEnabled)
            Tr.Entry(tc, "ComputeTextFromBytes()");

         if (tc.DebugEnabled)
            Tr.Debug(tc, "ComputeTextFromBytes() : characterSet = " + cSet.ToString());
         

         try
         {
            // Get a .NET encoding
            System.Text.Encoding encoding = WmqCcsid.GetDotnetEncoding(cSet);

            if (tc.DebugEnabled && encoding != null)
            {
               Tr.Debug(tc, "ComputeTextFromBytes() : Decoding message body byte[] using: ");
               Tr.Debug(tc, "ComputeTextFromBytes() :   .NET EncodingName = " + encoding.EncodingName);
               Tr.Debug(tc, "ComputeTextFromBytes() :   .NET CodePage     = " + encoding.CodePage.ToString());
               Tr.Debug(tc, "ComputeTextFromBytes() :   .NET BodyName     = " + encoding.BodyName);
            }

            // Returning inside the try still runs the finally, so the exit trace is written before
            // the caller gets the string.
            return encoding.GetString(input, offset, length);
         }
         catch (System.Exception e)
         {
            if (tc.DebugEnabled)
            {
               Tr.Debug(tc, "ComputeTextFromBytes() : Exception caught.");
               Tr.Bytes(tc, input, offset, (input.Length - offset), "BytesToStringForDesiredCcsid() : Input byte[] to convert");
               Tr.Debug(tc, "ComputeTextFromBytes() : Character set mentioned for this byte[] = " + cSet.ToString());
               Tr.Exception(tc, e);
            }
            throw;
         }
         finally
         {
            if (tc.EntryEnabled)
               Tr.Exit(tc, "ComputeTextFromBytes()");
         }
      }
      #region Tracing

      // Retrieve a trace component instance
      private static readonly TraceComponent tc = Tr.Register(typeof(WmqXmsUtils),
                                         "XmsCommon",
                                         "amqmxmsstd.NLS.CWSMQMessages");
      #endregion
   }
}
