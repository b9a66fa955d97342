using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace OsmControl
{
    /// <summary>
    /// The serial ports of this machine.
    /// </summary>
    public class SerialPortControl
    {
        public List<string> FindCom()
        {
            return SerialPort.GetPortNames().ToList();
        }
    }
}
