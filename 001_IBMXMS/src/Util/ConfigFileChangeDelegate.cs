/*
 * Declares a delegate type that takes no parameters and returns nothing, so handlers receive no
 * details and must look up any changed state themselves.
 */
namespace IBM.XMS.Util {
        public delegate void ConfigFileChangeDelegate();
}
