using System;

public abstract class PDF2AutoCAD
{
    /// <summary>
    /// Every native entry point returns 0 on success and a nonzero code on failure, so every call
    /// that returns a code is routed through here to turn failure into an exception.
    /// </summary>
    private static void Verify(uint errorCode)
    {
        if (errorCode != 0)
        {
            // The raw code is cast to the ErrorCode enum without a range check, so a value the
            // enum does not name still produces an exception and GetErrorCode returns that unnamed
            // number.
            throw new IXRORIO.Exception(errorCode);
        }
    }

    protected PDF2AutoCAD()
    {
    }

    #region PDF2AutoCAD
    /// <summary>
    /// The library PIN is marshalled as an ANSI string (LPStr) even though CharSet is Unicode, so
    /// characters outside the system code page cannot pass through unchanged.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("PDF2AutoCAD.dll", EntryPoint = "PDF2AutoCADInitialize", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
    private static extern uint Initialize_([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string pin);

    /// <summary>
    /// Call this before any conversion or Document; the library reports NotInitialized otherwise.
    /// </summary>
    public static void Initialize(string password)
    {
        Verify(Initialize_(password));
    }

    /// <summary>
    /// These byte values are sent to the native library unchanged, so they must keep matching the
    /// values it expects for each output format.
    /// </summary>
    public enum Format : byte
    {
        DXF = 1,
        DWG = 2
    }

    /// <summary>
    /// This is the one-call conversion entry point. Paths and the base file name travel as wide
    /// strings, but the PDF password travels as ANSI, like the PIN.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("PDF2AutoCAD.dll", EntryPoint = "PDF2AutoCAD", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
    private static extern uint Convert_([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string inFilePath, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string outDirPath, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string baseFileName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] byte format, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string templateFilePath, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string password);

    /// <summary>
    /// Opens, converts and releases the input inside a single native call, so no document handle is
    /// left for the caller to close. Empty strings are passed by default when no template or
    /// password is given.
    /// </summary>
    public static void Convert(string inFilePath, string outDirPath, string baseFileName, Format format, string templateFilePath = "", string password = "")
    {
        Verify(Convert_(inFilePath, outDirPath, baseFileName, (byte)format, templateFilePath, password));
    }

    /// <summary>
    /// On success the library writes a nonzero document handle into docID; Document treats 0 as "no
    /// open document".
    /// </summary>
    [System.Runtime.InteropServices.DllImport("PDF2AutoCAD.dll", EntryPoint = "PDF2AutoCADOpen", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
    private static extern uint Open_([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string inFilePath, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] ref uint docID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string templateFilePath, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string password);

    /// <summary>
    /// The page count comes back through the ref argument, and the return value is only the error
    /// code.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("PDF2AutoCAD.dll", EntryPoint = "PDF2AutoCADGetPagesNum", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
    private static extern uint GetPagesNum_([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint docID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] ref uint pagesNum);

    [System.Runtime.InteropServices.DllImport("PDF2AutoCAD.dll", EntryPoint = "PDF2AutoCADSelectPage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
    private static extern uint SelectPage_([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint docID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint pageNo);

    [System.Runtime.InteropServices.DllImport("PDF2AutoCAD.dll", EntryPoint = "PDF2AutoCADSelectPageRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
    private static extern uint SelectPageRange_([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint docID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint firstPageNo, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint lastPageNo);

    [System.Runtime.InteropServices.DllImport("PDF2AutoCAD.dll", EntryPoint = "PDF2AutoCADRemoveSelection", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
    private static extern uint RemoveSelection_([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint docID);

    /// <summary>
    /// This overload converts an already opened document, so it takes no password; the password was
    /// supplied at Open.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("PDF2AutoCAD.dll", EntryPoint = "PDF2AutoCADConvert", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
    private static extern uint Convert_([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint docID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string outDirPath, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string baseFileName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] byte format, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string templateFilePath);

    [System.Runtime.InteropServices.DllImport("PDF2AutoCAD.dll", EntryPoint = "PDF2AutoCADClose", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
    private static extern uint Close_([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint docID);

    /// <summary>
    /// Unlike the other entry points this returns no error code, so UnInitialize cannot report
    /// failure.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("PDF2AutoCAD.dll", EntryPoint = "PDF2AutoCADUnInitialize", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    private static extern void UnInitialize_();
    
    /// <summary>
    /// Any Document not yet closed still holds a native handle at this point, so documents should
    /// be closed first.
    /// </summary>
    public static void UnInitialize()
    {
        UnInitialize_();
    }

    /// <summary>
    /// Holds one native document handle from construction until Close. The class is nested so it
    /// can reach the private native declarations and Verify.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// If Open_ fails, Verify throws from the constructor, and docID stays 0, so the finalizer
        /// of the half-built object calls nothing native.
        /// </summary>
        public Document(string inFilePath, string templateFilePath = "", string password = "")
        {
            Verify(Open_(inFilePath, ref docID, templateFilePath, password));
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread, possibly after UnInitialize, where the
        /// native close fails; that failure is dropped here, since an exception thrown from a
        /// finalizer ends the process. Calling Close explicitly avoids depending on this.
        /// </summary>
        ~Document()
        {
            try
            {
                Close();
            }
            catch (IXRORIO.Exception)
            {
            }
        }

        /// <summary>
        /// The count comes from the native library on every call and is not cached. Which page
        /// number is the first is set by the native side.
        /// </summary>
        public uint GetPagesNum()
        {
            // The starting value is only a placeholder for the ref argument; it is returned only
            // when the call succeeds.
            uint pagesNum = 0;
            Verify(GetPagesNum_(docID, ref pagesNum));
            GC.KeepAlive(this);
            return pagesNum;
        }

        /// <summary>
        /// Page numbers are passed to the library unchecked, so an out-of-range value is caught
        /// only as a native error code.
        /// </summary>
        public void SelectPage(uint pageNo)
        {
            Verify(SelectPage_(docID, pageNo));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Neither bound nor their order is checked here; validation is left to the native call.
        /// </summary>
        public void SelectPageRange(uint firstPageNo, uint lastPageNo)
        {
            Verify(SelectPageRange_(docID, firstPageNo, lastPageNo));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Clears any page or range selection made earlier on this document.
        /// </summary>
        public void RemoveSelection()
        {
            Verify(RemoveSelection_(docID));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Converts the pages currently selected. The template may differ from the one given at
        /// Open.
        /// </summary>
        public void Convert(string outDirPath, string baseFileName, Format format, string templateFilePath = "")
        {
            Verify(Convert_(docID, outDirPath, baseFileName, (byte)format, templateFilePath));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Close can be called more than once: after the first success docID is 0 and later calls
        /// do nothing.
        /// </summary>
        public void Close()
        {
            if (docID != 0)
            {
                // If the native close fails, Verify throws before the next line runs, so docID
                // keeps its value and a later Close or the finalizer tries again.
                Verify(Close_(docID));
                docID = 0;
            }
        }

        /// <summary>
        /// 0 means no open handle; it is also the default for a field, so a Document whose Open
        /// failed is already treated as closed.
        /// </summary>
        uint docID;
    }
    #endregion
}

namespace IXRORIO
{
    /// <summary>
    /// Carries the native error code. No message is passed to the base class, so Message holds only
    /// the default text, and callers should read GetErrorCode.
    /// </summary>
    public class Exception : System.Exception
    {
        /// <summary>
        /// Values follow the native numbering in blocks starting at 1, 1001, 2001, 3001 and 4001.
        /// Each member after a block start is one more than the member before it, so adding or
        /// reordering members inside a block shifts every code after it.
        /// </summary>
        public enum ErrorCode : uint
        {
            /// <summary>
            /// The enum starts at 1 because 0 means success and never reaches this type through
            /// Verify.
            /// </summary>
            Unknown = 1,                                  ///< An unknown error occurred
            WrongParam,                                   ///< One of the API calls was called with incorrect parameters
            WrongFormat,                                  ///< A file has wrong format
            NoLicense,                                    ///< No valid license found
            UnrecognizedFileType,                         ///< File is not supported
            ItemtNotFound,                                ///< A standard request item requested not available
            NotInitialized,                               ///< No initialization has been done before calling the conversion library
            Inconsistency,                                ///< An internal inconsistency occurred
            Busy,                                         ///< The object required is busy
            CELWrongParam = 1001,                         ///< One of the API calls was called with incorrect parameters
            CELSystem,                                    ///< System-dependent error
            CELNotEnoughResources,                        ///< Resources required for the operation are not enough
            CELFileSystem,                                ///< A file-system error occurred
            CELNotEnoughMemory,                           ///< Not enough memory to satisfy the request
            CELWrongFormat,                               ///< A file has wrong format
            CELItemNotFound,                              ///< An item requested not available
            CELItemAlreadyExists,                         ///< Attempt to add an Item with an existing key
            CELExternalResourceNotFound,                  ///< External resource (such as a resource dll) not found
            CELInconsistency,                             ///< An internal inconsistency occurred
            CELUnknown,                                   ///< An unknown error occurred
            CELNotInitialized,                            ///< No initialization has been done before calling the conversion library
            CELOperationNotAvailable,                     ///< Operation not available in current environment
            CELAborted,                                   ///< Aborted by AbortProc
            CELJavaScriptEngineFailure,                   ///< JavasScript engine creation failed
            LMLWrongParam = 2001,                         ///< One of the API calls was called with incorrect parameters
            LMLWrongFormat,                               ///< A file has the wrong format
            LMLItemNotFound,                              ///< An item requested not available
            LMLInconsistency,                             ///< An internal inconsistency occurred
            LMLUnknown,                                   ///< An unknown error occurred
            LMLOperationNotAvailable,                     ///< Operation not available in current configuration
            LMLInvalidPIN,                                ///< Pin invalid
            LMLMissingUpgradePINBro,                      ///< Missing upgrade pin bro
            LMLClockTampering,                            ///< Clock tampering
            LMLDataTampering,                             ///< Pin/licence data were tempered
            LMLBadLicense,                                ///< License invalid
            PCVUnknown = 3001,                            ///< An unknown error occurred
            PCVNotImplemented,                            ///< Feature not implemented
            PCVNotEnoughMemory,                           ///< Operation requires more memory
            PCVOutOfRange,                                ///< Value passed to API is out of valid range
            PCVInconsistency,                             ///< A internal consistency check failed
            PCVItemNotFound,                              ///< Requested resource not found
            PCVWrongParam,                                ///< Incorrect parameter passed to API
            PCVOperationNotAvailable,                     ///< Operation not available in current configuration
            PCVNotInitialized,                            ///< The engine has not been initialized
            PCVNotEnoughResources,                        ///< Not enough resources required for the operation
            PCVWrongFormat,                               ///< A file has the wrong format
            PCVExternalResourceNotFound,                  ///< External resource (such as a resource DLL) not found
            PCVAborted,                                   ///< Aborted by AbortProc
            PCVTeighaEngineFailure,                       ///< Teigha engine failure
            PCVOutDocCannotFitData,                       ///< The input document cannot fit the data, as some features are not available in the selected version.
            PCVNothingToConvert,                          ///< Source file contains nothing to convert.
            PCVFeatureNotAvailable,                       ///< Feature not available in the current configuration
            PCVMLCannotTrain,                             ///< This tool cannot create a new matching model
            PCVMLUncertainMatch,                          ///< A font matching task produced multiple matches with the same level of confidence
            PCVPDFStructure,                              ///< PDF file has incorrect structure
            PCVPDFSyntax,                                 ///< PDF file has incorrect syntax
            PCVFileCreate,                                ///< Cannot create a file
            PCVFileOpen,                                  ///< Cannot open a file
            PCVFileSave,                                  ///< An error occurred while saving a file
            PCVFileIO,                                    ///< A file input/output operation failed.
            PCVOCREngineFailure,                          ///< OCR engine failure
            PCVOCRLicense,                                ///< OCR engine license failure
            PCVOCREngineLoad,                             ///< OCR load failed.
            PCVOCREngineModules,                          ///< OCR modules presence failure
            PCVOCRImageLoad,                              ///< OCR image loading failure
            PCVOCRImagePreProcessing,                     ///< OCR image preprocessing failure
            PCVOCRLanguageSupport,                        ///< OCR language not supported
            PCVOCRPageRecognition,                        ///< OCR recognition failure
            PCVOCRPageSynthesis,                          ///< OCR image loading failure
            PCVMSOfficeNotFound,                          ///< Microsoft Office not found
            PCVMSOfficeNotSupportedVersion,               ///< Microsoft Office version is not supported. MS Office 97 and earlier versions are not supported.
            PCVJavaScriptEngineFailure,                   ///< JavasScript engine creation failed
            PCVCannotMapCharacter,                        ///< Character to Unicode conversion failure.
            PCVObsoleteFeature,                           ///< Not available because the feature is declared obsolete
            PDLUnknown = 4001,                            ///< An unknown error occurred
            PDLNotImplemented,                            ///< Not implemented yet
            PDLNotEnoughMemory,                           ///< Requested operation requires more memory
            PDLOutOfRange,                                ///< Incorrect parameter passed to API
            PDLInconsistency,                             ///< An internal inconsistency occurred
            PDLObjectNotFound,                            ///< Requested object not found
            PDLObjectAlreadyExists,                       ///< A similar to the requested object already exists
            PDLWrongParam,                                ///< Incorrect parameter passed to API
            PDLSmallBuffer,                               ///< The buffer specified has not a suitable size
            PDLObjNotSupportedOperation,                  ///< The operation requested is not supported for this object
            PDLCannotMapCharacter,                        ///< A character in the document is not mapable
            PDLNotInitialized,                            ///< The engine has not been initialized
            PDLNotEnoughResources,                        ///< Not enough resources required for the operation
            PDLObjectBusy,                                ///< The object requested is busy
            PDLWrongFormat,                               ///< A wrong format occurred
            PDLMissingResource,                           ///< Some resources for an operation are missing
            PDLResourceDamaged,                           ///< Resource damaged
            PDLPDFStructure,                              ///< PDF file has incorrect structure
            PDLPDFSyntax,                                 ///< PDF file has incorrect syntax
            PDLPDFObjectDamaged,                          ///< PDF object has incorrect structure
            PDLPDFResourceDamaged,                        ///< PDF resource damaged
            PDLPDFStreamCorrupted,                        ///< PDF stream has incorrect structure
            PDLPDFUnsupportedFeature,                     ///< PDF document has features that are not supported
            PDLPDFCRTTableFull,                           ///< No more space in the crt table
            PDLPDFIncompatibleVersion,                    ///< PDF version is not compatible with the engine configuration
            PDLPDFWrongPassword,                          ///< A wrong password was provided
            PDLPDFNoSecHandler,                           ///< Encryption is present but no handler is available
            PDLPDFIncompatibleSecHandler,                 ///< The security handler is not compatible with the file
            PDLPSStructure,                               ///< PS file has incorrect structure
            PDLPSSyntax,                                  ///< PS file has incorrect syntax
            PDLPSStackUnderflow,                          ///< PS stack underflow
            PDLPSStackOverflow,                           ///< PS stack overflow
            PDLPSTypeCheck,                               ///< PS operand type check error
            PDLPSRangeCheck,                              ///< PS operand range error
            PDLPSUndefinedResult,                         ///< PS Error in the result of an arithmetic operation
            PDLImgUnrecognizedFormat,                     ///< Unrecognized format
            PDLFileOpen,                                  ///< File open failed
            PDLFileSave,                                  ///< A file save/write operation failed
            PDLFileCreate,                                ///< File creation failed
            PDLFileIO,                                    ///< A file I/O operation failed
            PDLFileReadOnly,                              ///< Trying to save on a readonly FileAdaptor
            PDLFileNotOpen,                               ///< An operation was attempted on a closed FileAdaptor
            PDLMMGeneralFailure,                          ///< Multi Master (for fonts) general failure
            PDLMMInconsistency,                           ///< Multi Master (for fonts) corrupted / not supported
            PDLFormNoData,                                ///< The source form has no data
            /// <summary>
            /// Codes are unchecked, so numbers in gaps between blocks or past this value can still
            /// appear in errorCode.
            /// </summary>
            Unmapped = 5001                               ///< Error contained in an external library and not mapped yet
        }

        protected ErrorCode errorCode;

        /// <summary>
        /// Used by Verify for raw native codes; the cast keeps any numeric value, named or not.
        /// </summary>
        public Exception(uint errorCode)
        {
            this.errorCode = (ErrorCode)errorCode;
        }

        public Exception(ErrorCode errorCode)
        {
            this.errorCode = errorCode;
        }

        public ErrorCode GetErrorCode()
        {
            return errorCode;
        }
    }
}
