/*
 * Snapshot of operating system, machine and runtime facts, read once when the shared Instance is
 * created and never refreshed afterwards.
 */
using System;

namespace POS.Core.Controls
{
    /// <summary>
    /// 系统信息（操作日志附带）
    /// </summary>
    public class SysProp
    {
        public static SysProp Instance { get; } = new SysProp();

        public string OSVersion { get; } = Environment.OSVersion.ToString();
        public string MachineName { get; } = Environment.MachineName;
        public int ProcessorCount { get; } = Environment.ProcessorCount;
        public bool Is64BitOperatingSystem { get; } = Environment.Is64BitOperatingSystem;
        public string ClrVersion { get; } = Environment.Version.ToString();
    }
}
