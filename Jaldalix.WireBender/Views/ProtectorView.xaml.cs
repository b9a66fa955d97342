/*
 * Code-behind whose constructor only loads this view's XAML markup.
 */
namespace Jaldalix.WireBender.Views
{
	public partial class ProtectorView
	{
		public ProtectorView()
		{
			InitializeComponent();
		}
	}
}
