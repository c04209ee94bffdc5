/*
 * Wraps a native extension-manager library in a static C# API that picks the 32-bit or 64-bit DLL
 * at each call from the process pointer size. Init must run first: it creates the native manager
 * and keeps its pointer in a static field that most public methods pass on to native code, and
 * Deinit later releases it. Each wrapper tests IntPtr.Size and forwards its arguments to the
 * matching import, turning native string pointers into managed strings or filling caller-supplied
 * StringBuilder buffers. Login and GetShareLink can raise provider UI, so on STA threads they
 * install a Windows Forms synchronization context for the call and restore the earlier one before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading;
using System.Security;
using System.Xml.Schema;

namespace MiraTia.API
{
    /// <summary>
    /// Static and never instantiated, so its one piece of state, the manager pointer, is shared by
    /// every caller in the process; Init and Deinit therefore affect all users at once.
    /// </summary>
    public static class WXFLibApi
    {
        /// <summary>
        /// Capacity of the file-name buffer GetShareLink hands to GetSharedURI; no length is passed
        /// with that buffer, so this capacity is the only size the buffer gets.
        /// </summary>
        private const int MAX_FNAME_LEN = 257;
        /// <summary>
        /// Capacity of the share-link buffer GetShareLink hands to GetSharedURI, sized and passed
        /// the same way as the file-name buffer.
        /// </summary>
        private const int MAX_URI_LEN = 301;

        //others
        private static IntPtr manager; // the WxfExtensionsManager


        //NOTE: this file contains all the native ElviNix library interface code.

        //when caller send one HWND or IntPtr, it always means they just want a modal dialog.

        public static void Init(string registryProduct)
        {
            // The manager object must exist before it can be initialized, so it is created first
            // and its pointer is kept in the static field until Deinit deletes it. A second Init
            // call replaces the stored pointer with a new one.
            manager = CreateWzExtensionsManager();
            // The root key is wrapped in unchecked because the hex constant is above int.MaxValue,
            // so the cast gives a negative int, which IntPtr sign-extends in a 64-bit process. The
            // subkey puts registryProduct between a fixed vendor folder and a trailing WXF
            // segment. The uint status InitManager returns is discarded.
            InitManager(manager, new IntPtr(unchecked((int)0x80000001)), "Software\\QuaviNo\\" + registryProduct + "\\WXF");
        }

        /// <summary>
        /// Expects a manager created by Init. The manager is deinitialized before its object is
        /// deleted, because the Deinit call needs a live object and a deleted pointer could not be
        /// used for it.
        /// </summary>
        public static void Deinit()
        {
            DeinitManager(manager);
            DeleteWzExtensionsManager(manager);

        }

        /// <summary>
        /// Each native export is declared twice, once from the 32-bit DLL with a 32 suffix and once
        /// from the 64-bit DLL with a 64 suffix; EntryPoint lets both managed names bind to the
        /// same export. P/Invoke loads a library only on the first call into it, and the wrappers
        /// call one side only, so only the DLL that matches the process bitness is loaded.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// File names are resolved through the normal DLL search path when an import is first
            /// called, so these must match the deployed library files exactly.
            /// </summary>
            private const string WZWXFLIB32 = "WXFManager32.dll";
            private const string WZWXFLIB64 = "WXFManager64.dll";

            /// <summary>
            /// Returns the manager pointer that Init stores and that every manager-taking import
            /// below expects as its first argument.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "CreateWzExtensionsManager")]
            internal static extern IntPtr CreateWzExtensionsManager32();

            [DllImport(WZWXFLIB32, EntryPoint = "DeleteWzExtensionsManager")]
            internal static extern void DeleteWzExtensionsManager32(IntPtr managerPtr);

            /// <summary>
            /// CharSet.Unicode marshals wxfKey as a UTF-16 string; rootKey is a registry root
            /// handle value passed through as a pointer-sized integer.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "Init", CharSet = CharSet.Unicode)]
            internal static extern uint Init32(IntPtr managerPtr, IntPtr rootKey, string wxfKey);


            [DllImport(WZWXFLIB32, EntryPoint = "Deinit")]
            internal static extern void Deinit32(IntPtr managerPtr);

            /// <summary>
            /// MarshalAs I1 reads the native result as a one-byte bool; without it the default
            /// four-byte BOOL marshaling would be used and could misread the value.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "Login", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool Login32([In]IntPtr WXFManager, [In]IntPtr cloudProvider, [In] string profileName, [In] IntPtr owner);

            [DllImport(WZWXFLIB32, EntryPoint = "Logout", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool Logout32([In] IntPtr WXFManager, [In] IntPtr cloudProvider, [In] string profileName, [In] IntPtr owner);


            [DllImport(WZWXFLIB32, EntryPoint = "IsAuthorized", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool IsAuthorized32([In] IntPtr WXFManager, [In] IntPtr cloudProvider, [In] string profileName, [In] IntPtr owner);

            /// <summary>
            /// Takes only the manager, so the state it touches lives inside the manager, shared
            /// with EnumStorageProviders below.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "EnumProvidersReset")]
            internal static extern void EnumProvidersReset32([In] IntPtr WXFManager);

            [DllImport(WZWXFLIB32, EntryPoint = "EnumStorageProviders")]
            internal static extern IntPtr EnumStorageProviders32([In] IntPtr WXFManager);

            [DllImport(WZWXFLIB32, EntryPoint = "SetDefaultStorageProvider")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool SetDefaultStorageProvider32(IntPtr managerPtr, IntPtr cloudSvcPtr);

            [DllImport(WZWXFLIB32, EntryPoint = "GetDefaultStorageProvider")]
            internal static extern IntPtr GetDefaultStorageProvider32(IntPtr managerPtr);

            /// <summary>
            /// Returns a raw pointer to a UTF-16 string; the GetName wrapper converts it and never
            /// frees it.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "GetName")]
            internal static extern IntPtr GetName32([In] IntPtr provider);

            /// <summary>
            /// shortDesc is an output buffer whose capacity travels in shortDescLength by
            /// reference, so the native side can read the capacity and write a value back into the
            /// same int.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "GetShortDescription", CharSet = CharSet.Unicode)]
            internal static extern int GetShortDescription32([In] IntPtr provider, [In] ElviNixProviderCaps spc, [Out] StringBuilder shortDesc, [In, Out] ref int shortDescLength);

            [DllImport(WZWXFLIB32, EntryPoint = "CreateSharedList")]
            internal static extern IntPtr CreateSharedList32(IntPtr cloudSvcPtr);

            [DllImport(WZWXFLIB32, EntryPoint = "GetSharedListFromOpenPicker")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool GetSharedListFromOpenPicker32(IntPtr managerPtr, IntPtr cloudSvcPtr, IntPtr owner, IntPtr sharedListPtr);

            /// <summary>
            /// The provider ID comes back by value as the enum's underlying integer, while fileName
            /// and shareLinks are caller buffers written in place; GetShareLink treats SPID_UNKNOWN
            /// as the end of the list.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "GetSharedURI", CharSet = CharSet.Unicode)]
            internal static extern ElviNixProviderIDs GetSharedURI32(IntPtr sharedList, int idx, StringBuilder fileName, StringBuilder shareLinks);

            [DllImport(WZWXFLIB32, EntryPoint = "DeleteSharedList")]
            internal static extern void DeleteSharedList32(IntPtr cloudSvcPtr, IntPtr sharedListPtr);

            [DllImport(WZWXFLIB32, EntryPoint = "ShowProviderOptions", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool ShowProviderOptions32(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc, string hinstApp, IntPtr owner);

            [DllImport(WZWXFLIB32, EntryPoint = "ShowProviderOptionsWhenNoOptionsSet", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool ShowProviderOptionsWhenNoOptionsSet32(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc, string hinstApp, IntPtr owner);

            [DllImport(WZWXFLIB32, EntryPoint = "IsProviderSupport")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool IsProviderSupport32(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc);

            /// <summary>
            /// Both 64-bit outputs are marshaled as pointers into the caller's variables; the
            /// one-byte bool result says whether the call succeeded.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "GetCloudDiskSpace")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool GetCloudDiskSpace32(IntPtr cloudProvider, [Out] out UInt64 freeSpace, [Out] out UInt64 totalSpace);

            /// <summary>
            /// Produces the data pointer that Register, Destroy, IsProviderOptionsSetEx and the
            /// options dialogs accept as their data argument.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "CreatePrivateOptionsData")]
            internal static extern IntPtr CreatePrivateOptionsData32(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc);

            [DllImport(WZWXFLIB32, EntryPoint = "IsProviderOptionsSetEx")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool IsProviderOptionsSetEx32(IntPtr provider, IntPtr data);

            [DllImport(WZWXFLIB32, EntryPoint = "RegisterPrivateOptionsData")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool RegisterPrivateOptionsData32(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc, IntPtr data);

            [DllImport(WZWXFLIB32, EntryPoint = "UnregisterPrivateOptionsData")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool UnregisterPrivateOptionsData32(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc);

            [DllImport(WZWXFLIB32, EntryPoint = "DestroyPrivateOptionsData")]
            internal static extern void DestroyPrivateOptionsData32(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc, IntPtr data);

            [DllImport(WZWXFLIB32, EntryPoint = "GetConfigurationEx")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool GetConfigurationEx32(IntPtr provider, ElviNixProviderCaps spc, IntPtr owner, IntPtr data);

            [DllImport(WZWXFLIB32, EntryPoint = "GetProviderInstance")]
            internal static extern IntPtr GetProviderInstance32(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc);

            /// <summary>
            /// hData carries the private options data; the page type chooses which wizard page
            /// layout is used, and ShowPrivateConversionConfig passes WPT_ONLY_PAGE.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "ShowOptionsDialogEx")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool ShowOptionsDialogEx32(IntPtr provider, IntPtr owner, ElviNixProviderCaps spc, WzWizardPageTypes wpt, IntPtr hData);

            /// <summary>
            /// Returns a GDI bitmap handle; GetCloudImage copies it into a managed Bitmap and then
            /// frees it with DeleteObject.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "GetBitmap")]
            internal static extern IntPtr GetBitmap32(IntPtr baseProvider, ElviNixProviderCaps spc, WzWxfImageSizes wis);


            [DllImport(WZWXFLIB32, EntryPoint = "SetProviderTarget", CharSet = CharSet.Unicode)]
            internal static extern void SetProviderTarget32(IntPtr managerPtr, string strTarget);

            [DllImport(WZWXFLIB32, EntryPoint = "GetProviderTarget")]
            internal static extern IntPtr GetProviderTarget32(IntPtr managerPtr);

            [DllImport(WZWXFLIB32, EntryPoint = "SelectProviders")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool SelectProviders32(IntPtr managerPtr, WzSetSelectedOptions sso, ElviNixProviderIDs spid, ElviNixProviderCaps spc);

            /// <summary>
            /// fResetSelections has no MarshalAs, so it is sent as a four-byte BOOL. The
            /// IsCancelled delegate is marshaled to a native function pointer, and the marshaler
            /// keeps the delegate reachable only while this call runs.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "ExecuteTransforms", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool ExecuteTransforms32(IntPtr managerPtr, bool fResetSelections,
                IntPtr hwndParent,
                string deferredWipeFolder,
                int options,
                IsCancelled isCancelled,
                IntPtr context);


            /// <summary>
            /// Unlike most imports it takes no manager or provider pointer, only the target string
            /// and the read capability value.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "ProviderAccountLocked", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool ProviderAccountLocked32(string strTarget, int readCap);

            [DllImport(WZWXFLIB32, EntryPoint = "GetMaxUploadFileSizeEx", CharSet = CharSet.Unicode)]
            internal static extern UInt64 GetMaxUploadFileSizeEx32(IntPtr cloudProvider);

            /// <summary>
            /// lastError is a caller buffer with its capacity passed by reference in errorLength;
            /// file is sent as a UTF-16 string and may be empty.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "GetLastErrorOfProvider", CharSet = CharSet.Unicode)]
            internal static extern void GetLastErrorOfProvider32(IntPtr provider, string file, StringBuilder lastError, ref int errorLength);

 
            [DllImport(WZWXFLIB32, EntryPoint = "GetLastErrorCodeOfProvider", CharSet = CharSet.Unicode)]
            internal static extern int GetLastErrorCodeOfProvider32(IntPtr provider);


            /// <summary>
            /// accountInfo goes in as a UTF-16 string, and hData is the options data it is applied
            /// to.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "SetXMLConfigurationEx", CharSet = CharSet.Unicode)]
            internal static extern void SetXMLConfigurationEx32(IntPtr provider, string accountInfo, IntPtr hData);

            /// <summary>
            /// The native parameter order is provider, data, buffer, length; the managed wrapper
            /// takes the buffer before data and swaps them back.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "GetXMLConfigurationEx", CharSet = CharSet.Unicode)]
            internal static extern void GetXMLConfigurationEx32(IntPtr provider, IntPtr hData, StringBuilder accountInfo, ref int length);


            /// <summary>
            /// Returns WzCloudProviderCapsEx by value, so its managed layout must match what the
            /// native export returns.
            /// </summary>
            [DllImport(WZWXFLIB32, EntryPoint = "GetCapabilitiesEx")]
            internal static extern WzCloudProviderCapsEx GetCapabilitiesEx32(IntPtr provider);



            /// <summary>
            /// From here each import mirrors the 32-bit declaration above with the same entry
            /// point, parameters and marshaling, bound to the 64-bit library; a signature change
            /// must be made on both sides or the two bitnesses will diverge.
            /// </summary>
            [DllImport(WZWXFLIB64, EntryPoint = "CreateWzExtensionsManager")]
            internal static extern IntPtr CreateWzExtensionsManager64();

            [DllImport(WZWXFLIB64, EntryPoint = "DeleteWzExtensionsManager")]
            internal static extern void DeleteWzExtensionsManager64(IntPtr managerPtr);

            [DllImport(WZWXFLIB64, EntryPoint = "Init", CharSet = CharSet.Unicode)]
            internal static extern uint Init64(IntPtr managerPtr, IntPtr rootKey, string wxfKey);


            [DllImport(WZWXFLIB64, EntryPoint = "Deinit")]
            internal static extern void Deinit64(IntPtr managerPtr);

            [DllImport(WZWXFLIB64, EntryPoint = "Login", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool Login64([In]IntPtr WXFManager, [In]IntPtr cloudProvider, [In] string profileName, [In] IntPtr owner);

            [DllImport(WZWXFLIB64, EntryPoint = "Logout", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool Logout64([In] IntPtr WXFManager, [In] IntPtr cloudProvider, [In] string profileName, [In] IntPtr owner);

            [DllImport(WZWXFLIB64, EntryPoint = "IsAuthorized", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool IsAuthorized64([In] IntPtr WXFManager, [In] IntPtr cloudProvider, [In] string profileName, [In] IntPtr owner);

            [DllImport(WZWXFLIB64, EntryPoint = "EnumProvidersReset")]
            internal static extern void EnumProvidersReset64([In] IntPtr WXFManager);

            [DllImport(WZWXFLIB64, EntryPoint = "EnumStorageProviders")]
            internal static extern IntPtr EnumStorageProviders64([In] IntPtr WXFManager);

            [DllImport(WZWXFLIB64, EntryPoint = "SetDefaultStorageProvider")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool SetDefaultStorageProvider64(IntPtr managerPtr, IntPtr cloudSvcPtr);

            [DllImport(WZWXFLIB64, EntryPoint = "GetDefaultStorageProvider")]
            internal static extern IntPtr GetDefaultStorageProvider64(IntPtr managerPtr);

            [DllImport(WZWXFLIB64, EntryPoint = "GetName")]
            internal static extern IntPtr GetName64([In] IntPtr provider);

            [DllImport(WZWXFLIB64, EntryPoint = "GetShortDescription", CharSet = CharSet.Unicode)]
            internal static extern int GetShortDescription64([In] IntPtr provider, [In] ElviNixProviderCaps spc, [Out] StringBuilder shortDesc, [In, Out] ref int shortDescLength);

            [DllImport(WZWXFLIB64, EntryPoint = "CreateSharedList")]
            internal static extern IntPtr CreateSharedList64(IntPtr cloudSvcPtr);

            [DllImport(WZWXFLIB64, EntryPoint = "GetSharedListFromOpenPicker")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool GetSharedListFromOpenPicker64(IntPtr managerPtr, IntPtr cloudSvcPtr, IntPtr owner, IntPtr sharedListPtr);

            [DllImport(WZWXFLIB64, EntryPoint = "GetSharedURI", CharSet = CharSet.Unicode)]
            internal static extern ElviNixProviderIDs GetSharedURI64(IntPtr sharedList, int idx, StringBuilder fileName, StringBuilder shareLinks);

            [DllImport(WZWXFLIB64, EntryPoint = "DeleteSharedList")]
            internal static extern void DeleteSharedList64(IntPtr cloudSvcPtr, IntPtr sharedListPtr);

            [DllImport(WZWXFLIB64, EntryPoint = "ShowProviderOptions", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool ShowProviderOptions64(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc, string hinstApp, IntPtr owner);

            [DllImport(WZWXFLIB64, EntryPoint = "ShowProviderOptionsWhenNoOptionsSet", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool ShowProviderOptionsWhenNoOptionsSet64(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc, string hinstApp, IntPtr owner);

            [DllImport(WZWXFLIB64, EntryPoint = "IsProviderSupport")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool IsProviderSupport64(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc);

            [DllImport(WZWXFLIB64, EntryPoint = "GetCloudDiskSpace")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool GetCloudDiskSpace64(IntPtr cloudProvider, [Out] out UInt64 freeSpace, [Out] out UInt64 totalSpace);

            [DllImport(WZWXFLIB64, EntryPoint = "CreatePrivateOptionsData")]
            internal static extern IntPtr CreatePrivateOptionsData64(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc);

            [DllImport(WZWXFLIB64, EntryPoint = "IsProviderOptionsSetEx")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool IsProviderOptionsSetEx64(IntPtr provider, IntPtr data);

            [DllImport(WZWXFLIB64, EntryPoint = "RegisterPrivateOptionsData")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool RegisterPrivateOptionsData64(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc, IntPtr data);

            [DllImport(WZWXFLIB64, EntryPoint = "UnregisterPrivateOptionsData")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool UnregisterPrivateOptionsData64(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc);

            [DllImport(WZWXFLIB64, EntryPoint = "DestroyPrivateOptionsData")]
            internal static extern void DestroyPrivateOptionsData64(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc, IntPtr data);

            [DllImport(WZWXFLIB64, EntryPoint = "GetConfigurationEx")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool GetConfigurationEx64(IntPtr provider, ElviNixProviderCaps spc, IntPtr owner, IntPtr data);

            [DllImport(WZWXFLIB64, EntryPoint = "GetProviderInstance")]
            internal static extern IntPtr GetProviderInstance64(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc);

            [DllImport(WZWXFLIB64, EntryPoint = "ShowOptionsDialogEx")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool ShowOptionsDialogEx64(IntPtr provider, IntPtr owner, ElviNixProviderCaps spc, WzWizardPageTypes wpt, IntPtr hData);

            [DllImport(WZWXFLIB64, EntryPoint = "GetBitmap")]
            internal static extern IntPtr GetBitmap64(IntPtr baseProvider, ElviNixProviderCaps spc, WzWxfImageSizes wis);

            [DllImport(WZWXFLIB64, EntryPoint = "SetProviderTarget", CharSet = CharSet.Unicode)]
            internal static extern void SetProviderTarget64(IntPtr managerPtr, string strTarget);

            [DllImport(WZWXFLIB64, EntryPoint = "GetProviderTarget")]
            internal static extern IntPtr GetProviderTarget64(IntPtr managerPtr);

            [DllImport(WZWXFLIB64, EntryPoint = "SelectProviders")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool SelectProviders64(IntPtr managerPtr, WzSetSelectedOptions sso, ElviNixProviderIDs spid, ElviNixProviderCaps spc);

            [DllImport(WZWXFLIB64, EntryPoint = "ExecuteTransforms", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool ExecuteTransforms64(IntPtr managerPtr, bool fResetSelections,
                IntPtr hwndParent,
                string deferredWipeFolder,
                int options,
                IsCancelled isCancelled,
                IntPtr context);

            [DllImport(WZWXFLIB64, EntryPoint = "ProviderAccountLocked", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool ProviderAccountLocked64(string strTarget, int readCap);

            [DllImport(WZWXFLIB64, EntryPoint = "GetMaxUploadFileSizeEx", CharSet = CharSet.Unicode)]
            internal static extern UInt64 GetMaxUploadFileSizeEx64(IntPtr cloudProvider);

            [DllImport(WZWXFLIB64, EntryPoint = "GetLastErrorOfProvider", CharSet = CharSet.Unicode)]
            internal static extern void GetLastErrorOfProvider64(IntPtr provider, string file, StringBuilder lastError, ref int errorLength);

            [DllImport(WZWXFLIB64, EntryPoint = "GetLastErrorCodeOfProvider", CharSet = CharSet.Unicode)]
            internal static extern int GetLastErrorCodeOfProvider64(IntPtr provider);

            [DllImport(WZWXFLIB64, EntryPoint = "SetXMLConfigurationEx", CharSet = CharSet.Unicode)]
            internal static extern void SetXMLConfigurationEx64(IntPtr provider, string accountInfo, IntPtr hData);

            [DllImport(WZWXFLIB64, EntryPoint = "GetXMLConfigurationEx", CharSet = CharSet.Unicode)]
            internal static extern void GetXMLConfigurationEx64(IntPtr provider, IntPtr hData, StringBuilder accountInfo, ref int length);

            [DllImport(WZWXFLIB64, EntryPoint = "GetCapabilitiesEx")]
            internal static extern WzCloudProviderCapsEx GetCapabilitiesEx64(IntPtr provider);

            /// <summary>
            /// Frees a GDI object and returns nonzero on success. Bitmap.FromHbitmap copies the
            /// pixels into a managed Bitmap, so the native handle is no longer needed after the
            /// copy.
            /// </summary>
            [DllImport("gdi32", EntryPoint = "DeleteObject")]
            internal static extern int DeleteObject(IntPtr obj); // Used to delete the HBITMAP object after this HBITMAP retrieved

            /// <summary>
            /// Decides between the two import sets for every wrapper call; it costs only a property
            /// read, so it is evaluated afresh each time.
            /// </summary>
            internal static bool Is32Bit()
            {
                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one. This reflects the
                // process, not the operating system, so a 32-bit process on 64-bit Windows uses
                // the 32-bit DLL.
                return IntPtr.Size == 4;
            }
        }

        /// <summary>
        /// Like every wrapper below, it tests Is32Bit on each call and forwards its arguments
        /// unchanged to the matching import.
        /// </summary>
        private static IntPtr CreateWzExtensionsManager()
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.CreateWzExtensionsManager32();
            else
                return NativeMethods.CreateWzExtensionsManager64();
        }

        /// <summary>
        /// Releases the manager object; Deinit calls this only after DeinitManager has run on the
        /// same pointer.
        /// </summary>
        private static void DeleteWzExtensionsManager(IntPtr manager)
        {
            if (NativeMethods.Is32Bit())
                NativeMethods.DeleteWzExtensionsManager32(manager);
            else
                NativeMethods.DeleteWzExtensionsManager64(manager);
        }

        /// <summary>
        /// Passes back the native uint status, which Init currently ignores.
        /// </summary>
        private static uint InitManager(IntPtr managerPtr, IntPtr rootKey, string wxfKey)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.Init32(managerPtr, rootKey, wxfKey);
            else
                return NativeMethods.Init64(managerPtr, rootKey, wxfKey);
        }


        private static void DeinitManager(IntPtr managerPtr)
        {
            if (NativeMethods.Is32Bit())
                NativeMethods.Deinit32(managerPtr);
            else
                NativeMethods.Deinit64(managerPtr);
        }

        /// <summary>
        /// Passes the stored manager, so Init must have run. The result is whatever the native
        /// Login reports, returned only after any context swap has been undone.
        /// </summary>
        public static bool Login(IntPtr cloudProvider, string profileName, IntPtr owner)
        {
            bool ret = false;

            //Some providers use modal UI when do login, aka, they just use owner IntPtr or all IntPtr. even owner is NULL, they will create IntPtr of the foreground window
            //According to WPF reqirement, the main UI thread must be STA thread. The main thread is STA thread already, but this function may run on a MTA thread, so need switch SynchronizationContext here.

            SynchronizationContext oldContext = SynchronizationContext.Current;
            // Records whether this method replaced the context, so that only its own change is
            // undone later.
            bool changedContext = false;
            // The swap happens only on an STA thread whose current context is not already a
            // WindowsFormsSynchronizationContext; the 'as' test also treats a null current context
            // as needing one. On an MTA thread the context is left as it is.
            if ((oldContext as WindowsFormsSynchronizationContext == null) && (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA))
            {
                // A fresh Windows Forms context is installed so managed code reached during the
                // login sees one on this thread.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                changedContext = true;
            }

            // The native Login receives the stored manager along with the caller's provider,
            // profile name and owner handle.
            if (NativeMethods.Is32Bit())
                ret = NativeMethods.Login32(manager, cloudProvider, profileName, owner);
            else
                ret = NativeMethods.Login64(manager, cloudProvider, profileName, owner);

            //change thread context back
            if (changedContext == true)
                SynchronizationContext.SetSynchronizationContext(oldContext);

            return ret;

        }

        /// <summary>
        /// Unlike Login, this does no context swap, so it runs under whatever context the calling
        /// thread already has.
        /// </summary>
        public static bool Logout(IntPtr cloudProvider, string profileName, IntPtr owner)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.Logout32(manager, cloudProvider, profileName, owner);
            else
                return NativeMethods.Logout64(manager, cloudProvider, profileName, owner);
        }

        /// <summary>
        /// Takes the same four arguments as Login, including the owner handle, but does no context
        /// swap.
        /// </summary>
        public static bool IsAuthorized(IntPtr cloudProvider, string profileName, IntPtr owner)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.IsAuthorized32(manager, cloudProvider, profileName, owner);
            else
                return NativeMethods.IsAuthorized64(manager, cloudProvider, profileName, owner);
        }

        /// <summary>
        /// Acts on the stored manager only; it is paired with EnumStorageProviders, which reads
        /// from that same manager.
        /// </summary>
        public static void EnumProvidersReset()
        {
            if (NativeMethods.Is32Bit())
                NativeMethods.EnumProvidersReset32(manager);
            else
                NativeMethods.EnumProvidersReset64(manager);

        }

        /// <summary>
        /// The returned pointer is passed back unchecked, so any end-of-list or failure value
        /// reaches the caller unchanged.
        /// </summary>
        public static IntPtr EnumStorageProviders()
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.EnumStorageProviders32(manager);
            else
                return NativeMethods.EnumStorageProviders64(manager);


        }

        /// <summary>
        /// Converts the native UTF-16 pointer with Marshal.PtrToStringUni, which returns null for
        /// IntPtr.Zero; nothing here frees the native string.
        /// </summary>
        public static string GetName(IntPtr provider)
        {
            IntPtr ptr;
            if (NativeMethods.Is32Bit())
                ptr = NativeMethods.GetName32(provider);
            else
                ptr = NativeMethods.GetName64(provider);

            return Marshal.PtrToStringUni(ptr);
        }

        public static string GetShortDescription(IntPtr provider, ElviNixProviderCaps spc)
        {
            // Sets the starting capacity of 256 characters, used both for the builder and for the
            // length sent by reference.
            int len = 256;
            StringBuilder strbuf = new StringBuilder(len);

            // The int return and the updated len are discarded, and the builder's contents are
            // returned as they are, so a builder the native side never wrote yields an empty
            // string.
            if (NativeMethods.Is32Bit())
                NativeMethods.GetShortDescription32(provider, spc, strbuf, ref len);
            else
                NativeMethods.GetShortDescription64(provider, spc, strbuf, ref len);


            return strbuf.ToString();
        }

        /// <summary>
        /// On a false return the out values hold whatever the native side left in them, so callers
        /// should read them only after a true result.
        /// </summary>
        public static bool GetCloudDiskSpace(IntPtr cloudProvider, out UInt64 freeSpace, out UInt64 totalSpace)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.GetCloudDiskSpace32(cloudProvider, out freeSpace, out totalSpace);
            else
                return NativeMethods.GetCloudDiskSpace64(cloudProvider, out freeSpace, out totalSpace);

        }

        /// <summary>
        /// Private; SetDefaultCloud exposes it with the stored manager already supplied.
        /// </summary>
        private static bool SetDefaultStorageProvider(IntPtr managerPtr, IntPtr cloudSvcPtr)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.SetDefaultStorageProvider32(managerPtr, cloudSvcPtr);
            else
                return NativeMethods.SetDefaultStorageProvider64(managerPtr, cloudSvcPtr);
        }

        /// <summary>
        /// Private; GetDefaultCloud uses it and turns the resulting provider pointer into a name.
        /// </summary>
        private static IntPtr GetDefaultStorageProvider(IntPtr managerPtr)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.GetDefaultStorageProvider32(managerPtr);
            else
                return NativeMethods.GetDefaultStorageProvider64(managerPtr);
        }

        /// <summary>
        /// GetShareLink tests the result for IntPtr.Zero and skips the picker entirely when
        /// creation fails.
        /// </summary>
        private static IntPtr CreateSharedList(IntPtr provider)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.CreateSharedList32(provider);
            else
                return NativeMethods.CreateSharedList64(provider);
        }

        /// <summary>
        /// Fills the list made by CreateSharedList; on false, GetShareLink reads the provider's
        /// error code to decide whether to show a message.
        /// </summary>
        private static bool GetSharedListFromOpenPicker(IntPtr managerPtr, IntPtr provider, IntPtr owner, IntPtr sharedList)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.GetSharedListFromOpenPicker32(managerPtr, provider, owner, sharedList);
            else
                return NativeMethods.GetSharedListFromOpenPicker64(managerPtr, provider, owner, sharedList);
        }

        /// <summary>
        /// This fills fileName and shareLinks for item idx and returns its provider ID.
        /// SPID_UNKNOWN means there is no item at that index.
        /// </summary>
        private static ElviNixProviderIDs GetSharedURI(IntPtr sharedList, int idx, StringBuilder fileName, StringBuilder shareLinks)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.GetSharedURI32(sharedList, idx, fileName, shareLinks);
            else
                return NativeMethods.GetSharedURI64(sharedList, idx, fileName, shareLinks);

        }

        //IntPtr is Provider
        private static void DeleteSharedList(IntPtr provider, IntPtr sharedList)
        {
            if (NativeMethods.Is32Bit())
                NativeMethods.DeleteSharedList32(provider, sharedList);
            else
                NativeMethods.DeleteSharedList64(provider, sharedList);

        }


        /// <summary>
        /// ShowPrivateConversionConfigWhenUnset uses this, always with SPC_TRANSFORM.
        /// </summary>
        private static bool GetConfigurationEx(IntPtr provider, ElviNixProviderCaps spc, IntPtr owner, IntPtr data)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.GetConfigurationEx32(provider, spc, owner, data);
            else
                return NativeMethods.GetConfigurationEx64(provider, spc, owner, data);
        }

        /// <summary>
        /// Several public methods call this with SPC_TRANSFORM, and GetShareLink calls it with
        /// SPC_STORAGE; the pointer it returns is passed on without a zero check.
        /// </summary>
        private static IntPtr GetProviderInstance(IntPtr managerPtr, ElviNixProviderIDs spid, ElviNixProviderCaps spc)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.GetProviderInstance32(managerPtr, spid, spc);
            else
                return NativeMethods.GetProviderInstance64(managerPtr, spid, spc);
        }

        /// <summary>
        /// ShowPrivateConversionConfig calls this and discards its bool result.
        /// </summary>
        private static bool ShowOptionsDialogEx(IntPtr provider, IntPtr owner, ElviNixProviderCaps spc, WzWizardPageTypes wpt, IntPtr hData)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.ShowOptionsDialogEx32(provider, owner, spc, wpt, hData);
            else
                return NativeMethods.ShowOptionsDialogEx64(provider, owner, spc, wpt, hData);
        }

        //baseProvider is the first provider in the Shared list.
        private static IntPtr GetBitmap(IntPtr baseProvider, ElviNixProviderCaps spc, WzWxfImageSizes wis)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.GetBitmap32(baseProvider, spc, wis);
            else
                return NativeMethods.GetBitmap64(baseProvider, spc, wis);
        }


        /// <summary>
        /// IsConversionSetEx composes this with GetProviderInstance.
        /// </summary>
        private static bool IsProviderOptionsSetEx(IntPtr provider, IntPtr data)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.IsProviderOptionsSetEx32(provider, data);
            else
                return NativeMethods.IsProviderOptionsSetEx64(provider, data);
        }

        /// <summary>
        /// Passes the string to the stored manager; GetProviderTarget reads a string back from that
        /// same manager.
        /// </summary>
        public static void SetProviderTarget(string strTarget)
        {
            if (NativeMethods.Is32Bit())
                NativeMethods.SetProviderTarget32(manager, strTarget);
            else
                NativeMethods.SetProviderTarget64(manager, strTarget);
        }

        public static string GetProviderTarget()
        {
            IntPtr ptr;
            if (NativeMethods.Is32Bit())
                ptr = NativeMethods.GetProviderTarget32(manager);
            else
                ptr = NativeMethods.GetProviderTarget64(manager);

            // Returns null if the native side returns IntPtr.Zero, because PtrToStringUni maps a
            // zero pointer to null.
            return Marshal.PtrToStringUni(ptr);
        }

        /// <summary>
        /// The capability is fixed to SPC_TRANSFORM, so callers choose only the selection option
        /// and provider ID.
        /// </summary>
        public static bool SelectProviders(WzSetSelectedOptions sso, ElviNixProviderIDs spid)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.SelectProviders32(manager, sso, spid, ElviNixProviderCaps.SPC_TRANSFORM);
            else
                return NativeMethods.SelectProviders64(manager, sso, spid, ElviNixProviderCaps.SPC_TRANSFORM);
        }

        //options = 1;     // No wipe is attempted
        //options |= 2;    // When wipe is attempted, if wipe operation returns a fileInUse,
        //                 // put it in the DeferredDelete folder to be wiped at a deferred time.
        //options |= 4;    // All files created before the input file was processed, should be wiped.

        //hwndParent here must not be IntPtr.Zero otherwise we got a memory out exception.
        public static bool ExecuteTransforms(bool fResetSelections,
            IntPtr hwndParent,
            string deferredWipeFolder,
            int options,
            IsCancelled isCancelled,
            IntPtr context)
        {
            // Runs on the stored manager. The options bits are those in the comment above; for
            // example options 6 combines flags 2 and 4 (2 | 4 = 6), while 1 alone requests no
            // wipe.
            if (NativeMethods.Is32Bit())
                return NativeMethods.ExecuteTransforms32(manager, fResetSelections, hwndParent, deferredWipeFolder, options, isCancelled, context);
            else
                return NativeMethods.ExecuteTransforms64(manager, fResetSelections, hwndParent, deferredWipeFolder, options, isCancelled, context);
        }


        //return true, QuavoTor should block the access and give user error message.
        //Check whether the account is locked.
        public static bool ProviderAccountLocked(string strTarget, int readCap)
        {
            // One of the few wrappers that passes no manager pointer, so its arguments are only
            // the target string and capability value.
            if (NativeMethods.Is32Bit())
                return NativeMethods.ProviderAccountLocked32(strTarget, readCap);
            else
                return NativeMethods.ProviderAccountLocked64(strTarget, readCap);
        }

        /// <summary>
        /// hinstApp is passed as null, which marshals to a null string pointer; the owner handle
        /// makes the options UI modal.
        /// </summary>
        public static bool ShowConversionOption(IntPtr owner, ElviNixProviderIDs spId, ElviNixProviderCaps spc)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.ShowProviderOptions32(manager, spId, spc, null, owner);
            else
                return NativeMethods.ShowProviderOptions64(manager, spId, spc, null, owner);
        }

        /// <summary>
        /// Same as ShowConversionOption but calls the WhenNoOptionsSet entry point, with the same
        /// null hinstApp and the same owner.
        /// </summary>
        public static bool ShowConversionOptionWithoutSet(IntPtr owner, ElviNixProviderIDs spId, ElviNixProviderCaps spc)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.ShowProviderOptionsWhenNoOptionsSet32(manager, spId, spc, null, owner);
            else
                return NativeMethods.ShowProviderOptionsWhenNoOptionsSet64(manager, spId, spc, null, owner);
        }

        /// <summary>
        /// The returned data pointer can be passed to DeleteTempConversionData,
        /// RegisterPrivateOptionsData, IsConversionSetEx and both ShowPrivateConversionConfig
        /// methods, which all use SPC_TRANSFORM as well.
        /// </summary>
        public static IntPtr CreateTempConversionData(ElviNixProviderIDs spid)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.CreatePrivateOptionsData32(manager, spid, ElviNixProviderCaps.SPC_TRANSFORM);
            else
                return NativeMethods.CreatePrivateOptionsData64(manager, spid, ElviNixProviderCaps.SPC_TRANSFORM);
        }

        /// <summary>
        /// Destroys data with the same spid and SPC_TRANSFORM as CreateTempConversionData, so the
        /// spid passed here should match the one used at creation.
        /// </summary>
        public static void DeleteTempConversionData(ElviNixProviderIDs spid, IntPtr data)
        {
            if (NativeMethods.Is32Bit())
                NativeMethods.DestroyPrivateOptionsData32(manager, spid, ElviNixProviderCaps.SPC_TRANSFORM, data);
            else
                NativeMethods.DestroyPrivateOptionsData64(manager, spid, ElviNixProviderCaps.SPC_TRANSFORM, data);
        }

        public static void ShowPrivateConversionConfig(ElviNixProviderIDs spid, IntPtr owner, IntPtr data)
        {
            // Looks up the transform provider instance for spid; a zero result is passed on to the
            // dialog call without a check.
            IntPtr providerPtr = GetProviderInstance(manager, spid, ElviNixProviderCaps.SPC_TRANSFORM);
            // Shows the provider's options as a single page bound to data; the dialog's bool
            // result is discarded, so callers cannot learn whether it was confirmed.
            ShowOptionsDialogEx(providerPtr, owner, ElviNixProviderCaps.SPC_TRANSFORM, WzWizardPageTypes.WPT_ONLY_PAGE, data);
        }

        public static bool ShowPrivateConversionConfigWhenUnset(ElviNixProviderIDs spid, IntPtr owner, IntPtr data)
        {
            // Unlike ShowPrivateConversionConfig, this goes through GetConfigurationEx and returns
            // that call's result to the caller.
            IntPtr providerPtr = GetProviderInstance(manager, spid, ElviNixProviderCaps.SPC_TRANSFORM);
            return GetConfigurationEx(providerPtr, ElviNixProviderCaps.SPC_TRANSFORM, owner, data);
        }

        public static bool IsConversionSetEx(ElviNixProviderIDs spid, IntPtr data)
        {
            // Resolves the transform provider instance and asks it whether data already holds
            // options, in one expression.
            return IsProviderOptionsSetEx(GetProviderInstance(manager, spid, ElviNixProviderCaps.SPC_TRANSFORM), data);
        }

        /// <summary>
        /// Unlike SelectProviders, the caller chooses the capability to test for here.
        /// </summary>
        public static bool IsSupportProvider(ElviNixProviderIDs spId, ElviNixProviderCaps spc)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.IsProviderSupport32(manager, spId, spc);
            else
                return NativeMethods.IsProviderSupport64(manager, spId, spc);
        }

        /// <summary>
        /// accountInfo is marshaled as a UTF-16 string and applied to data through the given
        /// provider.
        /// </summary>
        public static void SetXMLConfigurationEx(IntPtr cloudProvider, string accountInfo, IntPtr data)
        {
            if (NativeMethods.Is32Bit())
                NativeMethods.SetXMLConfigurationEx32(cloudProvider, accountInfo, data);
            else
                NativeMethods.SetXMLConfigurationEx64(cloudProvider, accountInfo, data);
        }

        /// <summary>
        /// The managed parameters put accountInfo before data, while the import expects data first,
        /// so the call reorders them. size goes in as the buffer capacity and comes back holding
        /// whatever the native side writes into it.
        /// </summary>
        public static void GetXMLConfigurationEx(IntPtr cloudProvider, StringBuilder accountInfo, IntPtr data, ref int size)
        {
            if (NativeMethods.Is32Bit())
                NativeMethods.GetXMLConfigurationEx32(cloudProvider, data, accountInfo, ref size);
            else
                NativeMethods.GetXMLConfigurationEx64(cloudProvider, data, accountInfo, ref size);
        }


        //////////////////////////////////////////////////////////////////////////////
        //                             Cloud Storage                                      //
        //////////////////////////////////////////////////////////////////////////////


        //return null if user cancel the UI, no provider created. unless Login cancel, provider is Logout default, so we need return a new RO provider if Login get cancel.
        public static List<string> GetShareLink(ref IntPtr cloudProvider, IntPtr owner)
        {
            //Some providers use modal UI when do login, aka, they just use owner HWND or all IntPtr. even owner is NULL, they will create HWND of the foreground window
            //According to WPF reqirement, the main UI thread must be STA thread. The main thread is STA thread already, but this function may run on a MTA thread, so need switch SynchronizationContext here.

            SynchronizationContext oldContext = SynchronizationContext.Current;
            // Same context swap as Login: replaced only on an STA thread without a Windows Forms
            // context, and undone before each return below.
            bool changedContext = false;
            if ((oldContext as WindowsFormsSynchronizationContext == null) && (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA))
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                changedContext = true;
            }

            // Created up front, but it is returned only on the success path; both failure paths
            // return null.
            List<string> shareLinks = new List<string>();

            // The shared list is created against the caller's provider, and that same pointer is
            // later used to delete it.
            IntPtr sharedPtr = CreateSharedList(cloudProvider);

            // If creation returns IntPtr.Zero, control skips to the final context restore and
            // returns null without showing the picker.
            if (sharedPtr != IntPtr.Zero)
            {
                // A false result from the picker takes the failure path, which deletes the list,
                // restores the context and returns null.
                if (!GetSharedListFromOpenPicker(manager, cloudProvider, owner, sharedPtr))
                {
                    // Only a nonzero provider error code produces a message box; a zero code
                    // returns null without any message.
                    if (WXFLibApi.GetLastErrorCodeOfProvider(cloudProvider) != 0)
                    {
                        // The 2048 capacity is given both to the builder and to the length passed
                        // by reference, and an empty string is sent as the file argument.
                        StringBuilder errorSb = new StringBuilder(2048);
                        int length = 2048;

                        GetLastErrorOfProvider(cloudProvider, string.Empty, errorSb, ref length);

                        // Shown with no owner window, using the application title as caption,
                        // before the list is deleted.
                        MessageBox.Show(errorSb.ToString(), Resource.APP_TITLE, MessageBoxButtons.OK);
                    }

                    // The list is deleted before returning so the failure path does not leave it
                    // allocated.
                    DeleteSharedList(cloudProvider, sharedPtr);

                    if (changedContext == true)
                        SynchronizationContext.SetSynchronizationContext(oldContext);

                    // Null tells the caller the picker failed, which is distinct from an empty
                    // list on success.
                    return null;
                }

                // Both buffers are reused for every index, so each link is copied out with
                // ToString before the next call overwrites them.
                StringBuilder shareLink = new StringBuilder(MAX_URI_LEN);
                StringBuilder fileName = new StringBuilder(MAX_FNAME_LEN);
                int idx = 0;
                // Starts as the incoming provider, so if the picker yields no items the ref
                // argument is set back to its own value.
                IntPtr storageProvider = cloudProvider;

                // The loop runs until GetSharedURI reports SPID_UNKNOWN, which ends
                // the list. The fileName and shareLink buffers are reused for every index, so each
                // item's link is copied out with ToString before the next call overwrites it. If
                // the picker returns no items, the loop body never runs and an empty list is
                // returned.
                while (GetSharedURI(sharedPtr, idx, fileName, shareLink) != ElviNixProviderIDs.SPID_UNKNOWN)
                {
                    //currently all items in the sharedlist have the same storage provider
                    //but it may be changed in the future, so still iterate the items, but use the temp one
                    if (idx == 0)
                    {
                        // On the first item only, GetSharedURI is called again for index 0 to get
                        // that item's provider ID, and a storage-capable instance of that provider
                        // is fetched; the buffers are rewritten with the same item. With three
                        // items, idx runs 0, 1, 2 and this lookup happens once.
                        storageProvider = WXFLibApi.GetProviderInstance(WXFLibApi.manager, GetSharedURI(sharedPtr, idx, fileName, shareLink), ElviNixProviderCaps.SPC_STORAGE);
                    }
                    if (shareLink != null)
                        shareLinks.Add(shareLink.ToString());

                    // Advancing idx is what moves the loop on; the native call decides when the
                    // list ends by returning SPID_UNKNOWN.
                    idx++;
                }

                // The list is deleted with the original provider pointer before cloudProvider is
                // reassigned, so the delete gets the same pointer CreateSharedList used.
                DeleteSharedList(cloudProvider, sharedPtr);

                // The ref parameter now points at the storage instance found for the first item,
                // which may differ from the provider the caller passed in.
                cloudProvider = storageProvider;

                if (changedContext == true)
                    SynchronizationContext.SetSynchronizationContext(oldContext);

                // Returned after the context restore; the list may be empty if the picker
                // succeeded with no items.
                return shareLinks;

            }

            //restore thread context
            if (changedContext == true)
                SynchronizationContext.SetSynchronizationContext(oldContext);

            // Reached only when CreateSharedList returned IntPtr.Zero.
            return null;

        }


        //need dispose bitmap
        public static Image GetCloudImage(IntPtr provider)
        {
            // Requests the storage-capability image at the WIS_SMALL192 size; the handle is not
            // checked for zero before use.
            IntPtr bitmap = GetBitmap(provider, ElviNixProviderCaps.SPC_STORAGE, WzWxfImageSizes.WIS_SMALL192);

            // FromHbitmap copies the GDI bitmap into a managed Bitmap, which is why the native
            // handle can be freed right after.
            Bitmap result = Bitmap.FromHbitmap(bitmap);
            // The parameterless MakeTransparent uses System.Drawing's default transparent colour
            // and changes the managed copy only.
            result.MakeTransparent();
            //dispose the bitmap structure IntPtr
            NativeMethods.DeleteObject(bitmap);

            // The returned Image wraps the managed copy, so disposing it does not touch the
            // already freed GDI handle.
            return result;
        }

        /// <summary>
        /// Forwards to SetDefaultStorageProvider with the stored manager and returns its bool
        /// result.
        /// </summary>
        public static bool SetDefaultCloud(IntPtr cloud)
        {
            return SetDefaultStorageProvider(manager, cloud);
        }

        public static string GetDefaultCloud()
        {
            // Returns the default provider's name through GetName rather than its pointer, so a
            // zero name pointer comes back as null.
            return WXFLibApi.GetName(GetDefaultStorageProvider(manager));
        }

        /// <summary>
        /// Callback type for ExecuteTransforms, which forwards it and the context pointer to native
        /// code; the caller must keep the delegate referenced while that call runs.
        /// </summary>
        public delegate bool IsCancelled(IntPtr context);



        /// <summary>
        /// The capability is fixed to SPC_TRANSFORM, matching CreateTempConversionData, so data
        /// from that method fits here.
        /// </summary>
        public static bool RegisterPrivateOptionsData(ElviNixProviderIDs pid, IntPtr data)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.RegisterPrivateOptionsData32(manager, pid, ElviNixProviderCaps.SPC_TRANSFORM, data);
            else
                return NativeMethods.RegisterPrivateOptionsData64(manager, pid, ElviNixProviderCaps.SPC_TRANSFORM, data);
        }

        /// <summary>
        /// Takes no data pointer: the registration is identified by the provider ID and
        /// SPC_TRANSFORM alone, and any data must still be released through
        /// DeleteTempConversionData.
        /// </summary>
        public static bool UnRegisterPrivateOptionsData(ElviNixProviderIDs pid)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.UnregisterPrivateOptionsData32(manager, pid, ElviNixProviderCaps.SPC_TRANSFORM);
            else
                return NativeMethods.UnregisterPrivateOptionsData64(manager, pid, ElviNixProviderCaps.SPC_TRANSFORM);

        }

        /// <summary>
        /// Returns the native 64-bit size unchanged; this wrapper gives no meaning to zero or other
        /// special values.
        /// </summary>
        public static UInt64 GetMaxUploadFileSize(IntPtr cloudProvider)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.GetMaxUploadFileSizeEx32(cloudProvider);
            else
                return NativeMethods.GetMaxUploadFileSizeEx64(cloudProvider);
        }

        /// <summary>
        /// Private; GetShareLink calls it only after GetLastErrorCodeOfProvider has reported a
        /// nonzero code.
        /// </summary>
        private static void GetLastErrorOfProvider(IntPtr provider, string file, StringBuilder lastError, ref int errorLength)
        {
            if (NativeMethods.Is32Bit())
                NativeMethods.GetLastErrorOfProvider32(provider, file, lastError, ref errorLength);
            else
                NativeMethods.GetLastErrorOfProvider64(provider, file, lastError, ref errorLength);
        }

        //return > 0 is error
        //return == 0 is succeed
        private static int GetLastErrorCodeOfProvider(IntPtr provider)
        {
            // GetShareLink uses this to decide whether a failed picker should show an error
            // message.
            if (NativeMethods.Is32Bit())
                return NativeMethods.GetLastErrorCodeOfProvider32(provider);
            else
                return NativeMethods.GetLastErrorCodeOfProvider64(provider);
        }

        /// <summary>
        /// Returns the capability value by value straight from the matching import, with no
        /// conversion.
        /// </summary>
        public static WzCloudProviderCapsEx GetCapabilitiesEx(IntPtr provider)
        {
            if (NativeMethods.Is32Bit())
                return NativeMethods.GetCapabilitiesEx32(provider);
            else
                return NativeMethods.GetCapabilitiesEx64(provider);
        }

    }
}
