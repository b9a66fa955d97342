/*
 * Configuration for one device: the bus address its controller uses and its motor settings, which
 * the constructor creates so they start non-null.
 */
namespace Jaldalix.WireBender.Models
{
  public class DeviceSettings
  {
    public string ModelName { get; set; }
    public byte Address { get; set; }
    public StepMotorSettings MotorSettings { get; set; }

    public DeviceSettings()
    {
      MotorSettings = new StepMotorSettings();
    }
  }
}
