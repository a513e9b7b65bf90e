/*
 * Property-bearing factory that creates connections, either without arguments or with a user ID
 * and password.
 */
namespace IBM.XMS
{
  public interface IConnectionFactory : IPropertyContext
  {
    //
    // Methods
    //

    
    IConnection CreateConnection ();
           

    IConnection CreateConnection(string userId, 
                                                string       password);
  }
}
