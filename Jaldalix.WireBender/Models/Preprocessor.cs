/*
 * Prepares program text for parsing in three steps: it strips comments, substitutes numeric
 * #defines, then collapses runs of spaces and tabs. Because comments go first, a definition inside
 * a comment is removed and never applied.
 */
using System.Text.RegularExpressions;

namespace Jaldalix.WireBender.Models
{
  public class Preprocessor
  {
    public void Run(ref string code)
    {
      RemoveComment(ref code);
      ReplaceDefines(ref code);
      RemoveWhitespace(ref code);
    }

    private void ReplaceDefines(ref string code)
    {
      var matches = Regex.Matches(code, "[#][\\d]+[=][-]?[\\d]+");
      RemoveRegExpMatch(ref code, "[#][\\d]+[=][-]?[\\d]+");
      foreach (var match in matches)
      {
        var matchString = match.ToString();
        var key = Regex.Match(matchString, "[#][\\d]+").Value;
        var value = Regex.Match(matchString, "[=][-]?[\\d]+").Value.Replace("=", string.Empty);
        // The lookahead keeps #1 from matching inside #12. For "#1=250" followed by "MOVE #1", the
        // definition becomes a space and the line becomes "MOVE 250". If a key is defined twice,
        // the first replacement leaves no occurrences behind, so the first value wins.
        code = Regex.Replace(code, key + "(?![\\d])", value);
      }
    }

    private void RemoveWhitespace(ref string code)
    {
      code = Regex.Replace(code, "[ \\t]+", " ");
    }

    private void RemoveComment(ref string code)
    {
      // Two or more slashes or backslashes start a comment, which runs to the end of the line.
      var regExp = "[\\\\/]{2,}[^" + System.Environment.NewLine + "]*";
      code = Regex.Replace(code, regExp, string.Empty);
    }

    private void RemoveRegExpMatch(ref string code, string regExp)
    {
      code = Regex.Replace(code, regExp, " ");
    }
  }
}
