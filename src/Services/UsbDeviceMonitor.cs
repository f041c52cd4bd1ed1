using System;
using System.Windows;
using System.Windows.Interop;

namespace NorviVik.Services
{
    /// <summary>
    /// Monitors USB device plug/unplug events via Windows WM_DEVICECHANGE messages.
    ///
    /// Fires DeviceArrival when a USB device is physically attached, allowing the
    /// caller to immediately re-check hardware availability instead of waiting for
    /// the next background poll tick.
    /// </summary>
    public sealed class UsbDeviceMonitor : IDisposable
    {
        // -----------------------------------------------------------------
        // P/Invoke declarations (user32.dll)
        // -----------------------------------------------------------------

        [System.Runtime.InteropServices.StructLayout(
            System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private struct DevBroadcastDeviceInterface
        {
            /// <summary>
            /// Size must hold the marshalled size of the whole struct. It is filled in after the
            /// other fields are set.
            /// </summary>
            public int Size;
            public int DeviceType;
            public int Reserved;

            /// <summary>GUID of the device interface class to monitor.</summary>
            public System.Guid ClassGuid;

            /// <summary>Device path name.  Empty when registered.</summary>
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.ByValTStr,
                SizeConst = 255)]
            public string Name;
        }

        /// <summary>
        /// SetLastError lets GetLastWin32Error report why registration failed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern System.IntPtr RegisterDeviceNotification(
            System.IntPtr recipient,
            System.IntPtr notificationFilter,
            int flags);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(
            System.IntPtr handle);

        // -----------------------------------------------------------------
        // Constants
        // -----------------------------------------------------------------

        private const int WmDeviceChange = 0x0219;

        /// <summary>WM_DEVICECHANGE wParam: new device attached and ready.</summary>
        private const int DbtDeviceArrival = 0x8000;

        /// <summary>WM_DEVICECHANGE wParam: device removed from the system.</summary>
        private const int DbtDeviceRemoveComplete = 0x8004;

        /// <summary>
        /// DEVICE_NOTIFY_WINDOW_HANDLE — instructs Windows to deliver WM_DEVICECHANGE
        /// to the window whose HWND is passed as 'recipient'.
        /// </summary>
        private const int DeviceNotifyWindowHandle = 0;

        /// <summary>DBT_DEVTYP_DEVICEINTERFACE — notification filter is a device interface struct.</summary>
        private const int DbtDevtypDeviceInterface = 0x00000005;

        /// <summary>
        /// GUID_DEVINTERFACE_USB_DEVICE — catches any USB device interface arrival/removal.
        /// </summary>
        private static readonly Guid UsbDeviceInterfaceGuid =
            new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        // -----------------------------------------------------------------
        // State
        // -----------------------------------------------------------------

        private System.IntPtr _notificationHandle = System.IntPtr.Zero;
        private System.Windows.Interop.HwndSource? _hwndSource;
        private bool _disposed;

        // -----------------------------------------------------------------
        // Events
        // -----------------------------------------------------------------

        /// <summary>
        /// Raised on the UI thread when a USB device is physically connected.
        /// Callers should respond by triggering an immediate hardware availability check.
        /// </summary>
        public event EventHandler? DeviceArrival;

        /// <summary>Raised on the UI thread when a USB device is removed.</summary>
        public event EventHandler? DeviceRemoval;

        // -----------------------------------------------------------------
        // Public API
        // -----------------------------------------------------------------

        /// <summary>
        /// Registers the window for USB device notifications and installs the
        /// WM_DEVICECHANGE hook.
        /// </summary>
        /// <param name="window">The WPF window whose handle receives notifications.</param>
        public void Start(Window window)
        {
            // Start after Dispose does nothing.
            if (_disposed) return;

            var interopHelper = new WindowInteropHelper(window);
            System.IntPtr handle = interopHelper.Handle;

            // The handle is zero until the window's source exists. Nothing is hooked or registered
            // in that case.
            if (handle == IntPtr.Zero) return; // Window not yet realised; caller should retry after Loaded

            _hwndSource = HwndSource.FromHwnd(handle);
            // The hook is installed before registration so no notification arrives unhooked. If
            // FromHwnd returns null there is no hook, but registration still runs.
            _hwndSource?.AddHook(WndProc);

            var filter = new DevBroadcastDeviceInterface
            {
                DeviceType = DbtDevtypDeviceInterface,
                ClassGuid = UsbDeviceInterfaceGuid,
                Reserved = 0,
                Name = string.Empty
            };
            filter.Size = System.Runtime.InteropServices.Marshal.SizeOf(filter);

            // The unmanaged copy exists only for the registration call. The finally frees it
            // whether or not registration succeeds.
            var filterPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                System.Runtime.InteropServices.Marshal.SizeOf(filter));
            try
            {
                // false because the freshly allocated block holds no earlier structure to release.
                System.Runtime.InteropServices.Marshal.StructureToPtr(filter, filterPtr, false);
                _notificationHandle = RegisterDeviceNotification(
                    handle,
                    filterPtr,
                    DeviceNotifyWindowHandle);

                if (_notificationHandle == IntPtr.Zero)
                {
                    // A failed registration is logged, not thrown. Wait blocks the caller until
                    // the log call completes.
                    LoggerService.Instance.WarningAsync("UsbDeviceMonitor",
                        $"Device notification registration failed. Error code: {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}").Wait();
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(filterPtr);
            }
        }

        // -----------------------------------------------------------------
        // Window message handler
        // -----------------------------------------------------------------

        private System.IntPtr WndProc(
            System.IntPtr hwnd,
            int msg,
            System.IntPtr wParam,
            System.IntPtr lParam,
            ref bool handled)
        {
            if (msg == WmDeviceChange)
            {
                // Other wParam codes are ignored.
                switch (wParam.ToInt32())
                {
                    case DbtDeviceArrival:
                        DeviceArrival?.Invoke(this, EventArgs.Empty);
                        break;

                    case DbtDeviceRemoveComplete:
                        DeviceRemoval?.Invoke(this, EventArgs.Empty);
                        break;
                }
            }

            // handled stays false and zero is returned, so the window and other hooks still see
            // every message.
            return IntPtr.Zero;
        }

        // -----------------------------------------------------------------
        // IDisposable
        // -----------------------------------------------------------------

        public void Dispose()
        {
            if (_disposed) return;
            // Set first so a second Dispose returns at once.
            _disposed = true;

            if (_notificationHandle != IntPtr.Zero)
            {
                // Unregister the notification before removing the hook.
                UnregisterDeviceNotification(_notificationHandle);
                _notificationHandle = IntPtr.Zero;
            }

            if (_hwndSource != null)
            {
                _hwndSource.RemoveHook(WndProc);
                _hwndSource = null;
            }
        }
    }
}
