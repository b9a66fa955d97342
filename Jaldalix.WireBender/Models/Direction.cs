/*
 * Rotation direction for a move; sensor parsing yields only Cw or Ccw.
 */
namespace Jaldalix.WireBender.Models
{
    public enum Direction {Cw, Ccw, NotSpecified}
}
