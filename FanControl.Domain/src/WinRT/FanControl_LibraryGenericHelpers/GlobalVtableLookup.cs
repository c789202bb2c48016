/*
 * Registers two lookups with the WinRT ComWrappersSupport layer when the module loads. Both
 * lookups match a runtime type's ToString() text against the same fourteen List,
 * ReadOnlyCollection and array types. For a match, one lookup returns interface entries for the
 * non-generic IList and IEnumerable projections. The other returns the runtime class name
 * Microsoft.UI.Xaml.Interop.IBindableVector, so those collections surface as bindable vectors. Any
 * other type gets null from both.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static System.Runtime.InteropServices.ComWrappers;
using ABI.System.Collections;
using FanControl.Domain.BackendProviders.NVApiWrapper;
using FanControl.Domain;
using FanControl.Serializable;
using LibreHardwareMonitor.Hardware;
using FanControl.Plugins;

namespace WinRT.FanControl_LibraryGenericHelpers;

internal static class GlobalVtableLookup
{
    /// <summary>
    /// ModuleInitializer runs this before other code in the module is used, so both lookups are
    /// registered before any object passes through ComWrappersSupport.
    /// </summary>
    [ModuleInitializer]
    internal static void InitializeGlobalVtableLookup()
    {
        ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
        ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
    }

    private static ComInterfaceEntry[] LookupVtableEntries(Type type)
    {
        // Type.ToString() writes generics as List`1[Element.FullName] and arrays as Element[].
        // Renaming or moving an element type's namespace changes this text and silently stops the
        // match.
        var typeFullName = type.ToString();
        if ((typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[FanControl.Serializable.IFanCurveId]") ||
            (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[FanControl.Domain.BackendProviders.NVApiWrapper.INvAPIBackendSensor]") ||
            (typeFullName == "System.Collections.Generic.List`1[FanControl.Serializable.IControlConfig]") ||
            (typeFullName == "System.Collections.Generic.List`1[LibreHardwareMonitor.Hardware.ISensor]") ||
            (typeFullName == "System.Collections.Generic.List`1[FanControl.Serializable.ISensorConfig]") ||
            (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[FanControl.Serializable.IControlConfig]") ||
            (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[LibreHardwareMonitor.Hardware.ISensor]") ||
            (typeFullName == "System.Collections.Generic.List`1[FanControl.Domain.IBackendControlSensor]") ||
            (typeFullName == "System.Collections.Generic.List`1[FanControl.Domain.BackendProviders.NVApiWrapper.INvAPIBackendSensor]") ||
            (typeFullName == "FanControl.Plugins.IPlugin[]") ||
            (typeFullName == "LibreHardwareMonitor.Hardware.IHardware[]") ||
            (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[FanControl.Domain.IBackendControlSensor]") ||
            (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[FanControl.Serializable.ISensorConfig]") ||
            (typeFullName == "System.Collections.Generic.List`1[FanControl.Serializable.IFanCurveId]"))
        {
            // Both entries point at the non-generic IList and IEnumerable vtables, so each listed
            // collection is reached through the untyped list interfaces whatever its element type.
            return new ComInterfaceEntry[]
            {
                new ComInterfaceEntry { IID = ABI.System.Collections.IListMethods.IID, Vtable = ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr },
                new ComInterfaceEntry { IID = ABI.System.Collections.IEnumerableMethods.IID, Vtable = ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr },
            };
        }

        // Null marks the type as not handled by this lookup.
        return null;
    }

    private static string LookupRuntimeClassName(Type type)
    {
        var typeFullName = type.ToString();
        // This list must stay identical to the one in LookupVtableEntries. A type found in only
        // one list would get a class name without matching interface entries, or entries without a
        // class name.
        if ((typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[FanControl.Serializable.IFanCurveId]") ||
            (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[FanControl.Domain.BackendProviders.NVApiWrapper.INvAPIBackendSensor]") ||
            (typeFullName == "System.Collections.Generic.List`1[FanControl.Serializable.IControlConfig]") ||
            (typeFullName == "System.Collections.Generic.List`1[LibreHardwareMonitor.Hardware.ISensor]") ||
            (typeFullName == "System.Collections.Generic.List`1[FanControl.Serializable.ISensorConfig]") ||
            (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[FanControl.Serializable.IControlConfig]") ||
            (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[LibreHardwareMonitor.Hardware.ISensor]") ||
            (typeFullName == "System.Collections.Generic.List`1[FanControl.Domain.IBackendControlSensor]") ||
            (typeFullName == "System.Collections.Generic.List`1[FanControl.Domain.BackendProviders.NVApiWrapper.INvAPIBackendSensor]") ||
            (typeFullName == "FanControl.Plugins.IPlugin[]") ||
            (typeFullName == "LibreHardwareMonitor.Hardware.IHardware[]") ||
            (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[FanControl.Domain.IBackendControlSensor]") ||
            (typeFullName == "System.Collections.ObjectModel.ReadOnlyCollection`1[FanControl.Serializable.ISensorConfig]") ||
            (typeFullName == "System.Collections.Generic.List`1[FanControl.Serializable.IFanCurveId]"))
        {
            return "Microsoft.UI.Xaml.Interop.IBindableVector";
        }

        return null;
    }
}
