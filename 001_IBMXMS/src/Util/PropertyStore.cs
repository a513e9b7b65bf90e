namespace IBM.XMS.Util
{
  /// <summary>
  /// Provides lookup of configuration property values.
  /// </summary>
  public class PropertyStore
  {
    public static string GetStringProperty(string name)
    {
      // Every name gives an empty string; the name is not read.
      return string.Empty;
    }

    public static bool GetBooleanProperty(string name)
    {
      // Every name gives true; the name is not read.
      return true;
    }
  }
}
