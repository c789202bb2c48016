/*
 * Refreshes a computer's hardware tree while skipping storage devices.
 */
using LibreHardwareMonitor.Hardware;

namespace FanControl.Domain
{
    public class NoStorageUpdateVisitor : IVisitor
    {
        public void VisitComputer(IComputer computer)
        {
            computer.Traverse(this);
        }

        public void VisitHardware(IHardware hardware)
        {
            // Returning before Update also skips this node's sub-hardware, so nothing beneath a
            // storage device is refreshed.
            if (hardware.HardwareType == HardwareType.Storage)
            {
                return;
            }

            hardware.Update();

            foreach (var subHardware in hardware.SubHardware)
            {
                subHardware.Accept(this);
            }
        }

        public void VisitParameter(IParameter parameter)
        {
        }

        public void VisitSensor(ISensor sensor)
        {
        }
    }
}
