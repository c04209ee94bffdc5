/*
 * Declares a kernel32 wait import and three parameterless delegate types, one generic, for passing
 * actions as values.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Resources;

namespace MiraTia.Utils {
    internal static class NativeMethods {
        /// <summary>
        /// The timeout is in milliseconds.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern Int32 WaitForSingleObject(SafeHandle handle, Int32 timeout);
    }

    public delegate void ComAction();
    public delegate T ComAction<T>();
    public delegate void ReinitAction();
}
