/*
 * Data types for native interop: a status enum for the account and ad flow, two sequentially laid
 * out Unicode structs for marshaling, and internal enums for wizard page positions and image size
 * indices.
 */
using System;
using System.Runtime.InteropServices;

namespace MiraTia.API {
    public enum ZECStatus
    {
        /// <summary>
        /// The only negative code; the positive values group as account or network problems (1 to
        /// 3), ad outcomes (10, 11) and user refusals (20, 21).
        /// </summary>
        ZEC_INTERAL_ERROR = -1,
	    ZEC_NONE = 0,
	    ZEC_NO_ACCOUNT = 1,
	    ZEC_NO_NETWORK = 2,
	    ZEC_CONNECTION_FAILED = 3,
	    ZEC_CONTINUE_NO_AD = 10,	// User clicked "Continue without the ad"
	    ZEC_SUCCESS = 11,	        // Ad was viewed successfully
	    ZEC_CANCELED_BY_USER = 20,	// User chose "Cancel"
	    ZEC_DECLINED_BY_USER = 21,	// User chose "Don't send"
    }

    /// <summary>
    /// Field order fixes the native layout, and the strings carry no ByValTStr, so each marshals as
    /// a pointer to a UTF-16 string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ZipShareUrlParam
    {
        public string prod;
	    public string prod_ver;
	    public string language;
	    public ulong space_required;
	    public Int64 installed_on;
	    public int ad_frequency;
	    public int must_use_cloud_service;
	    public string access_token;
        public string src_id;
    }

    /// <summary>
    /// ByValTStr embeds each string as a fixed character array, so account takes 128 UTF-16
    /// characters, or 256 bytes, in the struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ZECUserInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string account;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string password;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
        public string accessToken;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string expires;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string userType;
        public ulong maxUploadSize;
    }

    internal enum WzWizardPageTypes 
    {
        WPT_NOT_USED    = 0,
        WPT_FIRST_PAGE  = 1,
        WPT_MID_PAGE    = 2,
        WPT_LAST_PAGE   = 3,
        WPT_ONLY_PAGE   = 4
    }

    /// <summary>
    /// Index is the size group plus the DPI step, for example WIS_LARGE144 is 4 + 2 = 6.
    /// </summary>
    internal enum WzWxfImageSizes
    {
        WIS_SMALL96  = 0,
        WIS_SMALL120 = 1,
        WIS_SMALL144 = 2,
        WIS_SMALL192 = 3,
        WIS_LARGE96  = 4,
        WIS_LARGE120 = 5,
        WIS_LARGE144 = 6,
        WIS_LARGE192 = 7
    }
}
