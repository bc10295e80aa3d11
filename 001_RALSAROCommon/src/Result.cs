/*
 * Carries the outcome of an operation as a numeric error code, a message and a JSON payload, and
 * defines the enum of known codes along with an exception that holds one. Result keeps the code as
 * an int, so callers cast ErrorCode members when setting it, and the field can hold numbers that
 * match no member. CommonExeption also stores an int, converting enum values in two constructors
 * and taking a raw int in the third, so a thrown error's code can be assigned to Result.ErrorCode
 * without conversion.
 */
using System;

namespace RALSARO.Common
{
    public class Result
    {
        /// <summary>
        /// A new Result reports success until a code is set.
        /// </summary>
        public int ErrorCode { get; set; } = (int)RALSARO.Common.ErrorCode.Success;
        public string ErrorMessage { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to an empty JSON object rather than an empty string, so a result with no
        /// payload still holds parseable JSON.
        /// </summary>
        public string ResultJson { get; set; } = "{}";
    };

    /// <summary>
    /// Every member has an explicit value, and those values are what Result and CommonExeption
    /// store, so renumbering a member changes the codes those objects report.
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,
        UnkownError = 1 ,

        InvalidTrack = 10 ,
        InvalidMediaItem = 11 ,
        NoTake = 12 ,
        NoSource = 13 ,
        FailSettingProperty = 14 ,
        InvalidValue = 15 ,
        FailDeleetingMedia = 16 ,
        FailMovingMedia = 17 ,
        NoSample = 18 ,
        InvalidMediaType = 19 ,
        NoMediaLength = 20,
        Some_FailSettingProperty = 21,
        FailOpenFile = 22,
        InvalidOption = 23,
        Some_FailDeleteRegion = 24,
        FailLoadingLibrary = 25,

        Some_FailProcessForMedia = 26,
        NotMatchInLoudnessTable = 27,
        FailAnalyzeLoudness = 28,
        WwiseObjectNothing = 29,
        NoneFileOrDirectory = 30,
        NoneDirectory = 31,

        NoJson = 32,
        FailJsonDump = 33,
        FailGettingProperty = 34,
        FailConnectToWwise = 35,
        NoneConnectionToWwise = 36,
        FailExecuteWaapi = 37,
        NoneWaapiResult = 38,
        InvalidPropertyName = 39,
        WwiseItemIDEmpty = 40,
        WwiseMasterBusNotOne = 41,
        Some_FailInsertMedia = 42,
        FileNotFound = 43,
        InvalidArguments = 44,

        FailCreateWwiseObject = 45,
        FailImportSourcefileToWwise = 46,
        NoWwiseSoundObject = 47,
        NotFoundWwiseObject = 48,

        InvalidFormatFile = 49,
        FileOpendOtherProgram = 50,
        InvalidObject = 51,

        FailOpenWorksheet = 52,
        WorksheetNotExist = 53,
        WorksheetNameExist = 54,
        InvalidCellReference = 55,
        FailGettingCellValue = 56,
        FailSettingCellValue = 57,
        NoWwiseSwitchOrState = 58,

        NoWwiseSwitchContainer = 59,
        NotFoundHost = 60,
        NotFoundSlackUser = 61,
        ErrorInSlack = 62,
        FailExcuteSlackAPI = 63,
        /// <summary>
        /// No member has the value 64; the numbering jumps from 63 to 65.
        /// </summary>
        NoWwiseEvent = 65,
        SubversionNotInstalled = 66,
        SVNCommandFailed = 67,
        NotSVNWorkingCopy = 68,
        SVNFolderCantAdded = 69,
        SVNNoneCommitedFiles = 70,
        P4NotConnected = 71,
        P4CommandFailed = 72,

        /// <summary>
        /// License-related codes sit apart at 100 and above, leaving a gap after 72.
        /// </summary>
        NoneLicenseModule = 100,
        InvalidLicenseModule = 101,
        NoLicense = 102,
        NotUsingMachine = 103,
    }
}

namespace CsCommon
{
    /// <summary>
    /// Exception that carries a numeric error code alongside its message.
    /// </summary>
    public class CommonExeption : Exception
    {
        public int ErrorCode { get; set; }
        /// <summary>
        /// This overload sets an empty message, so only the code identifies the error.
        /// </summary>
        public CommonExeption(RALSARO.Common.ErrorCode errorCode) :base("")
        {
            ErrorCode = (int)errorCode;
        }
        /// <summary>
        /// Accepts a raw int, so the stored code need not match any ErrorCode member.
        /// </summary>
        public CommonExeption(int error, string message) : base(message)
        { 
            ErrorCode = error;
        }

        public CommonExeption(RALSARO.Common.ErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = (int)errorCode;
        }
    }
}
