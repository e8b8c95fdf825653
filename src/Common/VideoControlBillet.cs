/*
 * Bundles a control handle, a window handle and an SDK facade; disposing the bundle disposes the
 * facade when one is set.
 */
using TallaRen.MilestonePlugin.Sdk;
using System;

namespace TallaRen.MilestonePlugin.Common {
    internal sealed class VideoControlBillet : IDisposable {
        public IntPtr ControlHandle { get; set; }
        public MilestoneSdkFacade SdkFacade { get; set; }
        public IntPtr WindowHandle { get; set; }
        public void Dispose() {
            SdkFacade?.Dispose();
        }
    }
}
