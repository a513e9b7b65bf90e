/*
 * Declares the single factory call that opens a core connection from a user name, a password and a
 * set of connection properties.
 */
using System;
using IBM.XMS.Core;

namespace IBM.XMS.Core
{
    public interface ISICoreConnectionFactory
    {
        ISICoreConnection CreateConnection(
                                            String userName,
                                            String password,
                                            SICoreConnectionProperties connectionProperties);

    }
}
