namespace IBM.XMS.Match
{
    /// <summary>
    /// Gives an identifier direct access to the value it names in a message, when the message
    /// format offers one.
    /// </summary>
    public interface IValueAccessor
    {
    }
}
