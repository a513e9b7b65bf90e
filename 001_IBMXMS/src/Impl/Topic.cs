/*
 * Describes a topic as two strings kept in the base Destination: DestName holds the topic space
 * and DestDiscrim holds the topic name. Name, TopicName and SetTopicName all read or write
 * DestDiscrim, and TopicSpace reads or writes DestName. They are therefore alternative routes to
 * the same two fields. A new topic starts in the default topic space with no name set by this
 * class, and TypeId always reports Topic.
 */
using System;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl 
{
  internal class Topic  : Destination, ITopic
  {
     private static readonly TraceComponent tc = Tr.Register(typeof(Topic), "XmsExternal", "amqmxmsstd.NLS.CWSIAXMSMessages"); 
        
     public const string TOPIC_STEM = "topic";
        
     public const string TOPIC_PREFIX = "topic://";
        
     public const string DEFAULT_TOPIC_SPACE = "Default.Topic.Space";
        
     public Topic(ConnectionType connType) : base(connType)
     {
       try 
       {
         if (tc.EntryEnabled)
         {
           Tr.Entry(tc, "ctor()");
         }

         // Default topic space until TopicSpace is assigned; DestDiscrim is not set by this
         // constructor.
         DestName = DEFAULT_TOPIC_SPACE;
         // Only WPM connections register the mapping between the property names "topicSpace" and
         // "TopicSpace" typed as String, so other connection types do not get it here.
         if (connType == ConnectionType.WPM)
           propAccessors.AddMapping(this, "topicSpace", "TopicSpace", typeof(String));

       }
       finally 
       {
         if (tc.EntryEnabled)
         {
           Tr.Exit(tc, "ctor()");
         }
       }
     }
     
     /// <summary>
     /// Same field as TopicName, but without tracing.
     /// </summary>
     public override String Name
     {
       get { return DestDiscrim; }
       set { DestDiscrim = value; }
     }

   	 public String TopicName 
   	 {
   		 get
   		 {
   		   try 
         {
           if (tc.EntryEnabled)
           {
             Tr.Entry(tc, "TopicName.get_()");
           }

           String name = DestDiscrim;
           if (tc.DebugEnabled)
           {
             Tr.Debug(tc, "TopicName.get_(): name = " + name);
           }

           return name;
         }
         finally 
         {
           if (tc.EntryEnabled)
           {
             Tr.Exit(tc, "TopicName.get_()");
           }
         }
   		 }

   		 set
   		 {
         try 
         {
           if (tc.EntryEnabled)
           {
             Tr.Entry(tc, "TopicName.set_()");
           }
           if (tc.DebugEnabled)
           {
             Tr.Debug(tc, "TopicName.set_(): value = " + value);
           }

           DestDiscrim = value;
         }
         finally 
         {
           if (tc.EntryEnabled)
           {
             Tr.Exit(tc, "TopicName.set_()");
           }
         }
   		 }
   	 }
    
   	
   	 public String TopicSpace 
   	 {
       get 
   		 {
         try 
         {
           if (tc.EntryEnabled)
           {
              Tr.Entry(tc, "TopicSpace.get()");
           }
           string result = DestName;
           if (tc.DebugEnabled)
           {
              Tr.Debug(tc, "TopicSpace.get(): result = " + result);
           }

           return result;
         }
         finally 
         {
           if (tc.EntryEnabled)
           {
              Tr.Exit(tc, "TopicSpace.get()");
           }
         }
   		 }

   		 set 
   		 {
         try 
         {
           if (tc.EntryEnabled)
           {
              Tr.Entry(tc, "TopicSpace.set()");
           }
           if (tc.DebugEnabled)
           {
              Tr.Debug(tc, "TopicSpace.set(): value = " + value);
           }

           DestName = value;
         }
         finally 
         {
           if (tc.EntryEnabled)
           {
              Tr.Exit(tc, "TopicSpace.set()");
           }
         }
   		 }
   	 }
   	 

    /// <summary>
    /// Explicit ITopic member that returns the base Destination description.
    /// </summary>
    String ITopic.ToString()
    {
      return base.ToString();
    }


    /// <summary>
    /// Method form of the TopicName setter, so it also traces and writes DestDiscrim.
    /// </summary>
    public void SetTopicName(String name)
    {
      TopicName = name;
    }

    public override DestinationType TypeId 
    {
      get 
      {
        return DestinationType.Topic;
      }
    }
  }
}
