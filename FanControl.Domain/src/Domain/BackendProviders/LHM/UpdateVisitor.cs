/*
 * Refreshes hardware readings. VisitComputer traverses the computer, and each hardware node calls
 * Update before recursing into its sub-hardware; sensors and parameters need no work.
 */
using LibreHardwareMonitor.Hardware;

namespace FanControl.Domain.BackendProviders.LHM
{
    public class UpdateVisitor : IVisitor
    {
        public void VisitComputer(IComputer computer)
        {
            computer.Traverse(this);
        }
        public void VisitHardware(IHardware hardware)
        {
            hardware.Update();
            foreach (IHardware subHardware in hardware.SubHardware) subHardware.Accept(this);
        }
        public void VisitSensor(ISensor sensor) { }
        public void VisitParameter(IParameter parameter) { }
    }
}
