using System;
using System.Collections;

using IBM.WMQ;
using IBM.XMS;

using IBM.XMS.Util;     // tracing
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
   // Class encapsulating the properties controlling a message producer
   internal class ProducerProperties : PropertyContext  // Feature 308969
   {
      private IList outboundForwardRoutingPath_;
      private IList outboundReverseRoutingPath_Part_;
      private String outboundDiscrim_;

      // -2 means "not overridden by the destination"
      private int inDmOverride_ = -2;
      /// <summary>
      /// The overrides start at -2, so outbound values come from the inbound properties until a
      /// destination supplies a real value.
      /// </summary>
      private int inPriOverride_ = -2;
      private long inTTLOverride_ = -2L;

      /// <summary>
      /// These are used only by RecalcOutReliability and can be replaced by the pass-through maps
      /// at construction.
      /// </summary>
      private Reliability nonPerReliability_ = Reliability.ExpressNonPersistent;
      private Reliability perReliability_ = Reliability.ReliablePersistent;

      private IDictionary properties_ = new Hashtable();

      // Default constructor
      public ProducerProperties(Destination destination,     // the destination
                                MsgProducer producer,        // JMS MessageProducer object
                                IDictionary passThruProps,
                                PersistenceType defaultPersistence)   // see 98368
      {
         // Populate property list with default values
         AddDefaultProperties(defaultPersistence);       // Feature 287942

         // Set any properties provided as pass-through at creation time (which are not programmatic)
         if(passThruProps != null)
         {
            if (passThruProps.Contains("XMSC_WPM_NON_PERSISTENT_MAP"))    // D257152
            {
               // The pass-through value must be a boxed int, or the cast throws. It must also be
               // one of the codes LookupReliability accepts, or an XMSException is thrown during
               // construction.
               nonPerReliability_ =
                  LookupReliability((int)passThruProps["XMSC_WPM_NON_PERSISTENT_MAP"]);
            }

            if (passThruProps.Contains("XMSC_WPM_PERSISTENT_MAP"))        // D257152
            {
               perReliability_ =
                  LookupReliability((int)passThruProps["XMSC_WPM_PERSISTENT_MAP"]);
            }

         } // if(passThruProps != null)

         // Set inbound properties.  Check for Destination, then Producer, then MessageProducer

         // Destination properties


         InDeliveryModeOverride = destination.DeliveryMode;         // send() doesn't alter Destination defn
         InPriorityOverride = destination.Priority;
         InTTLOverride = destination.TimeToLive;

         // These are stored as the destination returns them and may be null; nothing checks them
         // or supplies defaults.
         outboundForwardRoutingPath_ = destination.ConvertedFRP;    // Pick these up directly
         outboundReverseRoutingPath_Part_ = destination.ConvertedRRP;
         outboundDiscrim_ = destination.DestDiscrim;

         // Producer properties, but only if it's a send() we ask about these.
         // Otherwise (createSender) we wait until someone manually twiddles these and we recalc then.

         if(producer != null)
         {
            InDeliveryMode = producer.DeliveryMode;
            InPriority = producer.Priority;
            InTTL = producer.TimeToLive;                            // sure we check validity in setter method
         }

         // recalculate "outbound" values from DeliveryMode and TTL: D323944
         RecalcOutReliability();                         // Feature 98368

      } // ProducerProperties()

      // Refresh existing producer properties object, in response to eg a send to a new destination
      internal void Refresh(Destination destination,
                            MsgProducer producer)
      {
         InDeliveryModeOverride = destination.DeliveryMode;
         InPriorityOverride = destination.Priority;
         InTTLOverride = destination.TimeToLive;

         outboundForwardRoutingPath_ = destination.ConvertedFRP;          // Pick these up directly
         outboundReverseRoutingPath_Part_ = destination.ConvertedRRP;
         outboundDiscrim_ = destination.DestDiscrim;

         // Producer properties, but only if it's a send() we ask about these.
         // Otherwise (createSender) we wait until someone manually twiddles these and we recalc then.

         if(producer != null)
         {
            InDeliveryMode = producer.DeliveryMode;
            InPriority = producer.Priority;
            InTTL = producer.TimeToLive;                            // sure we check validity in setter method
         }

         // Refresh replaces every destination override, including resetting to -2 when the new
         // destination has none. It then recalculates in the same order as the constructor.
         RecalcOutReliability();       // quality of service    Feature 98368
      } // Refresh


      /// <summary>
      /// This must run before any setter, because the setters compare new values against the stored
      /// inbound values. With no producer, inbound stays at mode 1, priority 4 and time-to-live 0.
      /// </summary>
      private void AddDefaultProperties(PersistenceType defaultPersistence)
      {
         //                     Property name                  Value to use                                          
         //                     -------------                  ------------                                          
         SetIntProperty("outboundReliability",                   255);
         SetIntProperty("outboundDeliveryMode",                 (int)defaultPersistence);
         SetIntProperty("outboundPriority",                     4);                                    // 0-9
         SetLongProperty("outboundTimeToLive",                  0L);

         SetIntProperty("inboundDeliveryMode",                                1);
         SetIntProperty("inboundPriority",                                    4);      // JMS 1.02 Spec
         SetLongProperty("inboundTimeToLive",                                 0L);
      }

      //--------------------------------------------------------------------------
      //
      // Interface for the property context ...
      //
      //--------------------------------------------------------------------------
      public override object GetObjectProperty(String name)    // see 98368
      {
         // A name that was never set gives null rather than throwing.
         return properties_[name];          // may be null
      }

      public override void SetObjectProperty(String name,      // see 98368
                                    object value)
      {
         properties_[name] = value;
      }

      //--------------------------------------------------------------------------
      //
      // External interface ...
      //
      //--------------------------------------------------------------------------
      public int InDeliveryModeOverride
      {
         // This setter recomputes the delivery mode but not the reliability. The constructor and
         // Refresh call RecalcOutReliability last so that reliability always follows the final
         // delivery mode.
         set
         {
            if (inDmOverride_ != value)
            {
               inDmOverride_ = value;
               RecalcOutDeliveryMode();
            }
         } // set
      }

      public DeliveryMode InDeliveryMode
      {
         set
         {
            // Only a real change triggers work. A change here can flip persistence, so reliability
            // has to be recalculated after the delivery mode.
            if (GetIntProperty("inboundDeliveryMode") != (int)value)
            {
               SetIntProperty("inboundDeliveryMode", (int)value);
               RecalcOutDeliveryMode();
               RecalcOutReliability();                               // New pathway resulting from persistence set      // Feature 98368
            } // if (GetIntProperty("inboundDeliveryMode") != value)
         }
      }

      public int InPriorityOverride
      {
         set
         {
            // With -2 meaning "no override", this fires on any real change of value, including a
            // return to -2. Setting the same value again does no work.
            if ( ( inPriOverride_ == -2 && value != -2 ) ||    // note *-2* -- cf initial definition above
               ( inPriOverride_ != -2 && inPriOverride_ != value ) )
            {
               inPriOverride_ = value;
               RecalcOutPriority();
            }
         }
      }

      /// <summary>
      /// set the outboundPriority in response to the inboundPriority being changed.
      /// </summary>
      public int InPriority
      {
         set
         {
            if (GetIntProperty("inboundPriority") != value)
            {
               SetIntProperty("inboundPriority", value);
               RecalcOutPriority();                              // Recalculate outboundPriority //see 98368
            }
         }
      }

      public long InTTLOverride
      {
         set
         {
            // This works the same way as the priority override: any change of value, including
            // going back to -2, triggers a recalculation.
            if ( ( inTTLOverride_ == -2 && value != -2) ||  // note *-2* -- cf. initial definition above -- note long comparison
               ( inTTLOverride_ != -2 && inTTLOverride_ != value ) )
            {
               inTTLOverride_ = value;
               RecalcOutTTL();
            }
         }
      }

      public long InTTL
      {
         set
         {
            if (GetLongProperty("inboundTimeToLive") != value)
            {
               // The range check runs before anything is stored, so a rejected value leaves both
               // inbound and outbound time-to-live unchanged. It applies only to the producer
               // value; a destination override is never range-checked here.
               if (value < 0L || value > 9191815209357175807L)
               {
                  // Invalid property value for new timeToLive.
                  throw XMSErrUtils.NewException(typeof(XMSException),
                                                 "INVALID_VALUE_CWSIA0301",
                                                 new object[] { "timeToLieve", value.ToString() },
                                                 null, this, tc, null);
               } // if

               // Set the inboundTimeToLive and recalculate
               SetLongProperty("inboundTimeToLive", value);
               RecalcOutTTL();            // value set in producer properties
            } // if(GetIntProperty("inboundTimeToLive") != value)
         }
      }


      //---------------------------------------------------------------
      // Methods for using the current Outbound values
      //---------------------------------------------------------------
      public PersistenceType EffectiveDeliveryMode                                                     // see 98368
      {
         get
         {
            // Outbound reliabillity and delivery model are always consistent.
            // Both or either can be used here, but use Delivery Mode for select producer

            return (PersistenceType)GetIntProperty("outboundDeliveryMode");
         }
      }

      public int EffectivePriority
      {
         get
         {
            return GetIntProperty("outboundPriority");
         }
      }

      public long EffectiveTTL
      {
         get
         {
            // This is the destination override when one is set, otherwise the producer's validated
            // inbound value.
            return (long)GetLongProperty("outboundTimeToLive");
         }
      }

      // no constructed property, but
      // used only internal to impl, paths may be null,
      //  so no need for *defaults* for these

      public IList ConvertedFRP                      // destination
      {
         get
         {
            return outboundForwardRoutingPath_;
         }
      }

      public IList ConvertedRRP_Part                 // destination
      {
         get
         {
            return outboundReverseRoutingPath_Part_;
         }
      }

      public String Discriminator                      // destination
      {
         get
         {
            return outboundDiscrim_;
         }
      }

      public Reliability EffectiveReliability                                                          // see 98368
      {
         get
         {
            // The stored int is narrowed to a byte before the enum cast. The 255 default is
            // replaced whenever the constructor finishes, because it always ends with
            // RecalcOutReliability.
            return (Reliability)(byte)GetIntProperty("outboundReliability");
         }
      }

      /// <summary>
      /// The destination override wins only when it is exactly Persistent or NonPersistent. Any
      /// other value, such as -2, falls back to the producer's inbound mode. An inbound value other
      /// than Persistent is treated as NonPersistent.
      /// </summary>
      private void RecalcOutDeliveryMode()
      {

         if (inDmOverride_ == (int)PersistenceType.Persistent)
         {
            SetIntProperty("outboundDeliveryMode", (int)PersistenceType.Persistent);
         }
         else
         {
            if (inDmOverride_ == (int)PersistenceType.NonPersistent)
            {
               SetIntProperty("outboundDeliveryMode", (int)PersistenceType.NonPersistent);
            }
            else
            {
               if (GetIntProperty("inboundDeliveryMode") == (int)PersistenceType.Persistent)
               {
                  SetIntProperty("outboundDeliveryMode", (int)PersistenceType.Persistent);
               }
               else
               {
                  SetIntProperty("outboundDeliveryMode", (int)PersistenceType.NonPersistent);
               }
            }
         }


      }

      private void RecalcOutPriority()
      {
         // Set outbound priority
         if (inPriOverride_ == -2)
         {
            int xmsPriority = GetIntProperty("inboundPriority");
            SetIntProperty("outboundPriority", xmsPriority);

         } // (inPriOverride == -2)
         else
         {
            // The destination defines the priority. so use that setting
            SetIntProperty("outboundPriority", inPriOverride_);
         }


      }

      private void RecalcOutTTL()
      {
         // Set outbound time-to-live
         if (inTTLOverride_ == -2)
         {

            long xmsTimeToLive = GetLongProperty("inboundTimeToLive");
            SetLongProperty("outboundTimeToLive", xmsTimeToLive);

         } // (inTTLOverride_ == -2)
         else
         {
            // The destination defines the time-to-live. so use that setting
            SetLongProperty("outboundTimeToLive", inTTLOverride_);
         }

      }


      /// <summary>
      /// NonPersistent maps to the non-persistent reliability and every other delivery mode maps to
      /// the persistent one. This is why delivery mode must be settled before this runs.
      /// </summary>
      private void RecalcOutReliability()
      {

    
         // When setting the outbound reliability we no longer examine the Destination.Reliability
         // setting. This is because it is no longer serialized with the destination properties.

         if (GetIntProperty("outboundDeliveryMode") == (int)PersistenceType.NonPersistent)
         {
            SetIntProperty("outboundReliability", (int)nonPerReliability_);
         }
         else
         {
            SetIntProperty("outboundReliability", (int)perReliability_);
         } // endif delivery mode is non-persistent

      } // RecalcOutReliability

      // Given an XMS reliability, find the corresponding internal value
      internal static Reliability LookupReliability(int xmsReliability)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "LookupReliability()");

         // Do lookup
         Reliability lookupValue;

         // Only these six codes are accepted. Any other value, including negatives, throws, and
         // then the exit trace is not written.
         switch (xmsReliability)
         {
            case 0:     // none
               lookupValue = Reliability.None;
               break;
            case 45:    // assured persistent
               lookupValue = Reliability.AssuredPersistent;
               break;
            case 5:     // best effort non-persistent
               lookupValue = Reliability.BestEffortNonPersistent;
               break;
            case 25:    // reliable non-persistent
               lookupValue = Reliability.ReliableNonPersistent;
               break;
            case 35:    // reliable persistent
               lookupValue = Reliability.ReliablePersistent;
               break;
            case 15:    // express non-persistent
               lookupValue = Reliability.ExpressNonPersistent;
               break;
            default:
               // Value is out of range.
               throw XMSErrUtils.NewException(typeof(XMSException),
                                              "INVALID_VALUE_CWSIA0301",
                                              new object[] {
                                                            "quality of service",
                                                            (int)(xmsReliability)
                                              },
                                              null, typeof(ProducerProperties), tc, null);
         } // switch xmsReliabilityProperty

         if (tc.EntryEnabled) Tr.Exit(tc, "LookupReliability()");

         return lookupValue;

      }
      private static readonly TraceComponent tc = Tr.Register(typeof(ProducerProperties),
                                                                "XmsExternal",
                                                                "amqmxmsstd.NLS.CWSIAXMSMessages");
   } // Class ProducerProperties

}
