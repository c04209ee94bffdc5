/*
 * Wraps a handle to a native zip context. The constructor creates the handle. The setters pass the
 * name, temp folder, files, encryption, password, compression and in-use option into it. Zip runs
 * with a window handle, and ResultsNag also uses that context. Each native call goes to a 32- or
 * 64-bit entry point chosen by Is32Bit at the moment of the call. Dispose or the finalizer
 * destroys the context and zeroes the field.
 */
using System;

namespace MiraTia.API {
    public enum Compression { 
        BEST = -1,
        DEFLATE = 8
    };

    /// <summary>
    /// Each method is a distinct bit, with CRYPT_NONE as 0.
    /// </summary>
    [Flags]
    public enum Encryption { 
        CRYPT_NONE = 0, 
        CRYPT_CLASSIC = 1, 
        CRYPT_AES128 = 2, 
        CRYPT_AES256 = 4  
    };

    public sealed class Zipping : IDisposable {
        /// <summary>
        /// Non-zero from construction until the context is destroyed, then IntPtr.Zero.
        /// </summary>
        private IntPtr context;

        /// <summary>
        /// These static helpers all follow one pattern: test Is32Bit on each call and forward to
        /// the matching 32- or 64-bit native function.
        /// </summary>
        private static IntPtr CreateZipContext() {
            if (NativeMethods.Is32Bit()) {
                return NativeMethods.CreateZipContext32();
            } else {
                return NativeMethods.CreateZipContext64();
            }
        }

        private static void DestroyZipContext(IntPtr context) {
            if (NativeMethods.Is32Bit()) {
                NativeMethods.DestroyZipContext32(context);
            } else {
                NativeMethods.DestroyZipContext64(context);
            }
        }

        private static void SetZipName(IntPtr context, String name) {
            if (NativeMethods.Is32Bit()) {
                NativeMethods.SetZipName32(context, name);
            } else {
                NativeMethods.SetZipName64(context, name);
            }
        }

        private static void SetTempFolder(IntPtr context, String folder) {
            if (NativeMethods.Is32Bit()) {
                NativeMethods.SetTempFolder32(context, folder);
            } else {
                NativeMethods.SetTempFolder64(context, folder);
            }
        }

        private static void AddFile(IntPtr context, String name) {
            if (NativeMethods.Is32Bit()) {
                NativeMethods.AddFile32(context, name);
            } else {
                NativeMethods.AddFile64(context, name);
            }
        }

        private static void SetEncrypt(IntPtr context, Encryption method) {
            if (NativeMethods.Is32Bit()) {
                NativeMethods.SetEncrypt32(context, method);
            } else {
                NativeMethods.SetEncrypt64(context, method);
            }
        }

        private static void SetPassword(IntPtr context, String password) {
            if (NativeMethods.Is32Bit()) {
                NativeMethods.SetPassword32(context, password);
            } else {
                NativeMethods.SetPassword64(context, password);
            }
        }

        private static void SetCompression(IntPtr context, Compression method) {
            if (NativeMethods.Is32Bit()) {
                NativeMethods.SetCompression32(context, method);
            } else {
                NativeMethods.SetCompression64(context, method);
            }
        }

        private static void SetIgnoreInUse(IntPtr context, bool value) {
            if (NativeMethods.Is32Bit()) {
                NativeMethods.SetIgnoreInUse32(context, value);
            } else {
                NativeMethods.SetIgnoreInUse64(context, value);
            }
        }

        private static int Zip(IntPtr windowHandle, IntPtr context) {
            if (NativeMethods.Is32Bit()) {
                return NativeMethods.Zip32(windowHandle, context);
            } else {
                return NativeMethods.Zip64(windowHandle, context);
            }
        }

        private static bool ResultsNag(IntPtr windowHandle, IntPtr context) {
            if (NativeMethods.Is32Bit()) {
                return NativeMethods.ResultsNag32(windowHandle, context);
            } else {
                return NativeMethods.ResultsNag64(windowHandle, context);
            }
        }

        /// <summary>
        /// A zero handle from the native call raises OutOfMemoryException, so a constructed
        /// instance always starts with a live context.
        /// </summary>
        public Zipping() {
            context = CreateZipContext();
            if (context == IntPtr.Zero) {
                throw new OutOfMemoryException("CreateZipContext failed");
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~Zipping() {
            Dispose(false);
        }

        /// <summary>
        /// Both paths do the same work; zeroing the field after DestroyZipContext makes any later
        /// call a no-op, so the context is destroyed at most once.
        /// </summary>
        private void Dispose(bool disposing) {
            if (context != IntPtr.Zero) {
                DestroyZipContext(context);
                context = IntPtr.Zero;
            }
        }

        public void Dispose() {
            Dispose(true);
            // Keeps the finalizer from running after the context is already released.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The public setters pass the instance's context to the private static overloads of the
        /// same name, which the two-argument form selects.
        /// </summary>
        public void SetZipName(String name) {
            SetZipName(context, name);
        }

        public void SetTempFolder(String folder) {
            SetTempFolder(context, folder);
        }

        public void AddFile(String file) {
            AddFile(context, file);
        }

        public void SetEncrypt(Encryption method) {
            SetEncrypt(context, method);
        }

        public void SetPassword(String password) {
            SetPassword(context, password);
        }

        public void SetCompression(Compression method) {
            SetCompression(context, method);
        }

        public void SetIgnoreInUse(bool ignore) {
            SetIgnoreInUse(context, ignore);
        }
        /// <summary>
        /// The native result 0 means success, and any other code becomes false, so the specific
        /// code does not reach the caller.
        /// </summary>
        public bool Zip(IntPtr windowHandle) {
            return (Zip(windowHandle, context) == 0);
        }

        /// <summary>
        /// Passes the native bool back unchanged, using the same context as Zip.
        /// </summary>
        public bool ResultsNag(IntPtr windowHandle) {
            return ResultsNag(windowHandle, context);
        }
    }
}
