using System;
using System.Collections;
using System.Reflection;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// Internal class used to map String names to accessor objects.
    /// </summary>
    internal class PropertyContextAccessorMap
    {
        #region Fields
        /// <summary>
        /// Trace engine
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(
                typeof(PropertyContextAccessorMap),
                "XmsExternal",
                "amqmxmsstd.NLS.CWSIAXMSMessages");

        /// <summary>
        /// Map of accessor names to Accessors
        /// </summary>
        private Hashtable accessorMappings_ = new Hashtable();

        #endregion

        /// <summary>
        /// An internal class used to store get and set accessor methods
        /// </summary>
        private class AccessorInfo
        {
            /// <summary>
            /// Set accessor. 
            /// </summary>
            #region Instance Variables
            public MethodInfo setMethod;

            /// <summary>
            /// Get accessor.
            /// </summary>
            public MethodInfo getMethod;

            /// <summary>
            /// Class that the above get and set methods belong to.
            /// </summary>
            public PropertyContext TargetClass;
            #endregion
        }

        /// <summary>
        /// Add a mapping from a String name to a property accessor
        /// object. where applicable.
        /// </summary>
      protected internal bool AddMapping(PropertyContext ob,
                string PropName,
                string AccessorName,
                Type PropType
                )
            {
                bool rc = false;

                // Empty strings and nulls are both rejected here, so the method either adds a
                // mapping and returns true or throws; it never returns false.
                if( (PropName != null) &&
                    (PropName != "") &&
                    (AccessorName != null) &&
                    (AccessorName != "") &&
                    (ob != null) &&
                    (PropType != null) )
                {
                    AccessorInfo ai = new AccessorInfo();
                    ai.getMethod = ob.GetType().GetMethod("get_" + AccessorName);
                    // The setter is looked up by exact parameter type, so a setter whose argument
                    // differs from PropType is not found; the getter is matched by name alone.
                    ai.setMethod = ob.GetType().GetMethod("set_" + AccessorName, new Type[]{PropType});
                    ai.TargetClass = ob;

                    // One accessor is enough: a mapping with only a getter makes ExecuteSet return
                    // false, and one with only a setter makes ExecuteGet return false.
                    if( (ai.getMethod != null) || (ai.setMethod != null) )
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "AddMapping(): Accessor(s) found for prop mapping for: "
                                + PropName);
                        }

                        // Simply add the Accessor info into the map.
                        accessorMappings_[PropName] = ai;

                        rc = true;
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "AddMapping(): Accessors not found for prop mapping for: "
                                + PropName);
                        }

                        // The same error key and inserts are used for both failure paths, so the
                        // message does not tell a missing accessor apart from a bad argument.
                        throw (XMSErrUtils.NewException(typeof(XMSException),
                                "INTERNAL_ERROR_CWSIA0362",
                                new object[]{"PropertyContextAccessorMap.AddAccessorMapping",
                                             PropName,
                                             AccessorName},
                                               null,
                                               this,
                                               tc));
                    }
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "AddMapping(): Bad param info for prop mapping for: "
                            + PropName);
                    }
                    throw (XMSErrUtils.NewException(typeof(XMSException),
                            "INTERNAL_ERROR_CWSIA0362",
                            new object[]{"PropertyContextAccessorMap.AddAccessorMapping",
                                         PropName,
                                         AccessorName},
                                           null,
                                           this,
                                           tc));
                }


                return (rc);
            }

      /// <summary>
      /// Execute the associated 'set' accessor method with the specified
      /// 'property' Object
      /// </summary>
      /// <param name="name">The name of the property</param>
      /// <param name="ob">The property value. This value must be compatible
      /// with the formal argument of the setXXXProperty method being invoked.</param>
      /// <returns>'true' if the corresponding accessor method was found and
      /// executed.</returns>
      protected internal bool ExecuteSet(string name, object ob)
      {
        if( tc.EntryEnabled )
        {
          Tr.Entry(tc,"ExecuteSet");
        }

        bool rc = false;

        try
        {
          // A null or empty name is not an error here; it just returns false, unlike AddMapping,
          // which throws.
          if ((name != null) && 
              (name != ""))
          {
            // First find the Accessor object for the property name passed in.
            AccessorInfo ai = (AccessorInfo)accessorMappings_[name];

            // just return 'false' if the accessor is not found
            if( (ai != null) &&
                (ai.setMethod != null) )
            {
              // Check to see if we need to re-format the object we're given
              // to another data type which matches the method argument.
              ParameterInfo[] mpia = ai.setMethod.GetParameters();
              // Only a single-argument setter is invoked; any other shape leaves rc false and
              // nothing is set.
              if ( mpia.Length == 1 )
              {
                Type methType = mpia[0].ParameterType;

                // A null value skips conversion and is passed to the setter as is. Conversion is
                // only attempted when the runtime type is not exactly the parameter type, so a
                // derived type is still handed to ParseObjectAsType.
                if ( ( ob != null) && (ob.GetType() != methType) )
                  ob = ai.TargetClass.ParseObjectAsType(ob, methType, name);

                try
                {
                  // Reflection wraps anything the setter throws in TargetInvocationException, so
                  // the handler below unwraps it.
                  ai.setMethod.Invoke(ai.TargetClass,  new object[] {ob});
                }
                catch (TargetInvocationException tie)
                {
                  if(tie.InnerException == null)
                  {// Should never occur
                    // A bare throw keeps the wrapper's stack trace when there is no inner
                    // exception to surface.
                    throw;
                  }
                  else
                  {
                    // Usually this will be an expected error from the PC
                    // object / users application interacting with XMS, such
                    // as an InvalidPropertyValueException.
                    if(tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "ExecuteSet(): Inner exception : "  + tie.InnerException.ToString());
                    }
                    // Rethrow inner exception to allow the original exception to
                    // be passed back to the calling application
                    throw tie.InnerException;
                  }
                }

                rc = true;
              }
            }
          }
        }
        finally
        {
          if( tc.EntryEnabled )
          {
            Tr.Exit(tc,"ExecuteSet");
          }
        }

        return (rc);
      }

      /// <summary>
      /// Execute the associated 'get' accessor method.
      /// </summary>
      /// <param name="name">The name of the property</param>
      /// <param name="ob">The value of the named property</param>
      /// <returns>'true' if a matching get accessor was found based
      /// on the given name and executed</returns>
      protected internal bool ExecuteGet(string name, out object ob)
      {
        if( tc.EntryEnabled )
        {
          Tr.Entry(tc,"ExecuteGet");
        }

        bool rc = false;
        // The out parameter must be assigned on every path, including when no mapping exists and
        // false is returned.
        ob = null;

        try
        {
          if ((name != null) && 
              (name != ""))
          {
            AccessorInfo ai = (AccessorInfo)accessorMappings_[name];

            // if accessor exists, execute and return true
            if( (ai != null) &&
                (ai.getMethod != null) )
            {
              try
              {
                // Property getters take no arguments, so null is passed for the argument array.
                ob = ai.getMethod.Invoke(ai.TargetClass, null);
              }
              catch (TargetInvocationException tie)
              {
                if(tie.InnerException == null)
                {// Should never occur
                  throw;
                }
                else if(tie.InnerException is NullReferenceException)
                {
                  // The value has not been set and so the callee object is null
                  // This exception is quite deliberately ignored.  However,
                  // 'ob' has not yet been initialised so null it now.
                  ob = null;
                }
                else
                {// Usually this will be an expected error from the PC
                  // object / users application interacting with XMS, such
                  // as an InvalidPropertyException.
                  if(tc.DebugEnabled)
                  {
                    Tr.Debug(tc, "ExecuteGet(): Inner exception : "  + tie.InnerException.ToString());
                  }
                  // Rethrow inner exception to allow the original exception to
                  // be passed back to the calling application
                  throw tie.InnerException;
                }
              }

              rc = true;
            }
          }
        }
        finally
        {
          if( tc.EntryEnabled )
          {
            Tr.Exit(tc,"ExecuteGet");
          }
        }

        return (rc);
      }

    }
}
