/*
 * Enumerations shared by the API: provider identifiers and capability bits, selection modes,
 * update periods, send settings, file-name validation results and flags, and conversion options.
 * They hold no logic; callers compare or combine their values.
 */
using System;

namespace MiraTia.API {
    public enum ElviNixProviderIDs {
        SPID_UNKNOWN = 0,
	    SPID_SAMPLE = 1,
	    SPID_IMAGE_RESIZE = 2,
	    SPID_DOC2PDF_TRANSFORM	= 3,
	    SPID_IMG2JPEG_TRANSFORM	= 4,
	    SPID_WATERMARK_TRANSFORM = 5,
	    SPID_CLOUD_DROPBOX = 6,
	    SPID_CLOUD_BOX = 7,
	    SPID_CLOUD_SKYDRIVE = 8,
	    SPID_CLOUD_GOOGLE = 9,
	    SPID_CLOUD_SUGARSYNC = 10,
	    SPID_CLOUD_CLOUDME = 11,
        SPID_CLOUD_FTP = 12,
        SPID_CLOUD_AMAZON_S3 = 13, 
        SPID_CLOUD_YOUSENDIT = 14,
        SPID_CLOUD_AZURE = 15,
        SPID_CLOUD_FACEBOOK = 16,
        SPID_CLOUD_TWITTER = 17,
        SPID_CLOUD_LINKEDIN = 18,
        SPID_CLOUD_EMAIL = 19,
        SPID_CLOUD_SHAREPOINT = 20,
	    /// <summary>
	    /// Sits one past the highest real provider ID, which is 20.
	    /// </summary>
	    SPID_LAST_INSERT_BEFORE	= 21
    };

    /// <summary>
    /// Each capability is its own bit (1, 2, 4), so a storage provider that also transforms would
    /// carry 5.
    /// </summary>
    public enum ElviNixProviderCaps {
        SPC_NONE = 0,
	    SPC_STORAGE = 1,
	    SPC_NOTIFICATION = 2,
	    SPC_TRANSFORM = 4,
    }

    public enum WzSetSelectedOptions {
        SSO_REMOVE_SELECTIONS = 0,
        SSO_REMOVE_SPECIFIED = 1,
        SSO_ADD_SELECTION = 2,
    }

    /// <summary>
    /// Each value equals its length in days: DAY is 1 and WEEK is 7.
    /// </summary>
    public enum UpdatePeriod{
        DAY = 1,
        WEEK = 7,
    }

    public enum SendSetting{
        ZIPSEND_NEVER = 0,
        ZIPSEND_ALWAYS = 1,
        ZIPSEND_LIMIT = 2,
    }

    public enum ValidateFileResult{
        VFN_OK = 0,
        VFN_EMPTY = 1,
        VFN_INVALID = 2,
        VFN_LONG = 3,
        VFN_HAS_PATH = 4
    }

    /// <summary>
    /// Flags combine bitwise, for example VFNF_QUIET | VFNF_NO_PATH gives 3.
    /// </summary>
    [Flags]
    public enum ValidateFileFlag{
        VFNF_QUIET = 0x1,
        VFNF_NO_PATH = 0x2,
        VFNF_EXT_ONLY = 0x4
    }

    /// <summary>
    /// Backed by ulong, so up to 64 capability bits are available.
    /// </summary>
    [Flags]
    public enum WzCloudProviderCapsEx : ulong
    {
        CAPEX_CLOUD_NONE = 0,
        CAPEX_CLOUD_SELECTABLE_BY_USER = 0x1,
        CAPEX_CLOUD_GET_AVAILABLE_STORAGE = 0x2
    }

    /// <summary>
    /// Selected and disabled states use separate bits, so PDF conversion selected with watermark
    /// selected gives 0x05.
    /// </summary>
    public enum ConversionFlag
    {
        CONVERT_TO_PDF_SELECTED = 0x01,
        CONVERT_TO_PDF_DISABLED = 0x02,
        WATERMARK_PDF_SELECTED = 0x04,
        WATERMARK_PDF_DISABLED = 0x08,
        ENCRYPT_SELECTED = 0x10 
    }
}
