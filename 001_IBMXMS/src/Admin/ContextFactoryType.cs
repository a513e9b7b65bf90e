/*
 * Context factory kinds; Unspecified is zero, so an unset value means Unspecified.
 */
namespace IBM.XMS.Admin
{
    internal enum ContextFactoryType
    {
        Unspecified,
        FileSystem,
        LDAP,
        Webservice
    }
}
