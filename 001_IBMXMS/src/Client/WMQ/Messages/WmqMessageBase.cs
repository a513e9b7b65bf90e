using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

using IBM.XMS.Client.WMQ.Common;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ.Messages
{
    /// <summary>
    /// A WMQ message below its body: the JMS header fields and user properties, and their MQRFH2
    /// folders (mcd, jms, usr, mqext, psc, mqps) as the marshallers build and parse them.
    /// </summary>
    public abstract class WmqMessageBase : WmqMessageHeader
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageBase), "XmsCommon", "amqmxmsstd.NLS.CWSMQMessages");

        /// <summary>True when the message came with no body (an empty jms_none message).</summary>
        internal bool isNullMessage = false;

        /// <summary>The topic a V6 publication is sent to (psc folder).</summary>
        internal string PubSubTopic { get; set; }

        /// <summary>The connection id a V6 publication carries (psc folder).</summary>
        internal string PubSubConnID { get; set; }

        #region Body text in a character set

        internal static byte[] StringToBytesForDesiredCcsid(string value, int characterSet)
        {
            return EncodingFor(characterSet).GetBytes(value);
        }

        internal static string BytesToStringForDesiredCcsid(byte[] input, int characterSet, int offset, int length)
        {
            return EncodingFor(characterSet).GetString(input, offset, length);
        }

        private static Encoding EncodingFor(int characterSet)
        {
            Encoding encoding = WmqCcsid.GetDotnetEncoding(characterSet);
            return encoding ?? Encoding.UTF8;
        }

        internal static XmlTextReader CreateXmlTextReader(string xml)
        {
            return new XmlTextReader(new StringReader(xml));
        }

        internal static object ProcessXmlTextReaderNode(XmlTextReader reader, out string elementName, bool nameStyle)
        {
            // The map and stream body formats come with the message jobs (next issue).
            throw new NotImplementedException("WmqMessageBase.ProcessXmlTextReaderNode");
        }

        #endregion

        #region Folders built for sending

        internal string GetMcdFolder()
        {
            throw new NotImplementedException("WmqMessageBase.GetMcdFolder");
        }

        internal string GetJmsFolder(bool persistenceFromMD, ref string jmsDstn, ref string jmsDstnBuffer, ref string jmsReplyTo, ref string jmsReplyToBuffer)
        {
            throw new NotImplementedException("WmqMessageBase.GetJmsFolder");
        }

        internal string GetUsrFolder()
        {
            throw new NotImplementedException("WmqMessageBase.GetUsrFolder");
        }

        internal string GetMQExtFolder()
        {
            throw new NotImplementedException("WmqMessageBase.GetMQExtFolder");
        }

        internal string GetPscFolder()
        {
            throw new NotImplementedException("WmqMessageBase.GetPscFolder");
        }

        internal byte[] CreateFolderMcdAsBytes(bool includeFormat)
        {
            return Encoding.UTF8.GetBytes(GetMcdFolder());
        }

        internal byte[] CreateFolderJmsAsBytes(bool persistenceFromMD, ref string jmsDstn, ref string jmsDstnBuffer, ref string jmsReplyTo, ref string jmsReplyToBuffer)
        {
            return Encoding.UTF8.GetBytes(GetJmsFolder(persistenceFromMD, ref jmsDstn, ref jmsDstnBuffer, ref jmsReplyTo, ref jmsReplyToBuffer));
        }

        internal byte[] CreateFolderUsrAsBytes()
        {
            return Encoding.UTF8.GetBytes(GetUsrFolder());
        }

        internal byte[] CreateFolderMqextAsBytes()
        {
            return Encoding.UTF8.GetBytes(GetMQExtFolder());
        }

        internal byte[] CreateFolderPscAsBytes()
        {
            return Encoding.UTF8.GetBytes(GetPscFolder());
        }

        #endregion

        #region Folders parsed on receipt

        internal static WmqMessage ParseMcdFolder(string mcdFolder, string fallbackClass)
        {
            return ParseMcdFolder(mcdFolder, fallbackClass, null);
        }

        internal static WmqMessage ParseMcdFolder(string mcdFolder, string fallbackClass, string classType)
        {
            throw new NotImplementedException("WmqMessageBase.ParseMcdFolder");
        }

        internal static WmqMessage ParseFolderMcdFromBytes(byte[] data, int offset, int length, string fallbackClass)
        {
            return ParseMcdFolder(Encoding.UTF8.GetString(data, offset, length), fallbackClass);
        }

        internal void ParseJmsFolder(string jmsFolder, bool persistenceFromMD)
        {
            throw new NotImplementedException("WmqMessageBase.ParseJmsFolder");
        }

        internal void ParseUsrFolder(string usrFolder)
        {
            throw new NotImplementedException("WmqMessageBase.ParseUsrFolder");
        }

        internal void ParseMQExtFolder(string mqextFolder)
        {
            throw new NotImplementedException("WmqMessageBase.ParseMQExtFolder");
        }

        internal void ParseMQPsFolder(string mqpsFolder)
        {
            throw new NotImplementedException("WmqMessageBase.ParseMQPsFolder");
        }

        internal void ParseFolderJmsFromBytes(byte[] data, int offset, int length, bool persistenceFromMD)
        {
            ParseJmsFolder(Encoding.UTF8.GetString(data, offset, length), persistenceFromMD);
        }

        internal void ParseFolderUsrFromBytes(byte[] data, int offset, int length)
        {
            ParseUsrFolder(Encoding.UTF8.GetString(data, offset, length));
        }

        internal void ParseFolderMqextFromBytes(byte[] data, int offset, int length)
        {
            ParseMQExtFolder(Encoding.UTF8.GetString(data, offset, length));
        }

        #endregion
    }
}
