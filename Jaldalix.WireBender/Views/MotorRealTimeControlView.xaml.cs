/*
 * Code-behind whose constructor only loads the view's XAML markup.
 */
namespace Jaldalix.WireBender.Views
{
	public partial class MotorRealTimeControlView
	{
		public MotorRealTimeControlView()
		{
			InitializeComponent();
		}
	}
}
