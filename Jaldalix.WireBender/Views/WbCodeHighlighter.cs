using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Media;
using AurelienRibon.Ui.SyntaxHighlightBox;

namespace Jaldalix.WireBender.Views
{
	/// <summary>
	/// The "WBCODE" highlighter of the program editor: colours motor moves, the command keys,
	/// defines and comments of the WireBender language, the later rules over the earlier.
	/// </summary>
	public class WbCodeHighlighter : IHighlighter
	{
		private static readonly KeyValuePair<Regex, Brush>[] Rules =
		{
			new KeyValuePair<Regex, Brush>(new Regex("\\b[a-z]:-?(in1|in2|#?\\d+)"), Brushes.Blue),
			new KeyValuePair<Regex, Brush>(new Regex("(\\b(tm|sd|ac|dc|ps):|<)[#\\d,.]+"), Brushes.DarkOrange),
			new KeyValuePair<Regex, Brush>(new Regex("#\\d+(=-?\\d+)?"), Brushes.Purple),
			new KeyValuePair<Regex, Brush>(new Regex("[\\\\/]{2,}.*"), Brushes.Green)
		};

		public int Highlight(FormattedText text, int previousBlockCode)
		{
			foreach (var rule in Rules)
			{
				foreach (Match match in rule.Key.Matches(text.Text))
				{
					text.SetForegroundBrush(rule.Value, match.Index, match.Length);
				}
			}
			// No rule spans lines, so no block code is handed on.
			return -1;
		}
	}
}
