using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TouchDesigner.ViewModels;
using System.Windows;

namespace TouchDesigner.CompileTools
{
    /// <summary>
    /// Records where one control item sits on a page. UniqueId, Type and Name are stored as given,
    /// without any check.
    /// </summary>
    internal class ControlItemPlacementInfo
    {
        private int _uniqueId;
        private ControlItemType _type;
        private string _name;
        private Rect _placementRect;

        public int UniqueId { get => _uniqueId; set => _uniqueId = value; }
        public ControlItemType Type { get => _type; set => _type = value; }
        public string Name { get => _name; set => _name = value; }
        public Rect PlacementRect { get => _placementRect; set => _placementRect = value; }


        /// <summary>
        /// Rect is a struct, so the ref argument is copied into PlacementRect. Later changes to the
        /// caller's variable do not reach this object.
        /// </summary>
        public ControlItemPlacementInfo(int uniqueId, ControlItemType type, string name, ref Rect placementRect)
        {
            UniqueId = uniqueId;
            Type = type;
            Name = name;
            PlacementRect = placementRect;
        }
        public ControlItemPlacementInfo(int uniqueId, ControlItemType type, string name, double x,double y, double width, double height)
        {
            UniqueId = uniqueId;
            Type = type;
            Name = name;
            // WPF's Rect constructor throws ArgumentException when width or height is negative, so
            // callers must pass sizes of zero or more.
            PlacementRect = new Rect(x,y,width, height);
        }
    }

    /// <summary>
    /// Holds both placement infos by reference, so changes made to either object later are seen
    /// through this pair.
    /// </summary>
    internal class PlacementCollisionPair
    {
        private ControlItemPlacementInfo _placementInfo1;
        private ControlItemPlacementInfo _placementInfo2;

        internal ControlItemPlacementInfo PlacementInfo1 { get => _placementInfo1; set => _placementInfo1 = value; }
        internal ControlItemPlacementInfo PlacementInfo2 { get => _placementInfo2; set => _placementInfo2 = value; }

        public PlacementCollisionPair(ControlItemPlacementInfo placementInfo1, ControlItemPlacementInfo placementInfo2)
        {
            PlacementInfo1 = placementInfo1;
            PlacementInfo2 = placementInfo2;
        }
    }

    /// <summary>
    /// Limits, file names and record sizes shared by the export. The Pos enums below give byte
    /// offsets inside the 1024-byte records sized here.
    /// </summary>
    public class TouchGlobals
    {
        /// <summary>
        /// Page numbers are stored in one byte. With 255 pages the valid numbers are 0..254,
        /// leaving 255 to mark the parameter structure in the PageNo header fields.
        /// </summary>
        public const int MaxPages = 255;
        public const int MaxControlItems = 64;


        /// <summary>  Path to touch sub folder relative to build folder from project root  </summary>
        public const string Relative_Compiler_Path = "compile";
        public const string SubTempPath = "tmp";
        public const string SubInfoPath = "info";

        /// <summary>
        /// These are arrays so they can be passed as filter lists. "p*.dat" picks only page
        /// exports, while "*.dat" takes every .dat file, page exports included.
        /// </summary>
        public static string[] ExportPageFileFilter      = new string[] { "p*.dat" };
        public static string[] ExportOverAllFileFilter = new string[] { "*.dat" };

        public const string ImageCollectionFile          = "ImgCollection.dat";
        public const string StructureInfoFile            = "StructureInfo.txt";

        public const string Export_FileExt = ".dat";      //< export file extension used in project directory "images" and "touch".   

        public const string Project_Export_File = "s";   //< export file name for project data used in project directory "touch"    
        /// <summary>
        /// String.Format fills {0} with the page number, e.g. page 12 gives "p12". With ".dat"
        /// added, such names match ExportPageFileFilter.
        /// </summary>
        public const string Page_Export_File = "p{0}";    //< export file name for page data used in project directory "touch"  
        
        /// <summary>
        /// Every record kind is 1024 bytes, so record n of a kind starts at n * 1024. Every offset
        /// in the Pos enums must stay below this size.
        /// </summary>
        public const int Project_Export_Size = 1024;     //< size of one export data set
        public const int Page_ImageAddresses_Size = 1024;  //< size of one export data set
        public const int Page_Structure_Size = 1024;     //< size of one export data set
        public const int Page_ControlItem_Size = 1024;  //< size of one export data set

        /// <summary>
        /// 66 records of 1024 bytes: 66 * 1024 = 67584 bytes set aside for image addresses and
        /// markers.
        /// </summary>
        public const int Max_ImageAddress_Block_Offset = 66 * Page_ImageAddresses_Size; //< size of the block for all image addresses and markers

        ///<summary>  Build export version of project saved when project is complete and compile succesfull </summary>
        public const string Relative_BuilExport_Path = "build_export";
        public const string BuildExportDetailsInfoFile = "BuildExportDetails.txt";


        /// <summary>
        /// Image numbers are single bytes and 255 means "no image", the 0x0ff value noted on the
        /// BmpNo fields. That leaves 0..254, which is 255 real indices, matching Max_Image_Count.
        /// </summary>
        public const int No_Image_Index = 255;
        public const int Max_Image_Count = 255;
        public const byte MemId = 0xFF;

        public const byte DefaultPageType = 1;

        /// <summary>
        /// Byte offset of the unused HWINPTR slot. It fills bytes 0..3 of every page and control
        /// header, before MemId at 4.
        /// </summary>
        public const int HWINPTR = 0;

        /// <summary>
        /// These values are written to the U8 CtrlType header byte. They are not contiguous (3, 4,
        /// 7, 8 and 9 are not assigned here), and renumbering one changes the byte written into
        /// exported files.
        /// </summary>
        public const byte Type_LnkBtn = 1;
        public const byte Type_DimBtn = 2;
        public const byte Type_PushBtn = 5;
        public const byte Type_BitmapValue = 6;
        public const byte Type_Slider = 10;
        public const byte Type_SliderView = 11;
        public const byte Type_ValueEdit = 12;
        public const byte Type_Bargraph = 13;
        public const byte Type_SwTime = 14;
        public const byte Type_ColorBtn = 15;
        public const byte Type_ColorEdit = 16;
        public const byte Type_LnkMenu = 17;

        /// <summary>
        /// Matches the 16 entries per menu level laid out in LnkMenuPos.
        /// </summary>
        public const int MaxLinkMenuSubItems = 16;// max 3 level

        public const string Seg_File_Ext                   = ".dat";
        /// <summary>
        /// Codes for the U16 field at Seg_RGBA_Type_Pos. The RRGGBB form pairs with 24 bits per
        /// pixel and RRGGBBAA with 32.
        /// </summary>
        public const ushort Seg_Header_Type_RRGGBB         = 0x11;
        public const ushort Seg_Header_Type_RRGGBBAA       = 0x10;
        public const ushort Seg_Header_Type_BitPerPix24    = 24;
        public const ushort Seg_Header_Type_BitPerPix32    = 32;
        public const int Seg_Header_Length                 = 16;
        public const byte Seg_Header_Type_BMP_0            = 0x42;
        public const byte Seg_Header_Type_BMP_1            = 0x4d;
        /// <summary>
        /// Positions inside the 16-byte header, with bytes 0 and 1 before the first named field.
        /// Each field is 2 bytes wide, and the reserved field at 12 fills bytes 12..15 up to
        /// Seg_Header_Length.
        /// </summary>
        public const int Seg_RGBA_Type_Pos                 = 2;
        public const int Seg_PixelWidth_Pos                = 4;
        public const int Seg_PixelHeight_Pos               = 6;
        public const int Seg_Stride_Pos                    = 8;
        public const int Seg_BitPerPixel_Pos               = 10;
        public const int Seg_Reserved_Pos                  = 12;

    }


    /// <summary>
    /// Handler for cleaning up file trash in export directories.
    /// </summary>
    public class TrashHandler
    {

        #region private Fields
        private string _cleanupPath = null;
        private IEnumerable<string> _usedFiles;
        private bool _recursive = false;
        private bool _stateOk = false;
        private int _processedFiles = 0;
        /// <summary>
        /// Text is only kept here while a log collection is set. The error and warning counters
        /// count either way.
        /// </summary>
        private List<string> _operationDetails = new List<string>();
        /// <summary>
        /// This is the caller's collection: it is cleared when a handler is built and appended to
        /// by Start.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<String> _logLines = null;
        private int _errors = 0;
        private int _warnings = 0;
        private string message;
        #endregion // private Fields

        #region public Properties

        /// <summary>
        /// State Succes = Ok
        /// </summary>
        public bool StateOk { get => _stateOk; set => _stateOk = value; }
        #endregion // public Properties





        #region Constructor

        /// <summary>
        /// With no path and no used-file list, Start fails on the first precondition and returns
        /// false without logging anything.
        /// </summary>
        public TrashHandler()
        {
            _recursive = false;
            ResetStatus();
        }

        /// <summary>
        /// usedFiles holds bare file names that are compared with FileInfo.Name, e.g. "p3.dat", not
        /// full paths. The comparison is ordinal for a plain list or array, unless the collection
        /// brings its own comparer.
        /// </summary>
        public TrashHandler(string cleanupPath, bool recursive, IEnumerable<string> usedFiles, System.Collections.ObjectModel.ObservableCollection<String> logLines)
        {
            _recursive = recursive;
            _cleanupPath = cleanupPath;
            _usedFiles = usedFiles;
            _logLines = logLines;
            ResetStatus();
        }

        /// <summary>
        /// Clears the caller's log too, so lines already in it are lost. Only the constructors call
        /// this, so errors from an earlier run on the same instance keep StateOk false.
        /// </summary>
        private void ResetStatus()
        {
            StateOk = false;
            _processedFiles = 0;
            _warnings = 0;
            _errors = 0;
            if (_logLines != null)
                _logLines.Clear();
        }

        /// <summary>
        /// The count always rises, but warnings never change StateOk; they only add a suffix to the
        /// Ok line.
        /// </summary>
        private void AddWarning(string text)
        {
            if (_logLines != null)
            {
                text = "Warning: " + text;
                _logLines.Add(text);
                _operationDetails.Add(text);
            }
            _warnings++;
        }

        /// <summary>
        /// Every error, logged or not, stops Start from setting StateOk to true.
        /// </summary>
        private void AddError(string text)
        {

            if (_logLines != null)
            {
                text = "Error: " + text;
                _logLines.Add(text);
                _operationDetails.Add(text);
            }
            _errors++;
        }

        /// <summary>
        /// Cleanup of directory ( delete )
        ///     compares files in the directory with list of used files
        /// </summary>
        private void CleanupUnusedFiles()
        {
            // Configuration errors are logged and then thrown. Start catches them and reports
            // failure, so nothing gets deleted.
            if (System.String.IsNullOrEmpty(_cleanupPath))
            {
                message = "The cleanup path is undefined";
                AddError(message);
                Console.Error.WriteLine(message);
                throw new ArgumentNullException(message);
            }


            var trash = new DirectoryInfo(_cleanupPath);
            // Exists returns false instead of throwing when the folder is missing or unreachable,
            // hence this explicit check.
            if (!trash.Exists)
            {
                message = "Cleanup path does not exist or could not be found: " + _cleanupPath;
                AddError(message);
                Console.Error.WriteLine(message);
                throw new DirectoryNotFoundException(message);
            }

            // An empty list is accepted and means every file in the folder gets deleted.
            if (_usedFiles == null)
            {
                message = "The used file filter set is undefined";
                AddError(message);
                Console.Error.WriteLine(message);
                throw new ArgumentNullException(message);
            }

            FileInfo[] files = null;
            if (!System.String.IsNullOrEmpty(_cleanupPath))
            {
                try
                {
                    // GetFiles lists only the top directory, so subfolders and their files are
                    // never touched.
                    files = trash.GetFiles();
                }
                catch (Exception e)
                {
                    // A listing failure is logged as an error but not thrown. The run then ends
                    // with StateOk false and no deletions.
                    message = "Source file access error: " + _cleanupPath + " - " + e.Message;
                    AddError(message);
                }
                if (files != null && files.Length > 0)
                {
                    foreach (FileInfo fi in files)
                    {
                        try
                        {
                            // Only names in the used set survive. Every other file in the folder
                            // is deleted, including files the export did not create.
                            if (_usedFiles.Contains(fi.Name))
                                continue;       // file is in use do not delete

                            // Delete throws for read-only or locked files. That error is logged
                            // per file and the loop moves on to the next one.
                            fi.Delete();
                            message = "Delete would be done for: " + String.Format("{0}", 	fi.Name);
                            Console.Error.WriteLine(message);
                            // Counts only files whose Delete returned without throwing.
                            _processedFiles++;
                        }
                        catch (Exception e)
                        {
                            message = "Delete error: " + fi.Name + " - " + e.Message;
                            AddError(message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Start the processing
        /// </summary>
        async public Task<bool> Start()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            try
            {
                tcs.SetResult(StateOk);
                if (_logLines != null)
                {
                    // Start and finish times are local time in the current culture's long time
                    // format.
                    DateTime started = DateTime.Now;
                    message = ">>> Cleanup start: " + started.ToLongTimeString() + " <<<";
                    _logLines.Add(message);
                }
                await Task.Run(() =>
                {
                    try
                    {
                        CleanupUnusedFiles();

                        // StateOk becomes true only when no error was recorded. A single failed
                        // delete makes the whole run report failure even though other files were
                        // removed.
                        if (_errors <= 0)
                            StateOk = true;
                    }
                    catch (Exception ex)
                    { 
                        // Precondition exceptions from CleanupUnusedFiles end here and are not
                        // passed on to the caller.
                        StateOk = false; 
                    }
                    if (StateOk)
                    {

                        if (_logLines != null)
                        {
                            message = "File Cleanup: Ok";
                            if (_warnings > 0)
                                message += " (mit Warnungen)";
                            _logLines.Add(message);
                        }
                    }
                    else
                    {
                        if (_logLines != null)
                        {
                            message = "File Cleanup: Abbruch mit Fehler";
                            _logLines.Add(message);
                        }
                    }
                    // The deletion count is logged in both outcomes, e.g. "Gelöschte Files: 0"
                    // after a failed precondition.
                    if (_logLines != null)
                    {
                        { _logLines.Add("Gelöschte Files: " + _processedFiles); }
                    }
                });

            }
            catch (Exception ex)
            {
                tcs.SetResult(false);
            }
            // This line is added after the await, so it always follows every line written inside
            // the task.
            if (_logLines != null)
            {
                DateTime finished = DateTime.Now;
                message = ">>> Cleanup beendet: " + finished.ToLongTimeString() + " <<<";
                _logLines.Add(message);
            }
            // Failures come back as false rather than as an exception, so callers must check the
            // result.
            return StateOk;
        }
        #endregion
    }


    /// <summary>
    /// Common 8-byte header at the start of every control record. Control fields begin at Last (8),
    /// which is why every control enum below adds 8 to its offsets.
    /// </summary>
    internal enum CtrlPos
    {
        /// <summary>
        /// Bytes 0..3 are kept for this slot, so the one-byte fields start at 4.
        /// </summary>
        HWINPTR = 0, 	///< - not used  
        MemId = 0 + 4,  ///< - [U8] ID of memory  (0=RAM , 1=Flash, ..)
        PageNo = 1 + 4,  ///< - [U8] page no 0..254	(255 = Parameter structure)
        CtrlNo = 2 + 4,  ///< - [U8] control no 0..254	(255 = page structure)
        CtrlType = 3 + 4,  ///< - [U8] control type

        /// <summary>
        /// 4 + 4 = 8 header bytes.
        /// </summary>
        Last = 4 + 4  ///< number of bytes for undefined control
    }

    //project structure definition
    internal enum PrjPos
    {
        /// <summary>
        /// Offsets in the 1024-byte project record. It has no common 8-byte header, so its fields
        /// start at 0.
        /// </summary>
        StartPageNo = 0,            ///< - [U8] number of the start page
        TouchOrientation = 1,       ///< - [U8] orientation of the touch display
        Reserve_a = 2,              ///< - [U8] not used
        Reserve_b = 3,              ///< - [U8] not used
        MajorVersion = 4,           ///< - [U8]
        MinorVersion = 5,           ///< - [U8]
        BuildVersion = 6,           ///< - [U8]
        Reserve_c = 7,              ///< - [U8] not used
        /// <summary>
        /// 64 bytes of caption text, 8..71, so the next field starts at 72.
        /// </summary>
        PwCaptionTextInput = 8,     ///< - [U8x64]
        /// <summary>
        /// The U16 fields take two bytes each: 72, 74, 76 and 78.
        /// </summary>
        PwPrirorioAddr_16 = 72,       ///< - [U16]
        PwDisplayRot180_16 = 74,    ///< - [U16]
        PwSaveMarkerBanks_16 = 76,  ///< - [U16]
        PwSpecial2_16 = 78,         ///< - [U16]
        /// <summary>
        /// 15 bytes, 80..94, leaving 95 spare before the U16 at 96.
        /// </summary>
        PrirorioPageNoForId0 = 80,    ///< - [U8x15]
        Reserve_page = 95,          ///< - [U8] not used
        PieperFrequency_16 = 96,    ///< - [U16]
        Reserve_pieper_1 = 98,      ///< - [U8] not used
        Reserve_pieper_2 = 99,      ///< - [U8] not used
        /// <summary>
        /// Four U32 values at 100, 104, 108 and 112, each on a multiple of 4.
        /// </summary>
        PieperSignalPulsAnzahl0 = 100,  ///< - [U32]
        PieperSignalPulsOn0 = 104,      ///< - [U32]
        PieperSignalPulsOff0 = 108,     ///< - [U32]
        PieperSignalPauseTime0 = 112,   ///< - [U32]
        PrirorioTagNormalDisplayHelligkeit = 116,     ///< - [U8]
        PrirorioTagAktivDisplayHelligkeit = 117,      ///< - [U8]
        PrirorioNachtNormalDisplayHelligkeit = 118,   ///< - [U8]
        PrirorioNachtAktivDisplayHelligkeit = 119,    ///< - [U8]
        PrirorioDisplayHelligkeitAktivTime = 120,    ///< - [U8]
        FunctionAx5 = 121,          ///< - [U8]
        SpecialPageNo = 122,        ///< - [U8]
        Reserve_dh3 = 123,          ///< - [U8] not used
        /// <summary>
        /// Palette entries are U32, so entry n would sit at 124 + 4 * n.
        /// </summary>
        DefaultColorPalette0 = 124, ///< - [U32] first entry of the default color palette
    }

    //page structure definition
    internal enum PageStructPos
    {
        //============  Common header Data =============	
        HWINPTR = 0,			///< - not used       
        /// <summary>
        /// Same layout as the CtrlPos header except bytes 6 and 7, which hold ItemCount and
        /// PageType for a page.
        /// </summary>
        MemId = (0 + 4),		///< - [U8] ID of memory  (0=RAM , 1=Flash, ..)
        PageNo = (1 + 4),		///< - [U8] page no 0..254	(255 = Parameter structure)
        ItemCount = (2 + 4),		///< - [U8] number of control items on the page
        PageType = (3 + 4),		///< - [U8] page type

        //============  Page specific Data =============
        UniqueImageCount = (0 + 8),         ///< - [U8] number of images used by the page
        TimeoutTargetNo = (1 + 8),          ///< - [U8] page number to switch to on timeout
        BkImageAddressNo = (2 + 8),         ///< - [U8] background image address number
        WaitScanCycleAfterTouch = (3 + 8),  ///< - [U8]
        /// <summary>
        /// This U32 covers 12..15, after the four single bytes at 8..11.
        /// </summary>
        Timeout = (4 + 8),                  ///< - [U32] timeout
        PageIdPrirorio = (8 + 8),             ///< - [U8]
        Page_reserve_1 = (9 + 8),           ///< - [U8] not used
        Page_reserve_2 = (10 + 8),          ///< - [U8] not used
        Page_reserve_3 = (11 + 8),          ///< - [U8] not used
        /// <summary>
        /// Three U32 values, 20..31, so SpecialValue1 starts at 32.
        /// </summary>
        Reserve_ui32x3 = (12 + 8),          ///< - [U32x3] not used

        SpecialValue1 = (24 + 8),           ///< - [U32]
        SpecialValue2 = (28 + 8),           ///< - [U32]
        SpecialPageMode = (32 + 8),         ///< - [U8]
        Sonder_reserve_a = (33 + 8),        ///< - [U8] not used
        Sonder_reserve_b = (34 + 8),        ///< - [U8] not used
        Sonder_reserve_c = (35 + 8),        ///< - [U8] not used

        /// <summary>
        /// Eight-entry arrays stored back to back: X at 44, Y at 76, font numbers at 108, alignment
        /// at 116, colors at 124 and text from 156.
        /// </summary>
        SpTextPosX0 = (36 + 8),                         ///< - [U32[8]]
        /// <summary>
        /// A U32 array of 8 entries takes 4 * 8 = 32 bytes; a U8 array of 8 takes 8 bytes.
        /// </summary>
        SpTextPosY0 = (SpTextPosX0 + (4 * 8)),          ///< - [U32[8]]
        SpTextTouchFontNo0 = (SpTextPosY0 + (4 * 8)),   ///< - [U8[8]]
        SpTextAlign0 = (SpTextTouchFontNo0 + 8),        ///< - [U8[8]]
        SpTextColor0 = (SpTextAlign0 + 8),              ///< - [U32[8]]
        /// <summary>
        /// Text starts at 156, and everything after it must fit within Page_Structure_Size (1024).
        /// </summary>
        SpText0 = (SpTextColor0 + (4 * 8)),             ///< - text data
    }


    internal enum LnkBtnPos
    {
        /// <summary>
        /// Offsets include the 8-byte control header, so Pwd at 8 is the first byte after
        /// CtrlType.
        /// </summary>
        Pwd = 0 + 8,//					///< - [U16] password value or password entry code
        Reserve_Pwd = 2 + 8,			///< - [U16]

        Reserve1_16 = 4 + 8,      ///<
        Reserve2_16 = 6 + 8,      ///< 

        /* ========== General  ========== */
        CtrlPosX = 8 + 8,			///< - [U32] X-Position of bitmap to be shown
        CtrlPosY = 12 + 8,			///< - [U32] Y-Position of bitmap to be shown
        CtrlSizeX = 16 + 8,		    ///< - [U32] Width of bitmap
        CtrlSizeY = 20 + 8,		    ///< - [U32] Height of bitmap

        BmpPosXInactive = 24 + 8, 	///< - [U32] X-Position of bitmap inside bitmap segment
        BmpPosYInactive = 28 + 8,	///< - [U32] Y-Position of bitmap inside bitmap segment
        BmpPosXActive = 32 + 8, 	///< - [U32] X-Position of bitmap inside bitmap segment
        BmpPosYActive = 36 + 8,	    ///< - [U32] Y-Position of bitmap inside bitmap segment

        PressedColor = 40 + 8, 	    ///< - [U32] color of pressed touch area
        BmpNoInactive = 44 + 8, 	///< - [U8] number of bitmap segment - inactive
        BmpNoActive = 45 + 8, 	    ///< - [U8] number of bitmap segment - active

        LinkPageNoActive = 46 + 8,	///< - [U8] page number for page switch on active
        LinkPageNoInactive = 47 + 8,	///< - [U8] page number for page switch on inactive
        PressedMode = 48 + 8,		///< - [U8] 0 - no graying 1 - disabled on press 2 = grey when pressed (but not active) 3 = always visible bitmap
        Reserve_a = 49 + 8,    	///< - [U8] not used
        Reserve_b = 50 + 8, 	    ///< - [U8] not used
        Reserve_c = 51 + 8, 	    ///< - [U8] not used
        Obj_data_source = 52 + 8, 	///< - [U8] display data source 0=CIF, 1=Client, 2=CIF_Test, 3=Client_Test, ff=off, 100=Object 
        Obj_data_source_m_nr = 53 + 8,	///< - [U8] nr of mb master 
        Obj_data_source_bit_nr = 54 + 8,	///< - [U8] bit nr
        Obj_data_source_scan_mode = 55 + 8, ///< - [U8] not used, tbd. 
        /// <summary>
        /// Four U32 values, 64..79, so Sp_page_mode starts at 80 and the record's last used byte is
        /// 83.
        /// </summary>
        Reserve_ui32x4 = 56 + 8,		///< - [U32x4] not used
        Sp_page_mode = 72 + 8,		///< - [U8] activation mode clock
        Sp_page_nr_rm_off = 73 + 8,	///< - [U8] navigation code Z: rm_off
        Sp_page_nr_rm_on = 74 + 8,	///< - [U8] navigation code X: rm_on
        Sp_param_1 = 75 + 8,		///< - [U8] usage mode U: 0:normal; 1:display; 2:key
    }

    internal enum DimBtnPos
    {
        //============  Control specific Data =============
        CtrlPosX = (0 + 8 + 0),        ///< - [U32] X-Position of bitmap to be shown
        CtrlPosY = (4 + 8 + 0),        ///< - [U32] Y-Position of bitmap to be shown
        CtrlSizeX = (8 + 8 + 0),       ///< - [U32] Width of Bitmap
        CtrlSizeY = (12 + 8 + 0),      ///< - [U32] Height of Bitmap
        BmpPosX0 = (16 + 8 + 0),      ///< - [U32] X-Position of Bitmap into Bitmap-Segment, wird ignoriert bei Größe=0
        BmpPosY0 = (20 + 8 + 0),      ///< - [U32] Y-Position into Bitmap-Segment
        BmpPosX1 = (24 + 8 + 0),      ///< - [U32] X-Position of Bitmap into Bitmap-Segment, wird ignoiert wenn weiterer Image-Typ vorhanden
        BmpPosY1 = (28 + 8 + 0),      ///< - [U32] Y-Position into Bitmap-Segment
        /// <summary>
        /// 0x0ff here is TouchGlobals.No_Image_Index.
        /// </summary>
        BmpNo0 = (32 + 8 + 0),      ///< - [U8] Bitmit No bei Image-Typ 0 ( 0x0ff => no Image )
        BmpNo1 = (33 + 8 + 0),      ///< - [U8] Bitmit No bei Image-Typ 1 ( 0x0ff => no Image, gleiche aus MB wird verwendet )
        TargetObjectNo = (34 + 8 + 0),   ///< - [U8] Target ObjektID, die dimmen kann (muss vom Typ Dimmer sein = Typ 15) 
        DimStepSlowMumSteps = (35 + 8 + 0),    ///< - [U8] Anzahl der Schritte bei Slow Mode, bevor ein Fast-Step ausgeführt wird 
        /// <summary>
        /// The five U32 timing and step values sit back to back at 44..63, so Obj_data_source lands
        /// on 64.
        /// </summary>
        TimeFirstStepMs_32 = (36 + 8 + 0),    ///< - [U32] Zeitverzögerung bis der erste weitere Schritt (zusätzlich zum Klick-Step) ausgeführt wird 
        TimeRepNextStepsMs_32 = (40 + 8 + 0),    ///< - [U32] Wiederhollrate des Dimmens (in ms) wenn Touch-Fläche gedrückt wird
        DimStepOnClicked_32 = (44 + 8 + 0),    ///< - [U32] Wert des Dim-Steps wenn Link-Fläche angeklickt wird
        DimStepSlow_32 = (48 + 8 + 0),    ///< - [U32] Wert des Dim-Steps im Slow-Modus
        DimStepFast_32 = (52 + 8 + 0),    ///< - [U32] Wert des Dim-Steps im Fast-Modus

        Obj_data_source = (56 + 8 + 0), 	///< - [U8] display data source 0=CIF, 1=Client, 2=CIF_Test, 3=Client_Test, ff=off, 100=Object 
        Obj_data_source_m_nr = (57 + 8 + 0),	///< - [U8] nr of mb master 
        Obj_data_source_bit_nr = (58 + 8 + 0),	///< - [U8] bit nr
        Obj_data_source_scan_mode = (59 + 8 + 0),  ///< - [U8] not used, tbd. 

        Reserve_a_ui8 = (60 + 8 + 0),    ///< - [U8] not used
        Reserve_b_ui8 = (61 + 8 + 0),    ///< - [U8] not used

        UseGlowEffect = (62 + 8 + 0),    ///< - [U8] Grafischer Effect (Leuchten) der bei Active ausgeführt wird
        PressedMode = (63 + 8 + 0),    ///< - [U8] 0 - no graying 1 - disabled on press 2 = grey when pressed (but not active) 3 = always visible bitmap
        /// <summary>
        /// This U32 covers 72..75, and the reserve after it starts at 76.
        /// </summary>
        PressedColor = (64 + 8 + 0),    ///< - [U32] Color what is used for touch and press visualisation

        Reserve_x_ui32x4 = (68 + 8 + 0),    ///< - [U32] not used, maximum up to 512 bytes
    }

    //Bitmap value parameter
    internal enum BitmapValuePos
    {
        //============  Control specific Data =============
        CtrlPosX = (0 + 8 + 0),        ///< - [U32] X-Position of bitmap to be shown
        CtrlPosY = (4 + 8 + 0),        ///< - [U32] Y-Position of bitmap to be shown
        CtrlSizeX = (8 + 8 + 0),       ///< - [U32] Width of Bitmap
        CtrlSizeY = (12 + 8 + 0),      ///< - [U32] Height of Bitmap

        /// <summary>
        /// Three U32[8] arrays of 32 bytes each: X at 24, Y at 56 and values at 88.
        /// </summary>
        BmpPosX0 = (16 + 8 + 0),       ///< - [U32[8]] X-Position of Bitmap0 into Bitmap-Segment, wird ignoriert bei Größe=0
        BmpPosY0 = (BmpPosX0 + (4 * 8) + 0),       ///< - [U32[8]] Y-Position into Bitmap-Segment
        BmpValue0 = (BmpPosY0 + (4 * 8) + 0),       ///< - [U32[8]] Value for bitmap 0 state,  

        /// <summary>
        /// Eight U8 entries, 120..127, so BmpPosOffX starts at 128.
        /// </summary>
        BmpNo0 = (BmpValue0 + (4 * 8) + 0),       ///< - [U8[8]] next_index, have to be in sequence
        /// <summary>
        /// From here each offset is chained to the one before. Inserting a field shifts every later
        /// field and changes the exported layout.
        /// </summary>
        BmpPosOffX = (BmpNo0 + 8),      ///< - [U32] 0 or X-Position of Start_Bitmap0 to addr bitmap1-N into Bitmap-Segment,
        BmpPosOffY = (BmpPosOffX + 4),   ///< - [U32] 0 or Y-Position of Start_Bitmap0 to addr bitmap1-N into Bitmap-Segment,
        BmpOffNo = (BmpPosOffY + 4),   ///< - [U8] Bitmap_No for 1-N entries

        Reserve_a1 = (BmpOffNo + 1),      ///< - [U8]   not used (BmpNo_index_off / PressedColor)

        UsePushValue = (Reserve_a1+1),      ///< - [U8] all messages are the same byte
        PressedMode = (UsePushValue + 1),      ///< - [U8] mode for pressed
        /// <summary>
        /// PressedColor lands at 140, PushValue at 144, ToggleValue at 148 and Obj_data_source at
        /// 152.
        /// </summary>
        PressedColor = (PressedMode + 1),        ///< - [U32] color of touch area while pressed
        PushValue = (PressedColor + 4),        ///< - [U32] value what is pushed if Button Mode Push
        ToggleValue = (PushValue + 4),        ///< - [U32] value what is pushed if Button Mode Toggle

        Obj_data_source = (ToggleValue + 4), 	///< - [U8] display data source 0=CIF, 1=Client, 2=CIF_Test, 3=Client_Test, ff=off, 100=Object 
        Obj_data_source_m_nr = (Obj_data_source + 1),	///< - [U8] nr of mb master 
        Obj_data_source_bit_nr = (Obj_data_source_m_nr + 1),	///< - [U8] bit nr
        Obj_data_source_format = (Obj_data_source_bit_nr + 1),  ///< - [U8] 0 = Bit, 1 = Byte, 2 = UInt16, 3 = UInt32, ...?
        Obj_data_source_scan_mode = (Obj_data_source_format + 1),  ///< - not used, tbd. 

        /// <summary>
        /// The child numbers sit at 157 and 158, and the U32x4 reserve then starts at 160.
        /// </summary>
        Obj_child_1_nr = (Obj_data_source_scan_mode + 1), ///< - maximal zulässige 8 Kinder 
        Obj_child_2_nr = (Obj_child_1_nr + 1), ///< - maximal zulässige 8 Kinder 

        Reserved_b = (Obj_child_2_nr + 1),      ///< - [U8] not used

        Reserve_x_ui32x4 = (Reserved_b + 1),      ///< - [U32x4] not used, maximum up to 512 bytes
    }

    //push button parameter
    internal enum PushBtnPos
    {
        //============  Control specific Data =============
        CtrlPosX = (0 + 8 + 0),        ///< - [U32] X-Position of bitmap to be shown
        CtrlPosY = (4 + 8 + 0),        ///< - [U32] Y-Position of bitmap to be shown
        CtrlSizeX = (8 + 8 + 0),       ///< - [U32] Width of Bitmap
        CtrlSizeY = (12 + 8 + 0),      ///< - [U32] Height of Bitmap
        /// <summary>
        /// Bitmap 1 comes before bitmap 0 here, the reverse of DimBtnPos, and BmpNo1 and BmpNo0
        /// keep that order at 44 and 45.
        /// </summary>
        BmpPosX1 = (16 + 8 + 0),      ///< - [U32] X-Position of Bitmap1 into Bitmap-Segment, wird ignoriert bei Größe=0
        BmpPosY1 = (20 + 8 + 0),      ///< - [U32] Y-Position into Bitmap-Segment
        BmpPosX0 = (24 + 8 + 0),      ///< - [U32] X-Position of Bitmap0 into Bitmap-Segment, wird ignoriert bei Größe=0
        BmpPosY0 = (28 + 8 + 0),      ///< - [U32] Y-Position into Bitmap-Segment

        PressedColor = (32 + 8 + 0),      ///< - [U32] Color what is used for press visualisation
        BmpNo1 = (36 + 8 + 0),      ///< - [U8] Bitmit No bei Image-Typ 0 ( 0x0ff => no Image, gleiche aus MB wird verwendet)
        BmpNo0 = (37 + 8 + 0),      ///< - [U8] Bitmit No bei Image-Typ 1 ( 0x0ff => no Image )
        PressedMode = (38 + 8 + 0),      ///< - [U8] 0 - no graying 1 - disabled on press 2 = grey when pressed (but not active) 3 = always visible bitmap
        Reserve_am = (39 + 8 + 0),      ///< - [U8] not used

        Obj_data_target = (40 + 8 + 0),      ///< - [U8] push1 target = undefined (object) 
        Obj_data_target_m_nr = (41 + 8 + 0),     ///< - [U8] push1 target modbus slave address
        Obj_data_target_bit_nr = (42 + 8 + 0),     ///< - [U8] push1 target bit nr

        Push_button_mode = (43 + 8 + 0),     ///< - [U8] 0 = Push/Release | 1 = Push/Auto-Release | 2 = Timer

        Obj_data_source = (44 + 8 + 0),      ///< - [U8] display data source 0=mb, 1=mbClient, ff=undef, 100=Object  
        Obj_data_source_m_nr = (45 + 8 + 0),     ///< - [U8] nr of mb master
        Obj_data_source_bit_nr = (46 + 8 + 0),     ///< - [U8] bit nr
        Obj_data_source_scan_mode = (47 + 8 + 0),  ///< - [U8] not used, tbd. 

        Obj_child_1_nr = (48 + 8 + 0),  ///< - maximal zulässige 8 Kinder 
        Obj_child_2_nr = (49 + 8 + 0),  ///< - maximal zulässige 8 Kinder 

        Reserve_a = (50 + 8 + 0),      ///< - [U8] not used
        Reserve_b = (51 + 8 + 0),      ///< - [U8] not used

        Reserve_ui32x4 = (52 + 8 + 0),     ///< - [U32x4] not used, maximum up to 512 bytes

        Sp_page_mode = (68 + 8 + 0), ///< - [U8] activation mode clock

        Sp_com_fix = (69 + 8 + 0),		/// <- [U8] control has fix ID = 1, all other numbers are not used now

        /// <summary>
        /// The U16 fields run 78..89, then single bytes follow at 90..92, so the last used byte is
        /// 92.
        /// </summary>
        Sp_com_id_clicked_16 = (70 + 8 + 0),		/// <- [U16] activation mode message - single symbol or ensemble, , DIGITS_ONLY  0..9, no letter allowed}
        Sp_com_id_released_16 = (72 + 8 + 0),		///< - [U16] meaning auto release 
        Sp_com_id_push_timer_0_16 = (74 + 8 + 0),		///< - [U16] single code, send when timer is running, also all other messages has been sent
        Sp_com_id_push_timer_1_16 = (76 + 8 + 0),		///< - [U16] single code, send when timer shut down

        Sp_time_ms_16 = (78 + 8 + 0),		///< - [U16] time for auto release in ms
        Sp_FirstRepTimePeriod_ms_16 = (80 + 8 + 0),		/// - [U16] first millisecond
        Sp_timer_mode = (82 + 8 + 0),		/// - [U8] mode for timer activation 
        Sp_auto_update_on_click = (83 + 8 + 0),		///< - [U8] send data at first click 
        Sp_auto_update_on_release = (84 + 8 + 0),		///< - [U8]  send data at release
    }

    //slider control definition
    internal enum SliderPos
    {
        //============  Control specific Data =============
        CtrlPosX = (0+8),        ///< - [U32] X-Position of bitmap to be shown
        CtrlPosY = (4 + 8),        ///< - [U32] Y-Position of bitmap to be shown

        SliderLength = (8 + 8),       ///< - [U32] Size of Slider in the displayable Direction
        SliderWidth = (12 + 8),      ///< - [U32] Slider width perpendicular to the displayabel direction
        KnobWidth = (16 + 8),      ///< - [U32] knob size in the displayable direction
        KnobHeight = (20 + 8),      ///< - [U32] knob size perpendicular to the displayable direction.
        SlotWidth = (24 + 8),      ///< - [U32] Slot-width
        TopLeftVal = (28 + 8),     ///< - [U32] knob position start by top or left (value to send)
        BottomRightVal = (32 + 8),     ///< - [U32] knob position stop by bottom or right (value to send)

        SlotUpColor = (36 + 8),      ///< - [U32] Color what is used for slot 0 display
        SlotDownColor = (40 + 8),      ///< - [U32] Color what is used for slot 1 display
        BmpNoKnobUp = (44 + 8),      ///< - [U8] Bitmit No bei Image-Typ 1 
        BmpNoKnobDown = (45 + 8),      ///< - [U8] Bitmit No bei Image-Typ 1
        UseGlowEffect = (46 + 8),      ///< - [U8] Grafischer Effect (Leuchten) der bei Active ausgeführt wird
        Orientation = (47 + 8),      ///< - [U8] display orientaion

        Obj_data_source = (48 + 8),      ///< - [U8] display data source 0=CIF, 1=Client, 2=CIF_Test, 3=Client_Test, ff=off, 100=Object 
        Obj_data_source_m_nr = (49 + 8),     ///< - [U8] nr of mb master 
        Obj_data_source_bit_nr = (50 + 8),     ///< - [U8] bit nr
        Obj_data_source_format = (51 + 8),     ///< - [U8] 0 = Bit, 1 = Byte, 2 = UInt16, 3 = UInt32, ...?
        Obj_data_source_scan_mode = (52 + 8),     ///< - not used, tbd.

        Obj_child_1_nr = (53 + 8),     ///< - maximal zulässige 8 Kinder 
        Obj_child_2_nr = (54 + 8),     ///< - maximal zulässige 8 Kinder 

        Reserve_a1 = (55 + 8),      ///< - [U8] not used

        /// <summary>
        /// The reserve covers 64..79, so Sp_page_mode lands at 80 and the next bytes at 81..83.
        /// </summary>
        Reserve_x_ui32x4 = (56 + 8),     ///< - [U32x4] not used, maximum up to 512 bytes


        Sp_page_mode = (Reserve_x_ui32x4 + (4 * 4)),     ///< -[U8] activation mode clock
        Sp_com_fix = (Sp_page_mode + 1),		///< -[U8] control has fix ID = 1, all other numbers are not used now
        Sp_reserve_a = (Sp_com_fix+1),		///< -[U8] not used
        Sp_reserve_b = (Sp_reserve_a + 1),		///< -[U8] not used
        Sp_com_id_clicked_16 = (Sp_page_mode + 2),		///<  [U16] this message are send when item is clicked, clicked at all message points again
        /// <summary>
        /// Chained from here: released at 84, value change at 86, reserve at 88, the four U32
        /// move-out values at 90, 94, 98 and 102, and TouchmodeRectOnLevel at 106.
        /// </summary>
        Sp_com_id_released_16 = (Sp_com_id_clicked_16 + 2),    ///<  [U16] is send on touch release
        Sp_com_id_value_change_16 = (Sp_com_id_released_16 + 2),    ///< - [U16] is send on touch change
        Sp_reserve_c_16 = (Sp_com_id_value_change_16 + 2),    ///< - [U16] not used
        Sp_MoveOutLinks_32 = (Sp_reserve_c_16+ 2),     ///< - [U32] is sent when outside slider area dragging left
        Sp_MoveOutRechts_32 = (Sp_MoveOutLinks_32 + 4),     ///< - [U32] is sent when outside slider area dragging right
        Sp_MoveOutOben_32 = (Sp_MoveOutRechts_32 + 4),     ///< - [U32] is sent when outside slider area dragging up
        Sp_MoveOutUnten_32 = (Sp_MoveOutOben_32 + 4),     ///< - [U32] is sent when outside slider area dragging down
        TouchmodeRectOnLevel = (Sp_MoveOutUnten_32 + 4),
    }

    //slider view control definition
    internal enum SliderViewPos
    {
        //============  Control specific Data =============
        CtrlPosX = (0+8),        ///< - [U32] X-Position of bitmap to be shown
        CtrlPosY = (4 + 8),        ///< - [U32] Y-Position of bitmap to be shown

        SliderLength = (8 + 8),       ///< - [U32] Size of Slider in the displayable Direction

        KnobWidth = (12 + 8),      ///< - [U32] knob size in the displayable direction
        KnobHeight = (16 + 8),      ///< - [U32] knob size perpendicular to the displayable direction.

        TopLeftVal = (20 + 8),     ///< - [U32] knob position start by top or left (value to send)
        BottomRightVal = (24 + 8),     ///< - [U32] knob position stop by bottom or right (value to send)
        BmpNoKnobUp = (28 + 8),      ///< - [U8] Bitmit No bei Image-Typ 1 
        BmpNoKnobDown = (29 + 8),      ///< - [U8] Bitmit No bei Image-Typ 1
        Orientation = (30 + 8),      ///< - [U8] display orientaion
        Reserve_a = (31 + 8),      ///< - [U8] not used

        Obj_data_source = (32 + 8),      ///< - [U8] display data source 0=CIF, 1=Client, 2=CIF_Test, 3=Client_Test, ff=off, 100=Object 
        Obj_data_source_m_nr = (33 + 8),     ///< - [U8] nr of mb master 
        Obj_data_source_bit_nr = (34 + 8),     ///< - [U8] bit nr
        Obj_data_source_format = (35 + 8),     ///< - [U8] 0 = Bit, 1 = Byte, 2 = UInt16, 3 = UInt32, ...?
        Obj_data_source_scan_mode = (36 + 8),     ///< - not used, tbd.

        Obj_child_1_nr = (37 + 8),     ///< - maximal zulässige 8 Kinder 
        Obj_child_2_nr = (38 + 8),     ///< - maximal zulässige 8 Kinder 

        Reserve_b = (39 + 8),      ///< - [U8] not used

        /// <summary>
        /// The reserve covers 48..63, so Sp_page_mode is at 64, Sp_com_fix at 65, the reserves at
        /// 66 and 67, and the U16x4 at 68..75.
        /// </summary>
        Reserve_x_ui32x4 = (40 + 8),     ///< - [U32x4] not used, maximum up to 512 bytes
        Sp_page_mode = (Reserve_x_ui32x4 + (4 * 4)),     ///< -[U8] activation mode clock

        Sp_com_fix = (Sp_page_mode + 1),		///< -[U8] control has fix ID = 1, all other numbers are not used now
        Sp_reserve_a = (Sp_page_mode + 2),		///< -[U8] not used
        Sp_reserve_b = (Sp_page_mode + 3),		///< -[U8] not used
        Sp_reserve_ui16x4 = (Sp_page_mode + 4),    ///< - [U16x4] not used
    }

    //bargraph control definition
    internal enum BargraphPos
    {
        //============  Control specific Data =============

        CtrlPosX = (0+8+0),        ///< - [U32] X-Position of bitmap to be shown
        CtrlPosY = (4+8+0),        ///< - [U32] Y-Position of bitmap to be shown
        CtrlSizeX = (8+8+0),       ///< - [U32] Width of Edit control
        CtrlSizeY = (12+8+0),      ///< - [U32] Height of Edit control
        ValidRangeMinValue = (16+8+0),      ///< - [U32] minimal value of the bargraph active range (can be lower as the done range)
        ValidRangeMaxValue = (20+8+0),      ///< - [U32] maximal value of the bargraph active range (can be higher as the done range)
        UnderFlowValue = (24+8+0),      ///< - [U32] number from that value below the color UnderFlow will start	
        OverFlowValue = (28+8+0),      ///< - [U32] number from that value above the color OverFlow will start
        UnderFlowColor = (32+8+0),      ///< - [U32] color for the Auxillary Field below the Nominal Range
        ValidColor = (36+8+0),      ///< - [U32] color for the Nominal Range
        OverFlowColor = (40+8+0),      ///< - [U32] color for the Auxillary Field above the Nominal Range

        /// <summary>
        /// After the orientation byte, the three reserves keep Obj_data_source at 56.
        /// </summary>
        BargraphOrientation = (44+8+0),      ///< - [U8] orientation as enum	NORMAL_TO_UPPER = 0, NORMAL_TO_LOWER = 1, NORMAL_TO_RIGHT = 2, NORMAL_TO_LEFT = 3

        Reserve_a = (45+8+0),      ///< - [U8]
        Reserve_b = (46+8+0),      ///< - [U8]
        Reserve_c = (47+8+0),      ///< - [U8]
        Obj_data_source = (48+8+0),      ///< - [U8] display data save mode 0=mb, 1=mbClient, ff=undef, 100=Object 
        Obj_data_source_m_nr = (49+8+0),     ///< - [U8] nr of mb master 
        Obj_data_source_bit_nr = (50+8+0),     ///< - [U8] bit nr
        Obj_data_source_format = (51+8+0),     ///< - [U8] 0 = Bit, 1 = Byte, 2 = UInt16, 3 = UInt32, ...?
        Obj_data_source_scan_mode = (52+8+0),     ///< - not used, tbd. 

        Obj_child_1_nr = (53+8+0),     ///< - maximal zulässige 8 Kinder 
        Obj_child_2_nr = (54+8+0),     ///< - maximal zulässige 8 Kinder 

        Reserve_a1 = (55+8+0),      ///< - [U8] not used

        Reserve_x_ui32x4 = (56+8+0),     ///< - [U32x4] not used, maximum up to 512 bytes

        /// <summary>
        /// 64 + 16 = 80. The fields below are offsets from here and end with the U16x4 at 84..91.
        /// </summary>
        Sp_page_mode     = (Reserve_x_ui32x4 + (4 * 4)), ///< - [U8] not used

        Sp_com_fix       = (Sp_page_mode + 1),		///< -[U8] control has fix ID = 1, all other numbers are not used now
        Sp_reserve_a     = (Sp_page_mode + 2),		///< -[U8] not used
        Sp_reserve_b     = (Sp_page_mode + 3),		///< -[U8] not used
        Sp_reserve_ui16x4= (Sp_page_mode + 4),    ///< - [U16x4] not used
    }

    //SwTime control definition
    internal enum SwTimePos
    {
        //============  Control specific Data =============
        CtrlPosX = (0 + 8 + 0),        ///< - [U32] X-Position of bitmap to be shown
        CtrlPosY = (4 + 8 + 0),        ///< - [U32] Y-Position of bitmap to be shown
        CtrlSizeX = (8 + 8 + 0),       ///< - [U32] Width of Edit control
        CtrlSizeY = (12 + 8 + 0),      ///< - [U32] Height of Edit control. I.A. bitmap size

        BmpPosX0 = (16 + 8 + 0),      ///< - [U32] X-Position of Bitmap0 into Bitmap-Segment, wird ignoriert bei Größe=0
        BmpPosY0 = (20 + 8 + 0),      ///< - [U32] Y-Position into Bitmap-Segment
        BmpPosX1 = (24 + 8 + 0),      ///< - [U32] X-Position of Bitmap1 into Bitmap-Segment, wird ignoriert bei Größe=0
        BmpPosY1 = (28 + 8 + 0),      ///< - [U32] Y-Position into Bitmap-Segment
        BmpNo0 = (32 + 8 + 0),      ///< - [U8] Bitmit No bei Image-Typ 0 ( 0x0ff => no Image )
        BmpNo1 = (33 + 8 + 0),      ///< - [U8] Bitmit No bei Image-Typ 1 ( 0x0ff => no Image )
        SwTimeNo = (34 + 8 + 0),      ///< - [U8] NUmber of Switch Time structure which shall be shown
        Reserve_sz = (35 + 8 + 0),      ///< - [U8]

        /// <summary>
        /// The data-source bytes sit at 44..47.
        /// </summary>
        Obj_data_source = (36 + 8 + 0),      ///< - [U8] display data save mode 0=mb, 1=mbClient, ff=undef, 100=Object 
        Obj_data_source_m_nr = (37 + 8 + 0),     ///< - [U8] nr of mb master 
        Obj_data_source_bit_nr = (38 + 8 + 0),     ///< - [U8] bit nr
        Obj_data_source_scan_mode = (39 + 8 + 0),     ///< - not used, tbd. 

        Reserve_a = (40 + 8 + 0),      ///< - [U8] not used
        Reserve_b = (41 + 8 + 0),      ///< - [U8] not used
        Reserve_c = (42 + 8 + 0),      ///< - [U8] not used
        PressedMode = (43 + 8 + 0),      ///< - [U8] 0 - no graying 1 - disabled on press 2 = grey when pressed (but not active) 3 = always visible bitmap
        PressedColor = (44 + 8 + 0),      ///< - [U32] Color what is used for touch and press visualisation
        DescText = (48 + 8 + 0),      ///< - Description text not used

        Reserve_ui32x4 = (DescText + 1),     ///< - not used
    }

    //color button control definition
    internal enum CorlorBtnPos
    {
        //============  Control specific Data =============
        CtrlPosX = (0 + 8),        ///< - [U32] X-Position of the control
        CtrlPosY = (4 + 8),        ///< - [U32] Y-Position of the control
        CtrlSizeX = (8 + 8),       ///< - [U32] Width of the control
        CtrlSizeY = (12 + 8),      ///< - [U32] Height of the control
        /// <summary>
        /// The four single bytes fill 24..27, so the U32 PressedColor starts on 28.
        /// </summary>
        PaletteType = (16 + 8),    ///< - [U8]
        PaletteColorNo = (17 + 8), ///< - [U8]
        TouchMode = (18 + 8),      ///< - [U8]
        PressedMode = (19 + 8),    ///< - [U8] mode for pressed
        PressedColor = (20 + 8),   ///< - [U32] color of touch area while pressed
        AbsoluteColor = (24 + 8),  ///< - [U32]
        TargetObjectNo = (28 + 8), ///< - [U8]
        SaveColorEnabled = (29 + 8),   ///< - [U8]
        Reserve_a2 = (30 + 8),     ///< - [U8] not used
        Reserve_a3 = (31 + 8),     ///< - [U8] not used
        Reserve_b2_ui32x4 = (32 + 8),  ///< - [U32x4] not used

        /// <summary>
        /// The reserve covers 40..55, so the Sp fields take 56..60.
        /// </summary>
        Sp_page_mode = (Reserve_b2_ui32x4 + (4 * 4)),   ///< - [U8]
        Sp_param1 = (Sp_page_mode + 1),     ///< - [U8]
        Sp_param2 = (Sp_param1 + 1),        ///< - [U8]
        Sp_param3 = (Sp_param2 + 1),        ///< - [U8]
        Sp_color = (Sp_param3 + 1),         ///< - [U8]
    }

    //color edit control definition
    internal enum ColorEditPos
    {
        //============  Control specific Data =============
        CtrlPosX = (0 + 8),        ///< - [U32] X-Position of the control
        CtrlPosY = (4 + 8),        ///< - [U32] Y-Position of the control
        CtrlSizeX = (8 + 8),       ///< - [U32] Width of the control
        CtrlSizeY = (12 + 8),      ///< - [U32] Height of the control
        DisplayMode = (16 + 8),    ///< - [U8]
        PressedMode = (17 + 8),    ///< - [U8] mode for pressed
        UsedDialogPalette = (18 + 8),  ///< - [U8]
        Reserve_a1 = (19 + 8),     ///< - [U8] not used
        PressedColor = (20 + 8),   ///< - [U32] color of touch area while pressed

        Obj_data_source = (24 + 8),        ///< - [U8] display data source
        Obj_data_source_m_nr = (25 + 8),   ///< - [U8] nr of mb master 
        Obj_data_source_scan_mode = (26 + 8),  ///< - not used, tbd.
        Reserve_b1 = (27 + 8),     ///< - [U8] not used
        Reserve_b2_ui32x4 = (28 + 8),  ///< - [U32x4] not used
        /// <summary>
        /// DescText at 52 (36 + 16) takes 24 bytes, 52..75, so Sp_page_mode starts at 76 and
        /// Sp_color is at 80.
        /// </summary>
        DescText = (Reserve_b2_ui32x4 + (4 * 4)),  ///< - [U8x24] Description text

        Sp_page_mode = (DescText + 24),     ///< - [U8]
        Sp_param1 = (Sp_page_mode + 1),     ///< - [U8]
        Sp_param2 = (Sp_param1 + 1),        ///< - [U8]
        Sp_param3 = (Sp_param2 + 1),        ///< - [U8]
        Sp_color = (Sp_param3 + 1),         ///< - [U8]
    }

    internal enum LnkMenuPos
    {
		/* ========== Specific area ========== */
		Reserve1_16				= 0 + 8,		///< - [U16] not used
		/// <summary>
		/// Two U16 reserves fill 8..11, so positions start at 12.
		/// </summary>
		Reserve2_16				= 2 + 8,		///< - [U16] not used
		CtrlPosX				= 4 + 8,		///< - [U32] X-Position of lnkmenu
		CtrlPosY				= 8 + 8,		///< - [U32] Y-Position of lnkmenu
		CtrlSizeX				= 12+ 8,		///< - [U32] max. Width of the menu button
		CtrlSizeY				= 16+ 8,		///< - [U32] min. Height of the menu button

		PressedColor			= 20+ 8,		///< - [U32] color of pressed touch area
		PressedMode				= 24+ 8,		///< - [U8] 0 - no graying 1 - disabled on press 2 = grey when pressed (but not active) 3 = always visible bitmap
		MenueBarOrientation		= 25+ 8,		///< - [U8] 0 = vertical, 1 = horizontal, 2 = ignor, default to 0
		MenueBarButtonCount		= 26+ 8,		///< - [U8] count of visible buttons
		MenueBarOpenStateOnPageLoad = 27+ 8,	///< - [U8] 1 = Open State on Page Load

		Obj_data_source			= 28+ 8,		///< - [U8] display data save mode 0=mb, 1=mbClient, ff=undef, 100=Object 
		Obj_data_source_m_nr	= 29+ 8,		///< - [U8] nr of mb master 
		Obj_data_source_bit_nr	= 30+ 8,		///< - [U8] bit nr
		Obj_data_source_scan_mode = 31+ 8,		///< - not used, tbd. 

		/// <summary>
		/// Four U32 at 40..55, so the menu tables begin at 56.
		/// </summary>
		Reserve_ui32x4			= 32+ 8,		///< - [U32] not used

		/// <summary>
		/// Each menu level is a 336-byte block: 16 U8 bitmap numbers, 16 U32 X and 16 U32 Y
		/// positions for inactive, the same for active, 16 U8 page numbers and 16 U16 passwords.
		/// Menu0 runs 56..391.
		/// </summary>
		Menu0BmpNoInactive0		= 48+ 8,		///> ///< - [U8]	Index of bitmap of menu button, starts with menu0, up to 16 entries ( limit by menu size )
		Menu0BmpPosXInactive0	= 64+ 8,		///>  
		/// <summary>
		/// Entry n of a U32 table sits at base + 4 * n, e.g. entry 2 here at 136 + 8 = 144.
		/// </summary>
		Menu0BmpPosYInactive0	= 128+ 8,		///> 
		Menu0BmpNoActive0		= 192+ 8,		///> 
		Menu0BmpPosXActive0		= 208+ 8,		///> 
		Menu0BmpPosYActive0		= 272+ 8,		///>
		Menu0LinkPageNo0		= 336+ 8,		///>
		/// <summary>
		/// 16 U16 passwords, 360..391.
		/// </summary>
		Menu0LinkPwd0_16		= 352+ 8,		///> 

		/// <summary>
		/// Second level starts at 392, one 336-byte block after Menu0. Each level holds
		/// MaxLinkMenuSubItems (16) entries.
		/// </summary>
		Menu1BmpNoInactive0		= 384+ 8,		///> ///< - [U8]	Index of bitmap of menu button, starts with menu1, up to 16 entries (child1, limit by menu size)
		Menu1BmpPosXInactive0	= 400+ 8,		///>
		Menu1BmpPosYInactive0	= 464+ 8,		///>
		Menu1BmpNoActive0		= 528+ 8,		///>
		Menu1BmpPosXActive0		= 544+ 8,		///>
		Menu1BmpPosYActive0		= 608+ 8,		///>
		Menu1LinkPageNo0		= 672+ 8,		///>
		/// <summary>
		/// The last table ends at 696 + 32 = 728, inside the 1024-byte control record.
		/// </summary>
		Menu1LinkPwd0_16		= 688+ 8		///>
    }
} 
