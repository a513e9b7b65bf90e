/*
 * Parses an endpoint address into the messaging objects a WCF channel needs: a request
 * destination, connection factories, a reply destination, and send settings kept as validated
 * strings. Two forms are accepted. A "wmq:/" address is handed to WmqUri and WmqConnFact and then
 * copied over by GetProperties. A "jms:/queue?" address is split into a key/value table by
 * CreatePropHashtable and checked for required keys. Each value goes through a private property
 * setter that validates it, fills in its default, and throws ArgumentException with the original
 * URI text when the value is invalid. Destination strings of the form queue@qmgr are turned into
 * XMS queue URIs by CreateWMQDestination.
 */
using IBM.XMS;
using System;
using System.Collections;
using System.Text;
using System.Configuration;
using System.ServiceModel.Channels;

namespace IBM.WMQ.WCF
{
  public class JmsUri
  {
    /// <summary>
    /// Query-string keys recognised in a jms:/ address. Any other key is parsed into the table but
    /// never read.
    /// </summary>
    internal const string URI_JMS_DESTINATION = "destination";
    internal const string URI_JMS_CONNFACT = "connectionFactory";
    internal const string URI_JMS_INITCONTEXTFACT = "initialContextFactory";
    internal const string URI_JMS_TIMEOUT = "timeout";
    internal const string URI_JMS_TARGETSERVICE = "targetService";
    internal const string URI_JMS_TIMETOLIVE = "timeToLive";
    internal const string URI_JMS_PERSISTENCE = "persistence";
    internal const string URI_JMS_PRIORITY = "priority";
    internal const string URI_JMS_REPLYDEST = "replyDestination";
    internal const string URI_JMS_REPLYMSGFORMAT = "replyMessageFormat";
    /// <summary>
    /// The only initialContextFactory value the setter accepts.
    /// </summary>
    internal const string URI_JMS_INITCONTEXTFACT_NOJNDI = "com.ibm.mq.jms.Nojndi";
    /// <summary>
    /// Reply queue used when a jms:/ address has no replyDestination key. The wmq:/ form does not
    /// use this default.
    /// </summary>
    internal const string URI_JMS_REPLYDEST_DEFAULT = "SYSTEM.SOAP.RESPONSE.QUEUE";
    /// <summary>
    /// A null timeout means none was given. The Timeout setter also stores null for an empty value.
    /// </summary>
    internal const string URI_JMS_TIMEOUT_DEFAULT = null;
    internal const string URI_JMS_TARGETSERVICE_DEFAULT = "";
    internal const string URI_JMS_PRIORITY_DEFAULT = "0";
    /// <summary>
    /// Persistence "-1" is the stored value both when the key is absent and when it is given as 0.
    /// </summary>
    internal const string URI_JMS_PERSISTENCE_DEFAULT = "-1";
    internal const string URI_JMS_TIMETOLIVE_DEFAULT = "0";
    internal const string URI_JMS_REPLY_MSG_FORMAT_DEFAULT = "";
    /// <summary>
    /// The original address text. It is used as an insert in every validation error and returned by
    /// ToString.
    /// </summary>
    private string uri_ = "";
    private IDestination jmsDestination_;
    /// <summary>
    /// An array, as produced by WmqConnFact from either address form.
    /// </summary>
    private IConnectionFactory[] jmsConnfact_;
    private string jmsInitialContextFact_;
    private string jmsTimeout_;
    private string jmsTargetService_ = "";
    private string jmsTimeToLive_ = "0";
    private string jmsPersistence_ = "-1";
    private string jmsPriority_ = "0";
    private IDestination jmsReplyDestination_;
    private string jmsReplyMsgFromat_ = "";
    private WmqUri wmqUri_;
    
    private static readonly TraceHelper trace_ = new TraceHelper(typeof (JmsUri));

    
    /// <summary>
    /// Order of the jms:/ checks: the scheme prefix first, then destination as the first key, then
    /// connectionFactory present, then initialContextFactory present. Only after all of these pass
    /// are objects created. Each failure throws ArgumentException through the shared helper.
    /// </summary>
    public JmsUri(Uri uri)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("<init>JmsUri(Uri)", new object[1]
        {
          (object) uri
        });

      this.uri_ = uri.OriginalString;

      // Sets a static switch on TraceHelper. It affects every trace user in the process, not only
      // this instance.
      TraceHelper.UsingXms = true;

      string str = "jms:/queue?";
      // In the wmq:/ form, destination, reply destination and MQMD-derived settings come from
      // WmqUri through GetProperties. The connection factories are then built from the same
      // WmqUri.
      if (uri.OriginalString.StartsWith("wmq:/"))
      {
        this.wmqUri_ = new WmqUri(uri);
        this.GetProperties(uri);
        this.ConnectionFactory = JmsUri.CreateWMQConnectionFactory(this.wmqUri_);
      }
      else
      {
        if (!uri.OriginalString.StartsWith(str))
        {
          Exception exception = ExceptionHelper.Create(typeof (ArgumentException), "INVALID_START_STRING_WCFCH0101", new object[2]
          {
            (object) this.uri_,
            (object) str
          }, JmsUri.trace_, (object) this);
          if (JmsUri.trace_.EntryEnabled)
            JmsUri.trace_.throwBlock("<init>JmsUri(Uri)", exception, 1);
          throw exception;
        }
        else if (!uri.OriginalString.StartsWith("jms:/queue?destination"))
        {
          Exception exception = ExceptionHelper.Create(typeof (ArgumentException), "BAD_FIRST_PARM_WCFCH0106", new object[2]
          {
            (object) this.uri_,
            (object) "destination"
          }, JmsUri.trace_, (object) this);
          if (JmsUri.trace_.EntryEnabled)
            JmsUri.trace_.throwBlock("<init>JmsUri(Uri)", exception, 2);
          throw exception;
        }
        else
        {
          Hashtable hashtable = JmsUri.CreatePropHashtable(uri);
          if (!hashtable.Contains((object) "connectionFactory"))
          {
            Exception exception = ExceptionHelper.Create(typeof (ArgumentException), "NO_PARM_VALUE_WCFCH0102", new object[2]
            {
              (object) this.uri_,
              (object) "connectionFactory"
            }, JmsUri.trace_, (object) this);
            if (JmsUri.trace_.EntryEnabled)
              JmsUri.trace_.throwBlock("<init>JmsUri(Uri)", exception, 3);
            throw exception;
          }
          else if (!hashtable.Contains((object) "initialContextFactory"))
          {
            Exception exception = ExceptionHelper.Create(typeof (ArgumentException), "NO_PARM_VALUE_WCFCH0102", new object[2]
            {
              (object) this.uri_,
              (object) "initialContextFactory"
            }, JmsUri.trace_, (object) this);
            if (JmsUri.trace_.EntryEnabled)
              JmsUri.trace_.throwBlock("<init>JmsUri(Uri)", exception, 4);
            throw exception;
          }
          else
          {
            // Each property is assigned through its validating setter. A bad value in any key
            // throws partway through, and the keys after it are left at their defaults. Optional
            // keys that are absent keep the field defaults.
            this.Destination = JmsUri.CreateWMQDestination((string) hashtable[(object) "destination"], "destination", this.uri_);
            this.ConnectionFactory = JmsUri.CreateWMQConnectionFactory((string) hashtable[(object) "connectionFactory"], this.uri_);
            this.InitialContextFactory = (string) hashtable[(object) "initialContextFactory"];
            if (hashtable.Contains((object) "targetService"))
              this.TargetService = (string) hashtable[(object) "targetService"];
            if (hashtable.Contains((object) "replyMessageFormat"))
              this.ReplyMsgFormat = (string) hashtable[(object) "replyMessageFormat"];
            if (hashtable.Contains((object) "timeout"))
              this.Timeout = (string) hashtable[(object) "timeout"];
            if (hashtable.Contains((object) "timeToLive"))
              this.TimeToLive = (string) hashtable[(object) "timeToLive"];
            if (hashtable.Contains((object) "persistence"))
              this.Persistence = (string) hashtable[(object) "persistence"];
            if (hashtable.Contains((object) "priority"))
              this.Priority = (string) hashtable[(object) "priority"];
            // A reply destination is always set in the jms:/ form, falling back to the default
            // response queue.
            if (hashtable.Contains((object) "replyDestination"))
              this.ReplyDestination = JmsUri.CreateWMQDestination((string) hashtable[(object) "replyDestination"], "replyDestination", this.uri_);
            else
              this.ReplyDestination = JmsUri.CreateWMQDestination("SYSTEM.SOAP.RESPONSE.QUEUE", "replyDestination", this.uri_);
            if (JmsUri.trace_.EntryEnabled)
              JmsUri.trace_.Exit("<init>JmsUri(Uri)");
          }
        }
      }
    }

    public IDestination Destination
    {
      get
      {
        return this.jmsDestination_;
      }
      private set
      {
        this.jmsDestination_ = value;
      }
    }

    public IConnectionFactory[] ConnectionFactory
    {
      get
      {
        return this.jmsConnfact_;
      }
      private set
      {
        this.jmsConnfact_ = value;
      }
    }

    /// <summary>
    /// The comparison is case-sensitive and culture-based, so only an exact match of the NOJNDI
    /// constant is stored. Anything else throws.
    /// </summary>
    public string InitialContextFactory
    {
      get
      {
        return this.jmsInitialContextFact_;
      }
      private set
      {
        if (string.Compare(value, "com.ibm.mq.jms.Nojndi") != 0)
          throw ExceptionHelper.Create(typeof (ArgumentException), "INVALID_PARM_VALUE_WCFCH0103", new object[3]
          {
            (object) this.uri_,
            (object) "initialContextFactory",
            (object) "com.ibm.mq.jms.Nojndi"
          }, JmsUri.trace_, (object) this);
        else
          this.jmsInitialContextFact_ = value;
      }
    }

    public string Timeout
    {
      get
      {
        return this.jmsTimeout_;
      }
      // Any integer of -1 or more is accepted and stored as the original text. For example, "030"
      // stays "030". Non-numeric text, or a value that overflows Int32, fails conversion and
      // throws.
      private set
      {
        if (value == null || value.Length == 0)
        {
          value = (string) null;
        }
        else
        {
          int result = 0;
          Exception exception = (Exception) null;
          try
          {
            result = Convert.ToInt32(value);
          }
          catch (Exception ex)
          {
            exception = ex;
          }
          // For example, "-1" passes, "-2" is rejected, and "abc" is rejected through the caught
          // conversion exception.
          if (exception != null || result < -1)
            throw ExceptionHelper.Create(typeof (ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new object[3]
            {
              (object) this.uri_,
              (object) "timeout",
              (object) value
            }, JmsUri.trace_, (object) this);
        }
        this.jmsTimeout_ = value;
      }
    }

    public string TargetService
    {
      get
      {
        return this.jmsTargetService_;
      }
      private set
      {
        if (value == null || value.Length == 0)
          this.jmsTargetService_ = "";
        else
          this.jmsTargetService_ = value;
      }
    }

    public string TimeToLive
    {
      get
      {
        return this.jmsTimeToLive_;
      }
      // An empty value becomes "0". Otherwise the value must parse to a non-negative Int32, and
      // the text is stored unchanged.
      private set
      {
        if (value == null || value.Length == 0)
        {
          value = "0";
        }
        else
        {
          int result = 0;
          Exception exception = (Exception) null;
          try
          {
            result = Convert.ToInt32(value);
          }
          catch (Exception ex)
          {
            exception = ex;
          }
          if (exception != null || result < 0)
            throw ExceptionHelper.Create(typeof (ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new object[3]
            {
              (object) this.uri_,
              (object) "timeToLive",
              (object) value
            }, JmsUri.trace_, (object) this);
        }
        this.jmsTimeToLive_ = value;
      }
    }

    public string Persistence
    {
      get
      {
        return this.jmsPersistence_;
      }
      // Allowed values are 0 to 2, and an empty value becomes "-1". For example, "3" throws and
      // "1" is stored as given. Values coming from the MQMD in GetProperties pass through this
      // same check.
      private set
      {
        if (value == null || value.Length == 0)
        {
          value = "-1";
        }
        else
        {
          int result = 0;
          Exception exception = (Exception) null;
          try
          {
            result = Convert.ToInt32(value);
          }
          catch (Exception ex)
          {
            exception = ex;
          }
          if (exception != null || result < 0 || result > 2)
            throw ExceptionHelper.Create(typeof (ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new object[3]
            {
              (object) this.uri_,
              (object) "persistence",
              (object) value
            }, JmsUri.trace_, (object) this);
          // Zero is folded into the same "-1" as an absent value, so readers see one code for "not
          // specified".
          if (result == 0)
            value = "-1";
        }
        this.jmsPersistence_ = value;
      }
    }

    public string Priority
    {
      get
      {
        return this.jmsPriority_;
      }
      // Accepts 0 to 9, and an empty value becomes "0". For example, "10" throws, while "9" is
      // stored as given.
      private set
      {
        if (value == null || value.Length == 0)
        {
          value = "0";
        }
        else
        {
          int result = 0;
          Exception exception = (Exception) null;
          try
          {
            result = Convert.ToInt32(value);
          }
          catch (Exception ex)
          {
            exception = ex;
          }
          if (exception != null || result < 0 || result > 9)
            throw ExceptionHelper.Create(typeof (ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new object[3]
            {
              (object) this.uri_,
              (object) "priority",
              (object) value
            }, JmsUri.trace_, (object) this);
        }
        this.jmsPriority_ = value;
      }
    }

    public IDestination ReplyDestination
    {
      get
      {
        return this.jmsReplyDestination_;
      }
      private set
      {
        this.jmsReplyDestination_ = value;
      }
    }

    public string ReplyMsgFormat
    {
      get
      {
        return this.jmsReplyMsgFromat_;
      }
      private set
      {
        // Only null, empty, or MQSTR in any letter case are accepted. The value is stored
        // upper-cased, so "mqstr" becomes "MQSTR", and null becomes "".
        if (value != null && value.ToUpper() != "MQSTR" && value != "")
          throw ExceptionHelper.Create(typeof (ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new object[3]
          {
            (object) this.uri_,
            (object) "replyMessageFormat",
            (object) value
          }, JmsUri.trace_, (object) this);
        // This logs the incoming value through the exit trace call. It does not leave any method.
        if (JmsUri.trace_.EntryEnabled)
          JmsUri.trace_.Exit("Setting replyMessageFormat to:" + value);
        if (value == null || value.Length == 0)
          this.jmsReplyMsgFromat_ = "";
        else
          this.jmsReplyMsgFromat_ = value.ToUpper();
      }
    }

    /// <summary>
    /// Returns the address exactly as supplied, not a rebuilt one, or "&lt;null&gt;" if none was
    /// stored.
    /// </summary>
    public override string ToString()
    {
      if (JmsUri.trace_.EntryEnabled)
        JmsUri.trace_.Entry("ToString()");
      string val = this.uri_ == null ? "<null>" : this.uri_;
      if (JmsUri.trace_.EntryEnabled)
        JmsUri.trace_.Exit("ToString()", (object) val);
      return val;
    }

    private void GetProperties(Uri uri)
    {
      this.wmqUri_ = new WmqUri(uri);
      if (!string.IsNullOrEmpty(this.wmqUri_.Destination))
      {
        string uriString = "queue:///" + this.wmqUri_.Destination;
        if (!string.IsNullOrEmpty(this.wmqUri_.QueueManager))
          uriString = "queue://" + this.wmqUri_.QueueManager + "/" + this.wmqUri_.Destination;
        this.Destination = XMSFactoryFactory.GetInstance(1).CreateQueue(uriString);
      }

      if (!string.IsNullOrEmpty(this.wmqUri_.ReplyDestination))
      {
        // The reply queue URI never includes a queue manager, and when no reply destination is
        // given ReplyDestination stays null.
        string uriString = "queue:///" + this.wmqUri_.ReplyDestination;
        this.ReplyDestination = XMSFactoryFactory.GetInstance(1).CreateQueue(uriString);
      }
      if (!string.IsNullOrEmpty(this.wmqUri_.TargetService))
        this.TargetService = this.wmqUri_.TargetService;
      if (this.wmqUri_.UriParsedMQMD != null)
      {
        // The MQMD persistence is fed through the Persistence setter. A value outside 0 to 2
        // throws here, and 0 becomes "-1".
        this.Persistence = this.wmqUri_.UriParsedMQMD.Persistence.ToString();
        // A negative MQMD priority is treated as unspecified and becomes "0". A value above 9
        // still throws in the setter.
        if (this.wmqUri_.UriParsedMQMD.Priority < 0)
          this.Priority = "0";
        else
          this.Priority = this.wmqUri_.UriParsedMQMD.Priority.ToString();
        if (!string.IsNullOrEmpty(this.wmqUri_.TargetService))
          this.TargetService = this.wmqUri_.TargetService;
      }
    }

    /// <summary>
    /// Splits the unescaped query on '&amp;' and each pair at its first '='. An address with no
    /// query yields an empty table, which the constructor then rejects for lacking
    /// connectionFactory.
    /// </summary>
    private static Hashtable CreatePropHashtable(Uri uri)
    {
      Hashtable hashtable = new Hashtable();
      string items = uri.GetComponents(UriComponents.Query, UriFormat.Unescaped);
      if (items != null && items.Length > 0)
      {
        // A leading '?' is stripped in case the query component includes it, so the first key is
        // read correctly.
        if (items.StartsWith("?"))
          items = items.Substring(1);
        char[] separator = new char[1]
        {
          '&'
        };
        foreach (string pair in items.Split(separator))
        {
          // Only the first '=' splits a pair. For example, "timeout=5=6" gives the key "timeout"
          // and the value "5=6".
          int length = pair.IndexOf('=');
          if (length > 0)
          {
            // The indexer overwrites, so when a key is repeated the last value wins.
            hashtable[(object) pair.Substring(0, length)] = (object) pair.Substring(length + 1);
          }
          else
          {
            // A pair with no '=' throws, and so does one starting with '='. Because an empty
            // segment has no '=', a trailing or doubled '&' also rejects the whole address.
            Exception exception = ExceptionHelper.Create(typeof (ArgumentException), "BAD_URI_FORMAT_WCFCH0112", new object[1]
            {
              (object) uri.OriginalString
            }, JmsUri.trace_, (object) null);
            if (JmsUri.trace_.EntryEnabled)
              JmsUri.trace_.throwBlock("CreatePropHashtable(Uri)", exception);
            throw exception;
          }
        }
      }
      return hashtable;
    }

    private static IConnectionFactory[] CreateWMQConnectionFactory(string cfString, string uri)
    {
      return new WmqConnFact(cfString, uri).WMQConnectionFactory;
    }

    private static IConnectionFactory[] CreateWMQConnectionFactory(WmqUri wmqUri)
    {
      return new WmqConnFact(wmqUri).WMQConnectionFactory;
    }

    /// <summary>
    /// Turns "queue" or "queue@qmgr" into an XMS queue. A null or empty string throws, with the
    /// property name identifying which key was bad.
    /// </summary>
    private static IDestination CreateWMQDestination(string destString, string jmsPropName, string uri)
    {
      if (destString == null || destString.Length == 0)
      {
        Exception exception = ExceptionHelper.Create(typeof (ArgumentException), "INVALID_PARM_VALUE_WCFCH0104", new object[3]
        {
          (object) uri,
          (object) jmsPropName,
          (object) destString
        }, JmsUri.trace_, (object) null);
        if (JmsUri.trace_.EntryEnabled)
          JmsUri.trace_.throwBlock("CreateWMQDestination(String,String,String)", exception, 1);
        throw exception;
      }
      else
      {
        int atIndex = destString.IndexOf('@');
        int qmgrLength = destString.Length - atIndex - 1;
        string queueUri;
        if (atIndex != -1)
        {
          // "@QM1", which has an empty queue name, and "REQ.Q@", which has an empty queue manager
          // name, are both rejected.
          if (atIndex == 0 || qmgrLength == 0)
          {
            Exception exception = ExceptionHelper.Create(typeof (ArgumentException), "INVALID_NAME_WCFCH0105", new object[2]
            {
              (object) uri,
              (object) jmsPropName
            }, JmsUri.trace_, (object) null);
            if (JmsUri.trace_.EntryEnabled)
              JmsUri.trace_.throwBlock("CreateWMQDestination(String,String,String)", exception, 2);
            throw exception;
          }
          else
            queueUri = new StringBuilder().AppendFormat("queue://{0}/{1}", (object) destString.Substring(atIndex + 1, qmgrLength), (object) destString.Substring(0, atIndex)).ToString();
        }
        else
          queueUri = "queue:///" + destString;
        return XMSFactoryFactory.GetInstance(1).CreateQueue(queueUri);
      }
    }
  }
}
