/*
 * Gathers one snapshot of the environment as settable parts, each a separate COM-visible object,
 * so a caller fills in only the parts it collected. ClassInterfaceType.None generates no class
 * interface, so COM clients reach the members through the interfaces the class implements, here
 * IEnvironmentInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// The environment that ILogger.LogEnvironment records; a part left null is not written.
    /// </summary>
    [ComVisible(true)]
    [Guid("C81F4B26-9D3E-4A07-B5E8-0F2A6D93C174")]
    [ClassInterface(ClassInterfaceType.None)]
    public class EnvironmentInfo : IEnvironmentInfo
    {
        public OperatingSystemInfo OperatingSystem { get; set; }
        public PhysicalMemoryInfo PhysicalMemory { get; set; }
        public HardDiskInfo HardDisk { get; set; }
        public VideoInfo Video { get; set; }

        public MindManagerInfo MindManager { get; set; }
        /// <summary>
        /// Both windows share WindowInfo; the QAT and ribbon pairs below likewise share a type.
        /// </summary>
        public WindowInfo MindManagerWindow { get; set; }
        public WindowInfo WorkspaceManagerWindow { get; set; }

        public QatInfo MindManagerQat { get; set; }
        public QatInfo WorkspaceManagerQat { get; set; }

        public RibbonInfo MindManagerRibbon { get; set; }
        public RibbonInfo WorkspaceManagerRibbon { get; set; }

        public PanAndZoomInfo PanAndZoom { get; set; }
        public TaskPaneInfo TaskPane { get; set; }
    }
}
