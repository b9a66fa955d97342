/*
 * Per-motor values read by StepMotor: current and micro step at initialization, default frequency
 * and acceleration for default speed, and the ratios that scale ramp start and end frequencies.
 */
namespace Jaldalix.WireBender.Models
{
  public class StepMotorSettings
  {
    public ushort Current { get; set; }
    public string MotorModelName { get; set; }
    public double StartFrequencyRatio { get; set; }
    public double EndFrequencyRatio { get; set; }
    public byte MicroStep { get; set; }
    public ushort DefaultFrequency { get; set; }
    public ushort Acceleration { get; set; }
    public ushort MaxFrequency { get; set; }
  }
}
