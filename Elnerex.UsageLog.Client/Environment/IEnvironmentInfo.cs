/*
 * Describes the machine and the host application's windows, toolbars, ribbons and panes as a COM
 * interface. Logger.LogEnvironment reads it by reflection and writes each non-null property as an
 * element named after that property.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// With IUnknown binding, members are vtable slots in declaration order, so reordering them
    /// breaks compiled COM callers.
    /// </summary>
    [Guid("ECD1FAE9-70B8-4fe9-A63B-CAB3CAD4731A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnvironmentInfo
    {
        OperatingSystemInfo OperatingSystem { get; set; }
        PhysicalMemoryInfo PhysicalMemory { get; set; }
        HardDiskInfo HardDisk { get; set; }
        VideoInfo Video { get; set; }

        MindManagerInfo MindManager { get; set; }
        WindowInfo MindManagerWindow { get; set; }
        WindowInfo WorkspaceManagerWindow {get; set; }

        QatInfo MindManagerQat { get; set; }
        QatInfo WorkspaceManagerQat { get; set; }

        RibbonInfo MindManagerRibbon { get; set; }
        RibbonInfo WorkspaceManagerRibbon { get; set; }

        PanAndZoomInfo PanAndZoom { get; set; }
        TaskPaneInfo TaskPane { get; set; }
    }
}
