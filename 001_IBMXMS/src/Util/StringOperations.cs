using System.Text;

namespace IBM.XMS.Util
{
  /// <summary>
  /// A collection of string operations
  /// </summary>
  public class StringOperations
  {
    #region "Escape a character string"
    public static string EscapeString(string beans)
    {
      StringBuilder sb = new StringBuilder();

      char c = '0';
      string s = null;
      if(beans == null)
        return "";
      foreach (char ch in beans.ToCharArray()) {
        c = ch;
        switch (c) {
          case '\"':
          case ':':
          case ';':
          case '\\':
            s = "0000" + ((int) c).ToString("x");
            sb.Append("\\u" + s.Substring(s.Length - 4));
            break;

          default:
            // Control characters and everything outside printable ASCII are escaped; each UTF-16
            // unit is escaped on its own, so surrogate pairs become two escapes.
            if (c < 32 || c > 126) {
              s = "0000" + ((int) c).ToString("x");
              sb.Append("\\u" + s.Substring(s.Length - 4));
            } else
              sb.Append(c);
            break;
        }
      }
      return sb.ToString();
    }
    #endregion
  }
}
