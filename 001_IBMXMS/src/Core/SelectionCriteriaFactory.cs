/*
 * Provides one process-wide SelectionCriteriaFactory by loading a concrete implementation type by
 * name when the class is initialised. The static constructor calls CreateFactoryInstance, which
 * traces entry and exit, logs any failure as an error and rethrows it. The constructor then stores
 * that exception instead of letting type initialisation fail. Instance returns the loaded object,
 * or throws a new SIException that carries the stored cause.
 */
namespace IBM.XMS.Core
{
    using System;
    using IBM.XMS.Util;
    using IBM.XMS;

    /// <summary>
    /// Summary description for SelectionCriteriaFactory.
    /// </summary>
    public abstract class SelectionCriteriaFactory
    {
        private static readonly IBM.XMS.Util.TraceComponent tc = Tr.Register(typeof(SelectionCriteriaFactory), "XmsCore", "amqmxmsstd.NLS.CWSIBMessages");

        const string MESSAGE_SELECTOR_FACTORY_CLASS = "IBM.XMS.Core.Impl.SelectionCriteriaFactoryImpl";

        private static IBM.XMS.Util.NLSHelper nls = new NLSHelper("amqmxmsstd.NLS.CWSIBMessages");

        private static SelectionCriteriaFactory instance_ = null;
        private static Exception createException_ = null;

        static SelectionCriteriaFactory()
        {
            try
            {
                CreateFactoryInstance();
            }
            catch (Exception e)
            {
                createException_ = e;
            }
        }

        public static SelectionCriteriaFactory Instance
        {
            get
            {
                if (instance_ == null)
                {
                    // There is no retry: the static constructor runs only once, so every later
                    // access throws a new exception built from the same stored cause.
                    throw new SIException(nls.FormatResString("UNABLE_TO_CREATE_FACTORY_CWSIB0001", new object[] { createException_ }), createException_);
                }
                return instance_;
            }
        }

        private static void CreateFactoryInstance()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CreateFactoryInstance");

                // Type.GetType with a name that is not assembly-qualified searches only the
                // calling assembly and the core library. If it returns null, CreateInstance throws
                // and instance_ stays null.
                instance_ = (SelectionCriteriaFactory)Activator.CreateInstance(Type.GetType(MESSAGE_SELECTOR_FACTORY_CLASS));
            }
            catch (Exception e)
            {
                IBM.XMS.Util.Tr.Error(tc, "UNABLE_TO_CREATE_FACTORY_CWSIB0001", new object[] { e });
                throw;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateFactoryInstance");
            }
        }

        public abstract ISelectionCriteria CreateSelectionCriteria();
        public abstract ISelectionCriteria CreateSelectionCriteria(string discriminator, string selectorString, SelectorDomain selectorDomain);
    }
}
