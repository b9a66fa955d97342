/*
 * Treats the first controller from the builder whose DeviceId is below 80 as the output
 * controller. It re-raises the builder's list updates as OutputControllerUpdated so callers know
 * to ask again.
 */
using System;
using System.Linq;
using Jaldalix.StepMotors.HardwareControllers;
using Jaldalix.OxLogger;

namespace Jaldalix.StepMotors.Factories
{
    public class OutputControllerFactory : IOutputControllerFactory
    {
        private readonly IControllerBuilder _controllerBuilder;

        public event EventHandler OutputControllerUpdated;

        public OutputControllerFactory(IControllerBuilder controllerBuilder)
        {
            _controllerBuilder = controllerBuilder;

            _controllerBuilder.ControllersListUpdated +=
                (s, e) =>
                {
                    OnOutputControllerUpdated(e);
                };
        }

        /// <summary>
        /// For an OsmController, reading DeviceId can query the device, and a controller whose read
        /// fails reports 0 and so passes the filter. Returns null when no controller qualifies,
        /// including when the list is empty.
        /// </summary>
        public IOutputController GetOutputController()
        {
            try
            {
                return
                    _controllerBuilder.GetControllers().First(c => c.DeviceId < 80);
            }
            catch (InvalidOperationException)
            {
                Log.Write("No OutputController found", this);
                return null;
            }
        }

        private void OnOutputControllerUpdated(EventArgs e)
        {
            var handler = OutputControllerUpdated;
            if (handler != null)
            {
                handler.Invoke(this, e);
            }
        }
    }
}
