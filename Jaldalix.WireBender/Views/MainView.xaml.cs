/*
 * Sets up the main ribbon window and gives its code box a highlighter registered under a shared
 * key. It keeps the log output scrolled to the end and resizes the code box's text when the
 * font-size control changes.
 */
using System.Windows.Controls;
using AurelienRibon.Ui.SyntaxHighlightBox;
using Fluent;

namespace Jaldalix.WireBender.Views
{
	/// <summary>
	/// Interaction logic for MainView.xaml
	/// </summary>
	public partial class MainView : RibbonWindow
	{
		public MainView()
		{
			InitializeComponent();
			HighlighterManager.Instance.Highlighters["WBCODE"] = new WbCodeHighlighter();
			CodeBox.CurrentHighlighter = HighlighterManager.Instance.Highlighters["WBCODE"];
		}

		private void LogOutputTextChanged(object sender, TextChangedEventArgs e)
		{
			((TextBox)sender).ScrollToEnd();
		}

		private void FontSizeValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			// Guards against the handler running while CodeBox is still unset.
			if (CodeBox != null)
			{
				// The cast drops any fraction, so 12.7 gives 12, and the line height then becomes
				// 12 plus 10, which is 22.
				CodeBox.FontSize = (int)e.NewValue;
				CodeBox.Text = CodeBox.Text + " ";
				CodeBox.LineHeight = CodeBox.FontSize + 10;
			}
		}
	}
}
