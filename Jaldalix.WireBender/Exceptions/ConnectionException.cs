/*
 * Exception for a device connection failure that carries the device's id, which is empty by
 * default.
 */
using System;

namespace Jaldalix.WireBender.Exceptions
{
    class ConnectionException : ApplicationException
    {
        public string DeviceId { get; set; }

        public ConnectionException(string message = "Connection error", string deviceId = "") : base(message)
        {
            DeviceId = deviceId;
        }
    }
}
