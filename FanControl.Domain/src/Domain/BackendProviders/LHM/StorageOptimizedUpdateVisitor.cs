namespace FanControl.Domain.BackendProviders.LHM;

using LibreHardwareMonitor.Hardware;
using System.Runtime.CompilerServices;

public class StorageOptimizedUpdateVisitor : IVisitor
{
    private int _updateCount;

    private int _genericHardDiskUpdateSkipCount = 60;
    // Initialize the visitor to count the updates
    public StorageOptimizedUpdateVisitor()
    {
        _updateCount = 0;
    }

    // Visit the computer and update _updateCount
    public void VisitComputer(IComputer computer)
    {
        try
        {
            // Update all hardware
            computer.Traverse(this);
        }
        finally
        {
            _updateCount++;
            // The counter runs 0..60 and wraps, so disks refresh on one pass in 61; it advances in
            // finally so a throwing traversal still moves the cycle.
            if (_updateCount > _genericHardDiskUpdateSkipCount)
            {
                _updateCount = 0;
            }
        }
    }

    // Update the device only if it's not a generic hard disk,
    // or _updateCount is 0
    public void VisitHardware(IHardware hardware)
    {
        // Update only if it's not a generic hard disk or _updateCount is 0
        if (IsGenericHardDisk(hardware))
        {
            // Zero marks the first pass and every 61st after, so a newly created visitor reads
            // disks immediately.
            if (_updateCount == 0)
            {
                hardware.Update();
            }
        }
        else
        {
            hardware.Update();
        }

        // Sub-devices are visited even when a skipped disk was not updated, so the skip never
        // hides their readings.
        foreach (IHardware subHardware in hardware.SubHardware)
        {
            subHardware.Accept(this);
        }
    }

    // Ask the compiler to inline the function
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    // Check if the hardware is a generic hard disk
    // by the hardware type and identifier
    private static bool IsGenericHardDisk(IHardware hardware)
    {
        // Only storage whose identifier starts with "/hdd" is throttled; other storage refreshes
        // every pass.
        return hardware.HardwareType == HardwareType.Storage && 
           hardware.Identifier.ToString().StartsWith("/hdd");
    }

    public void VisitParameter(IParameter parameter) { }

    public void VisitSensor(ISensor sensor) { }
}
