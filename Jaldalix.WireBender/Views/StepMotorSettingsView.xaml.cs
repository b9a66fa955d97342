/*
 * Code-behind whose constructor does nothing but load its XAML markup.
 */
namespace Jaldalix.WireBender.Views
{
	public partial class StepMotorSettingsView
	{
		public StepMotorSettingsView()
		{
			InitializeComponent();
		}
	}
}
