using System.Windows;

namespace Jaldalix.WireBender
{
	/// <summary>
	/// Started by the AppBootstrapper in the resources of App.xaml, which shows MainView.
	/// </summary>
	public partial class App : Application
	{
	}
}
