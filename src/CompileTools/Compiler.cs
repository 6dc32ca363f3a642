/*
 * Compiles a touch-panel project into binary files under a "compile" folder inside the target
 * path. Run prepares the folders, then ProcessTouchProject writes the project settings to s.dat
 * and calls PreparePage for each page in list order. For each page, PreparePage converts the
 * referenced images into a per-page blob, numbers the kept controls, resolves their links,
 * serializes each control into a 1024-byte slot and builds the page header and image address
 * table. ProcessCollectedPageData then joins these blocks and the blob into p{No}.dat. The
 * per-page image registry is reset for every page, while the used-image sets span the whole run
 * and, after a successful build, drive the cleanup of the internal image folder. An exception
 * while compiling any page stops the remaining pages and leaves BuildOk false.
 */
namespace TouchDesigner.CompileTools {
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using TouchDesigner.Helper;
  using TouchDesigner.Models;
  using TouchDesigner.ViewModels;
  using TouchDesigner.ViewModelCore;
  using TouchDesigner.TypeConverter;
  using Properties;

  /// <summary>
  /// Holds the state of one build run. The caller supplies the project, the pages, the panel size,
  /// the folders and the log collection, then calls Run; Stop only clears the flag that Run checks
  /// before each page.
  /// </summary>
  internal class Compiler : ObservableObject {
    /// <summary>
    /// When true, the control writers also fill the extra Sp_ fields that sit near the end of some
    /// control records; when false, those bytes stay zero.
    /// </summary>
    private bool specialModeActive;
    
    /// <summary>
    /// Pages are compiled in this list's order, and each one produces its own p{No}.dat file named
    /// after page.No.
    /// </summary>
    private List<PageContainer> pageList;
    private Project project;
    /// <summary>
    /// Root folder for the output tree. When it is empty, RefreshOutputDirectories and PreparePage
    /// throw instead of returning a result.
    /// </summary>
    private string targetPath;
    /// <summary>
    /// Set to true by Run and cleared by Stop; ProcessTouchProject checks it before starting each
    /// page.
    /// </summary>
    private bool doRun = false;
    
    /// <summary>
    /// The three output folders are assigned by RefreshOutputDirectories and must be set before any
    /// file is written.
    /// </summary>
    private string _compilerTempPath = null;
    private string _compilerInfoPath = null;
    private string _compilerPath = null;
    /// <summary>
    /// Base folder that ProcessImage uses to resolve image names, and the folder that the cleanup
    /// works on once a build succeeds.
    /// </summary>
    private string _internalImagePath = null;

    /// <summary>
    /// Panel bounds in pixels. PreparePage leaves out any control whose rectangle reaches past
    /// these bounds.
    /// </summary>
    private Size touchSize;
  
    /// <summary>
    /// Image number that the next newly registered image will get. It restarts at 0 for every page,
    /// so image numbers only have meaning within one page file.
    /// </summary>
    private int _pageFinalImageIndex = 0;

    /// <summary>
    /// Per-page registry that maps a bare file name to its image number and byte address. It feeds
    /// the address table, the image count in the page header and the image-number bytes in the
    /// control records.
    /// </summary>
    private Dictionary<string, ImageAddressIndex> _knownFinalPageControlImages = null;
    /// <summary>
    /// Build-wide sets of every image name that a page or control refers to, including controls
    /// that were left out. The cleanup receives the union of both sets.
    /// </summary>
    private HashSet<string> _usedControlImages = null;
    private HashSet<string> _usedStaticImages = null;
    /// <summary>
    /// Byte offset inside the current page's image blob where the next converted image will start.
    /// </summary>
    private int curPageImageOffset = 0;
    /// <summary>
    /// Equals the combined size of the blocks that ProcessCollectedPageData writes before the
    /// images: 1024 + 1024 + 65536 = 67584. Each image address is therefore the image's byte offset
    /// within p{No}.dat.
    /// </summary>
    private const int ControlImageStartAddress = 0x10000 + 1024 + 1024;
    /// <summary>
    /// Running total of image bytes for the current page. It is reset by ResetPageValues and
    /// increased by HandleFinalImage.
    /// </summary>
    private int overallPageImageSize = 0;

    // mapping unique control id to device internal object id
    private Dictionary<int, byte> uniqueIdToCompileTimeObjectNo = null;

    /// <summary>
    /// Control types whose overlaps with other controls are not reported. Init fills this list with
    /// the link menu type only.
    /// </summary>
    private List<ControlItemType> _ctrlTypeCollisionFilter = null;
    /// <summary>
    /// Becomes non-null when the cleanup starts. From then on it blocks any further cleanup on this
    /// instance.
    /// </summary>
    private TrashHandler _trashHandler = null;

    /// <summary>
    /// Run sets this to false at the start. It becomes true only after every page of a non-null
    /// page list compiled without an exception.
    /// </summary>
    public bool BuildOk {
      get { return buildOk; }
      set { buildOk = value; }
    }

    /// <summary>
    /// Warning and error counters. Warnings add "(with warnings)"-style text to the final message;
    /// errors are only counted.
    /// </summary>
    private int _errors = 0;
    private int _warnings = 0;

    private bool buildOk = false;

    /// <summary>
    /// Log collection owned by the caller. The constructor clears it, and Run then appends
    /// progress, warnings and a summary to it.
    /// </summary>
    private ObservableCollection<string> _logLines;
    private int _processedPages;
    private int _processedControls;
    private int _processedImages;

    private string message;
    /// <summary>
    /// Collects one "Page / Control / object number" line per numbered control across all pages.
    /// ExportProjectStructureInfo writes these lines to info/StructureInfo.txt.
    /// </summary>
    private List<string> pageControlCompileObjectNoDetails;

    /// <summary>
    /// Keeps the references it is given and then resets the counters. This clears the caller's log
    /// collection, so any lines already in it are removed.
    /// </summary>
    public Compiler(bool specialModeActive, Project project, Size touchSize, List<PageContainer> pageList, string internalImagePath, string targetPath, ObservableCollection<string> logLines) {
      this.specialModeActive = specialModeActive;
      this.project = project;
      this.touchSize = touchSize;
      this.pageList = pageList;
      this._internalImagePath = internalImagePath;
      this.targetPath = targetPath;
      this._logLines = logLines;
      pageControlCompileObjectNoDetails = new List<string>();
      ResetCompileStatus();
    }

    /// <summary>
    /// Runs at the start of every Run, so each run starts with fresh used-image sets and the
    /// cleanup sees only this run's references.
    /// </summary>
    private void Init() {
      _ctrlTypeCollisionFilter = new List<ControlItemType>();
      _ctrlTypeCollisionFilter.Add(ControlItemType.ControlItemLinkMenu);
      _usedControlImages = new HashSet<string>();
      _usedStaticImages = new HashSet<string>();
    }

    /// <summary>
    /// Called when each page starts, so image numbering, blob offsets and the registry restart from
    /// zero for every page file.
    /// </summary>
    private void ResetPageValues() {
      _pageFinalImageIndex = 0;

      curPageImageOffset = 0;
      _knownFinalPageControlImages = new Dictionary<string, ImageAddressIndex>();
      
      overallPageImageSize = 0;
    }

    /// <summary>
    /// Uses null-conditional calls because it runs from the constructor, where a null log
    /// collection is accepted.
    /// </summary>
    private void ResetCompileStatus() {
      BuildOk = false;
      _errors = 0;
      _warnings = 0;
      _processedPages = 0;
      _processedControls = 0;
      _processedImages = 0;
      _logLines?.Clear();
      pageControlCompileObjectNoDetails?.Clear();
    }

    /// <summary>
    /// Writes the warning both to the log collection and to standard error, and counts it.
    /// </summary>
    private void AddWarning(string text) {
      text = "Warning: " + text;
      _logLines.Add(text);
      Console.Error.WriteLine(text);
      _warnings++;
    }

    /// <summary>
    /// Unlike AddWarning, this only writes to the log collection and does not print to standard
    /// error.
    /// </summary>
    private void AddError(string text) {
      text = "Error: " + text;
      _logLines.Add(text);
      _errors++;
    }

    /// <summary>
    /// Makes sure the folders compile, compile/tmp and compile/info exist below targetPath and
    /// deletes the files directly inside compile. Subfolders and their contents are left in place.
    /// It returns false when a folder cannot be created and throws when targetPath is empty.
    /// </summary>
    private Boolean RefreshOutputDirectories() {
      string dir;
      if (string.IsNullOrEmpty(targetPath)) {
        message = TouchDesigner.Properties.Resources.str_Das_Speichern_des_Dokumentes;
        _logLines.Add(message);
        // Run does not catch this, so an empty target path ends Run before the summary lines are
        // logged.
        throw new ArgumentNullException(message);
      }

      dir = System.IO.Path.Combine(targetPath, "compile");
      try {
        if (!System.IO.Directory.Exists(dir)) {
          System.IO.Directory.CreateDirectory(dir);
        }
      } catch (Exception) {
        message = TouchDesigner.Properties.Resources.str_Can_create_directory + ": " + dir;
        Console.Error.WriteLine(message);
        _logLines.Add(message);
        return false;
      }

      var rootDirectoryInfo = new System.IO.DirectoryInfo(dir);
      // Removes the s.dat and p*.dat files from an earlier run so that only this run's output
      // remains in the compile root. The files in tmp and info are not touched here.
      foreach (var file in rootDirectoryInfo.GetFiles()) {
        file.Delete();
      }

      _compilerPath = dir;

      // The tmp folder holds one p{No} subfolder per page, containing that page's converted images
      // and its ImgCollection.dat blob.
      string tmpPath = Path.Combine(_compilerPath, "tmp");

      try {
        if (!System.IO.Directory.Exists(tmpPath)) {
          System.IO.Directory.CreateDirectory(tmpPath);
        }
      } catch (Exception) {
        message = "Can't create directory: " + tmpPath;
        Console.Error.WriteLine(message);
        _logLines.Add(message);
        return false;
      }
      
      _compilerTempPath = tmpPath;

      // The info folder receives StructureInfo.txt from ExportProjectStructureInfo.
      string infoPath = Path.Combine(_compilerPath, "info");

      try {
        if (!System.IO.Directory.Exists(infoPath)) {
          System.IO.Directory.CreateDirectory(infoPath);
        }
      } catch (Exception) {
        message = "Can't create directory: " + infoPath;
        Console.Error.WriteLine(message);
        _logLines.Add(message);
        return false;
      }

      _compilerInfoPath = infoPath;

      return true;
    }

    /// <summary>
    /// Builds the 1024-byte settings block and writes it as s.dat. Every byte that is not set stays
    /// zero. Convert.ToByte throws OverflowException for values outside 0..255, and because this
    /// runs outside the page try/catch, that exception leaves Run.
    /// </summary>
    private void ProcessProjectData() {
      int Limit = 0;
      
      byte[] dataBlock = new byte[1024];
      // Bytes 0 and 1 hold the start page and the orientation, and bytes 4 to 6 hold the version
      // numbers. Bytes 2, 3 and 7 stay zero.
      dataBlock[0] = Convert.ToByte(project.StartPageNo);
      dataBlock[1] = Convert.ToByte(project.TouchOrientation);
      
      dataBlock[4] = Convert.ToByte(project.MajorVersion);
      dataBlock[5] = Convert.ToByte(project.MinorVersion);
      dataBlock[6] = Convert.ToByte(project.BuildVersion);
      
      int i = 0;
      byte[] bytes;

      // The caption is encoded with Encoding.Default and copied as at most 63 bytes starting at
      // byte 8. Byte 71 is therefore always zero and ends the text before the 16-bit fields at 72.
      if (!string.IsNullOrEmpty(project.PwCaptionTextInput)) {
        bytes = Encoding.Default.GetBytes(project.PwCaptionTextInput);
        Limit = Math.Min(63, bytes.Length);
        Array.Copy( bytes, 0, dataBlock, 8, Limit);
      }

      // Four little-endian 16-bit values fill bytes 72 to 79.
      DataConvert.WriteUInt16LitEndToByteArray(project.PwIsygltAddr, dataBlock, 72);
      DataConvert.WriteUInt16LitEndToByteArray(project.PwDisplayRot180, dataBlock, 74);
      DataConvert.WriteUInt16LitEndToByteArray(project.PwSaveMarkerBanks, dataBlock, 76);
      DataConvert.WriteUInt16LitEndToByteArray(project.PwSpecial2, dataBlock, 78);

      // Each entry takes one byte starting at 80. The next field, the frequency, starts at 96.
      for (i = 0; i < project.IsygltPageNoForId.Length; i++) {
        dataBlock[80 + i] = Convert.ToByte(project.IsygltPageNoForId[i]);
      }

      // Pieper --------------------
      DataConvert.WriteUInt16LitEndToByteArray(project.PieperFrequency, dataBlock, 96);

      // The signals form four parallel 4-byte tables at 100, 104, 108 and 112, and all four
      // offsets advance by one per signal. For example, signal 2 puts PulseCount at 102 and
      // PauseTime at 114.
      var ofs = 1;
      int ofs_0 = 0;
      int ofs_1 = 0;
      int ofs_2 = 0;
      int ofs_3 = 0;

      PieperSignal signal;
      for (i = 0; i < project.PieperSignals.Count; i++) {
        signal = project.PieperSignals[i];
        dataBlock[100 + ofs_0] = signal.PulseCount;
        dataBlock[104 + ofs_1] = signal.PulseTimeOn;
        dataBlock[108 + ofs_2] = signal.PulseTimeOff;
        dataBlock[112 + ofs_3] = signal.PauseTime;
        ofs_0 = ofs_0 + ofs;
        ofs_1 = ofs_1 + ofs;
        ofs_2 = ofs_2 + ofs;
        ofs_3 = ofs_3 + ofs;
      }
     
      // Display brightness ------------
      dataBlock[116] = (byte) Utility.ConvertFromPercent(project.IsygltDayNormalDisplayBrightness, 255);
      // Bytes 116 to 119 hold the four brightness levels. Each is a percent value passed through
      // Utility.ConvertFromPercent with 255 as the full scale and then narrowed to a byte. Byte
      // 120 holds the active time as stored.
      dataBlock[117] = (byte) Utility.ConvertFromPercent(project.IsygltDayActiveDisplayBrightness, 255);
      dataBlock[118] = (byte) Utility.ConvertFromPercent(project.IsygltNightNormalDisplayBrightness, 255);
      dataBlock[119] = (byte) Utility.ConvertFromPercent(project.IsygltNightActiveDisplayBrightness, 255);
      dataBlock[120] = project.IsygltDisplayBrightnessActiveTime;

      dataBlock[121] = project.FunctionAx5;
      dataBlock[122] = Convert.ToByte(project.SpecialPageNo);

      // Up to 48 palette colors are written as 4-byte sequences from offset 124, so the 48th color
      // ends at 124 + 48 * 4 = 316. ColorConverter throws FormatException for a name it cannot
      // parse.
      int colorSize = 4;
      int colorOfs = 124;
      Limit = Math.Min(48, project.DefaultPaletteColorNames.Count);
      for (i = 0; i < Limit; i++) {
        bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(project.DefaultPaletteColorNames[i]), true, false);
        Array.Copy( bytes, 0, dataBlock, colorOfs, bytes.Length);
        colorOfs = colorOfs + colorSize;
      }

      // Written to the compile root with FileMode.Create, so a file left from an earlier run is
      // replaced.
      using (System.IO.FileStream fs = new FileStream( Path.Combine(_compilerPath, "s.dat"), FileMode.Create, FileAccess.Write)) {
        fs.Write(dataBlock, 0, dataBlock.Length);
      }
    }

    private void HandleProjectData() {
      ProcessProjectData(); 
    }
    

    /// <summary>
    /// Loads one image file, converts it into a 16-byte header plus pixel data, saves that as a
    /// file named after the source without its extension in outPath, and appends the same bytes to
    /// the page blob. The returned length moves the blob offset forward for the next image's
    /// address.
    /// </summary>
    private int ProcessImage(string srcFilePath, string outPath, FileStream mergeFileStream) {
      BitmapImage bmpImage = null;
      // Resolves the stored name against the internal image folder before opening the file.
      srcFilePath = AppHelper.BuildFullFilePathWithPath(srcFilePath, _internalImagePath);

      try {
        using (System.IO.FileStream inputStream = new System.IO.FileStream(srcFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
          bmpImage = new BitmapImage();
          bmpImage.BeginInit();
          // OnLoad makes WPF read all pixels during EndInit, which is needed because the stream is
          // disposed when the using block ends. Freeze makes the bitmap read-only.
          bmpImage.CacheOption = BitmapCacheOption.OnLoad;
          bmpImage.StreamSource = inputStream;
          bmpImage.EndInit();
          bmpImage.Freeze();
        }
      } catch (Exception) {
        // Rethrows unchanged, so a missing or unreadable file goes up through HandleFinalImage and
        // aborts the page.
        throw;
      }

      BitmapSource bmpSrc = bmpImage;

      // Bytes per pixel row, with no padding. A 100-pixel Bgra32 row gives 100 * 4 = 400; a 24-bit
      // row gives 300.
      var stride = bmpSrc.PixelWidth * ((bmpSrc.Format.BitsPerPixel + 7) / 8);
      Byte[] tmpBytes = new Byte[stride * bmpSrc.PixelHeight]; 
      
      bmpSrc.CopyPixels(tmpBytes, stride, 0);

      // Build Isygit image representation
      int ofs = 0;
      byte[] dataBlock = null;
      byte[] tmpArr = null;
      byte[] tmpBGR16 = null;
      int cnt = 0;
      ushort bfOffBits; // Start Offset to image data
      ushort bfWidth, bfHeight; // Width and Height
      ushort rawWidth;
      ushort bfBitCount;
      int newPixelByteSize;
      bool doClone = false;

      // Convert.ToUInt16 throws OverflowException for images wider or taller than 65535 pixels or
      // with a stride above that.
      bfWidth = Convert.ToUInt16(bmpSrc.PixelWidth);
      bfHeight = Convert.ToUInt16(bmpSrc.PixelHeight);
      rawWidth = Convert.ToUInt16(stride);

      // Only Bgra32 input keeps 32 bits per pixel in the output; every other format is written as
      // 24-bit data.
      if (bmpSrc.Format == PixelFormats.Bgra32) {
        doClone = true;
      }

      // The header starts with 'B', 'M', then five little-endian 16-bit fields: data offset,
      // width, height, input stride and bit count. Bytes 12 to 15 stay zero. For a 100x50 Bgra32
      // image the block is 16 + 20000 = 20016 bytes.
      if (doClone) {
        bfOffBits = 16;
        bfBitCount = 32;
        newPixelByteSize = bfBitCount / 8;

        dataBlock = new byte[16 + tmpBytes.Length];

        dataBlock[0] = 0x42; // 'B'
        dataBlock[1] = 0x4D; // 'M'
        DataConvert.WriteUInt16LitEndToByteArray(bfOffBits, dataBlock, 2);
        DataConvert.WriteUInt16LitEndToByteArray(bfWidth, dataBlock, 4);
        DataConvert.WriteUInt16LitEndToByteArray(bfHeight, dataBlock, 6);
        DataConvert.WriteUInt16LitEndToByteArray(rawWidth, dataBlock, 8);
        DataConvert.WriteUInt16LitEndToByteArray(bfBitCount, dataBlock, 10);
      } else {
        // For 24-bit output the data size comes from the pixel count rather than the input length.
        // For example, 100x50 gives 16 + 15000 = 15016 bytes.
        bfOffBits = 17;
        bfBitCount = 24;
        newPixelByteSize = bfBitCount / 8;

        dataBlock = new byte[16 + (bfWidth * bfHeight * newPixelByteSize)];

        dataBlock[0] = 0x42; // 'B'
        dataBlock[1] = 0x4D; // 'M'
        DataConvert.WriteUInt16LitEndToByteArray(bfOffBits, dataBlock, 2);
        DataConvert.WriteUInt16LitEndToByteArray(bfWidth, dataBlock, 4);
        DataConvert.WriteUInt16LitEndToByteArray(bfHeight, dataBlock, 6);
        DataConvert.WriteUInt16LitEndToByteArray(rawWidth, dataBlock, 8);
        DataConvert.WriteUInt16LitEndToByteArray(bfBitCount, dataBlock, 10);
      }

      // Pixel data always starts right after the 16-byte header, whatever header offset value was
      // written.
      ofs = 16;
      // Swaps bytes 0 and 2 to get R, G, B, A order, then inverts the alpha. For example, B=10,
      // G=20, R=30, A=255 becomes 30, 20, 10, 0, so a fully opaque pixel gets alpha 0.
      if (doClone) {
        tmpArr = new byte[newPixelByteSize];
        for (int ofsInput = 0; ofsInput < tmpBytes.Length; ofsInput = ofsInput + newPixelByteSize) {
          Array.Copy(tmpBytes, ofsInput, tmpArr, 0, newPixelByteSize);

          // BGRA
          var t = tmpArr[0];
          tmpArr[0] = tmpArr[2];
          tmpArr[2] = t;

          // Series C: invert Alpha
          tmpArr[3] = (byte)(255 - tmpArr[3]);

          Array.Copy(tmpArr, 0, dataBlock, ofs + ofsInput, newPixelByteSize);
          cnt = cnt + newPixelByteSize;
        }
      } else if (bmpSrc.Format == PixelFormats.Bgr32) {
        tmpBGR16 = new byte[newPixelByteSize];
        int outPos = 0;
        // BGRX (32 bit) to BGR (24 bit)
        for (int i = 0; i < tmpBytes.Length;) {
          // Copies the first three bytes of each 4-byte input pixel and swaps bytes 0 and 2; the
          // fourth byte is skipped by the step size below.
          Array.Copy(tmpBytes, i, tmpBGR16, 0, newPixelByteSize);

          // BGR
          var t = tmpBGR16[0];
          tmpBGR16[0] = tmpBGR16[2];
          tmpBGR16[2] = t;

          Array.Copy(tmpBGR16, 0, dataBlock, ofs + outPos, newPixelByteSize);
          cnt = cnt + newPixelByteSize + 1;

          // Mind Input pixel 32 bit - discarding last byte!
          i = i + (newPixelByteSize + 1);
          outPos = outPos + newPixelByteSize;
        }
      } else {
        // For any other format, each 3-byte group is reversed, so Bgr24 input becomes R, G, B. The
        // loop steps through the input by 3 bytes, whatever the source pixel size.
        tmpArr = new byte[newPixelByteSize];
        for (int ofsInput = 0; ofsInput < tmpBytes.Length; ofsInput = ofsInput + newPixelByteSize) {
          Array.Copy(tmpBytes, ofsInput, tmpArr, 0, newPixelByteSize);

          Array.Reverse(tmpArr);

          Array.Copy(tmpArr, 0, dataBlock, ofs + ofsInput, newPixelByteSize);
          cnt = cnt + newPixelByteSize;
        }
      }

      string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(srcFilePath);
      string dstFilePath = Path.Combine(outPath, fileNameWithoutExtension);
      // A byte count that differs from the input length only raises a warning; the image is still
      // saved and added to the blob.
      if (cnt != tmpBytes.Length) {
        message = "Not all images bytes copied Src/Dest: " + srcFilePath + " / " + dstFilePath;
        AddWarning(message);
      }

      // Writes the standalone copy first and then the same bytes to the blob. The caller relies on
      // the returned length matching the bytes appended to the blob.
      ImageHelper.SaveSeggerDat(dataBlock, dstFilePath);
      mergeFileStream.Write(dataBlock, 0, dataBlock.Length);
      return dataBlock.Length;
    }

    /// <param name="file">just a filename with extension - no path!</param>
    private bool RegisterFinalControlImageFile(string file) {
      // Returns false for a name already registered on this page, so an image that several
      // controls share is converted and stored only once.
      ImageAddressIndex entry;
      if (_knownFinalPageControlImages.TryGetValue(file, out entry)) {
        return false;
      }

      // Refuses a new name once 256 names are registered. This keeps image numbers in 0..255 so
      // they fit the byte fields in the control records and the 1024-byte address table (256 * 4).
      if (_knownFinalPageControlImages.Count() > 255) {
        throw new ArgumentOutOfRangeException("Limit of max image count reached: " + 255);
      }
      
      // The address starts at 0 and is filled in by SetControlImageFileAddress after the image has
      // been converted. Keys are bare names compared case-sensitively, so same-named files from
      // different folders share one entry.
      _knownFinalPageControlImages.Add(file, new ImageAddressIndex(_pageFinalImageIndex, 0));
      _pageFinalImageIndex++;
      return true;
    }

    private void RegisterUsedControlImageFile(string file) {
      // Empty names are ignored so that controls without an image add nothing to the set.
      if (string.IsNullOrEmpty(file)) return;
      
      if (_usedControlImages.Contains(file)) {
        return;
      }
      _usedControlImages.Add(file);
    }

    private void RegisterUsedStaticImageFile(string file) {
      if (string.IsNullOrEmpty(file)) return;
      
      if (_usedStaticImages.Contains(file)) {
        return;
      }
      _usedStaticImages.Add(file);
    }

    /// <summary>
    /// Only static items that are TouchPageImageItem and have an internal image name count as used;
    /// other static item types are skipped.
    /// </summary>
    private void RegisterUsedPageStaticImages(PageContainer page) {
      foreach (TouchPageStaticItem staticItem in page.StaticPageItems) {
        TouchPageImageItem imageItem = staticItem as TouchPageImageItem;
        if (imageItem != null && !string.IsNullOrEmpty(imageItem.InternalBkImageFile)) {
          RegisterUsedStaticImageFile(imageItem.InternalBkImageFile);
        }
      }
    }

    /// <summary>
    /// ImageAddressIndex is a struct, so TryGetValue returns a copy; writing it back through the
    /// indexer is what updates the registry. It returns false in every case, and HandleFinalImage
    /// ignores the result.
    /// </summary>
    private bool SetControlImageFileAddress(string file, int value) {
      ImageAddressIndex entry;
      if (_knownFinalPageControlImages.TryGetValue(file, out entry)) {
        entry.address = value;
        _knownFinalPageControlImages[file] = entry;
      }
      return false;
    }
    /// <summary>
    /// Process all needed final control image files
    /// </summary>
    private void HandleFinalImage(string filePath, string outPath, FileStream mergeFileStream) {
      string file = null;
      int sizeOfFile = 0;

      // The registry is keyed by the bare file name. For example, with the background first at
      // 20016 bytes, it gets address 67584 and the next new image gets 67584 + 20016 = 87600.
      file = System.IO.Path.GetFileName(filePath);
      if (RegisterFinalControlImageFile(file)) {
        try {
          // By this point the name is already registered, but the rethrow aborts the whole page,
          // so the partial registry is never used.
          sizeOfFile = ProcessImage(filePath, outPath, mergeFileStream);
        } catch (Exception e) {
          Console.Error.WriteLine(e.Message);
          throw;
        }

        // Only a successfully converted image advances the offset and is counted in the summary.
        if (sizeOfFile > 0) {
          SetControlImageFileAddress(file, ControlImageStartAddress + curPageImageOffset);
          curPageImageOffset += sizeOfFile;
          overallPageImageSize += sizeOfFile;
          _processedImages += 1;
        }
      }
    }
    
    /// <summary>
    /// Fills the 1024-byte page header. The control count excludes left-out controls and must be in
    /// 0..64, because 64 records of 1024 bytes fill the 65536-byte control block exactly.
    /// </summary>
    private void HandlePageStructure(PageContainer page, List<int> itemsToIgnore, byte[] structureBlock) {
      string bkImgFile = page.InternalMergedBkImageFile;

      int itemCount = page.ControlPageItems.Count();
      if (itemsToIgnore != null) {
      	itemCount -= itemsToIgnore.Count;
      }

      if (itemCount < 0 || itemCount > 64) {
        throw new IndexOutOfRangeException("Invalid item count on page " + page.Name);
      }
      
      // Bytes 0 to 3 stay zero. Byte 4 is 255, byte 5 the page number and byte 6 the control
      // count, which matches the opening bytes of each control record.
      structureBlock[4] = 255;
      structureBlock[5] = Convert.ToByte(page.No);
      structureBlock[6] = Convert.ToByte(itemCount);
			structureBlock[7] = 1; // Number of change data blocks - only relativ addressing against OFFSET - no absolute start addresses
			
			// The number of distinct images on this page. This is final only after PreparePage has
			// converted every image, which is why the header is built after image processing.
			structureBlock[8] = Convert.ToByte(_knownFinalPageControlImages.Count());
			structureBlock[9] = Convert.ToByte(page.InactivityLinkPageNo);
			
			// A page without a merged background image throws here. ProcessTouchProject catches
			// that and marks the whole build failed.
			if (!string.IsNullOrEmpty(bkImgFile)) {
        // Byte 10 is always zero when the page has a merged background.
        structureBlock[10] = Convert.ToByte(0);
      } else {
	      message = "Background image undefined for page " + page.Name;
	      _logLines.Add(message);
        throw new ArgumentNullException(message);
      }

      structureBlock[11] = Convert.ToByte( page.WaitScanCycleAfterTouch);
      // The timeout takes bytes 12 to 15, the page id byte 16, the two special values bytes 32 to
      // 39 and the special mode byte 40.
      DataConvert.WriteInt32LitEndToByteArray(page.InactivityTimeout, structureBlock, 12);
      structureBlock[16] = Convert.ToByte(page.PageIdIsyglt);
      
      DataConvert.WriteInt32LitEndToByteArray(page.SpecialValue1, structureBlock, 32);
      DataConvert.WriteInt32LitEndToByteArray(page.SpecialValue2, structureBlock, 36);
      structureBlock[40] = Convert.ToByte(page.SpecialPageMode);

      PageSpecialModeTextInfo sp;
      byte[] bytes;
      const int colorSize = 4;
      const int typeSize = 1;
      const int textInfoSize = 64;

      // Up to 8 text entries go into parallel tables: X at 44 + 4i, Y at 76 + 4i, font at 108 + i,
      // alignment at 116 + i, color at 124 + 4i and text at 156 + 64i. For example, entry 2 uses
      // 52, 84, 110, 118, 132 and 284.
      int xPosOfs = 44;
      int yPosOfs = 76;
      int fontNoOfs = 108;
      int textAlignOfs = 116;
      int colorOfs = 124;
      int textOfs = 156;
      int overallLimit = 0;
      int i = 0;

      if (page.PageSpecialModeTextInfos != null) {
        overallLimit = Math.Min(8, page.PageSpecialModeTextInfos.Count);
        for (i = 0; i < overallLimit; i++) {
          sp = page.PageSpecialModeTextInfos[i];
          // A null entry leaves its slots zero, but the offsets below still advance, so later
          // entries keep their fixed positions.
          if (sp != null) {
            DataConvert.WriteInt32LitEndToByteArray(sp.TextPosX, structureBlock, xPosOfs);
            DataConvert.WriteInt32LitEndToByteArray(sp.TextPosY, structureBlock, yPosOfs);
            structureBlock[fontNoOfs] = sp.TouchFontNo;
            structureBlock[textAlignOfs] = sp.TextAlign;

            bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(sp.TextColorName), true, true);
            Array.Copy( bytes, 0, structureBlock, colorOfs, bytes.Length);

            if (!string.IsNullOrEmpty(sp.Text)) {
              bytes = Encoding.Default.GetBytes(sp.Text);
              // At most 63 text bytes are copied into each 64-byte slot, so every text ends with
              // at least one zero byte.
              int Limit = Math.Min(63, bytes.Length);
              Array.Copy(bytes, 0, structureBlock, textOfs, Limit);
            }
          }

          xPosOfs = xPosOfs + colorSize;
          yPosOfs = yPosOfs + colorSize;
          fontNoOfs = fontNoOfs + typeSize;
          textAlignOfs = textAlignOfs + typeSize;
          colorOfs = colorOfs + colorSize;
          textOfs = textOfs + textInfoSize;
        }
      }
    }

    /// <summary>
    /// Writes each image's 32-bit address at image number * 4. For example, image 3 goes to bytes
    /// 12 to 15. Unused entries stay zero.
    /// </summary>
    private void HandlePageImageAdresses(PageContainer page, byte[] imageAddressesBlock) {
      int ofs = 0;

      foreach (KeyValuePair<string, ImageAddressIndex> pair in _knownFinalPageControlImages) {
        var value = pair.Value;
        ofs = value.index * 4;
        DataConvert.WriteInt32LitEndToByteArray(value.address, imageAddressesBlock, ofs);
      }
    }

    /// <summary>
    /// Writes a bitmap-value record, type 6. The first image entry uses fixed fields at 128, 132
    /// and 136. Entries from 1 onward fill tables starting at X 24, Y 56, selection value 88 and
    /// image number 120, each stepping 4 bytes or 1 byte per entry. For example, entry 3 uses X 32,
    /// Y 64, selection value 96 and image 122.
    /// </summary>
    private void HandleBitmapValue(TouchPageBitmapValueItem item, int ofs, byte[] itemsBlock) {
      int modelsTotalItems, idx = 0, tmpInt = 0, writePosX = 0, writePosY = 0, writeImageNoOfs = 0, writeSelectValOfs = 0;
      byte[] bytes;
      string imgFile;
      ControlImageAndTextInfo imageInfo = null;
      ImageAddressIndex value;

      modelsTotalItems = item.ImageAndTextInfoList.Count;

      itemsBlock[ofs + 7] = 6; // ControlItemTypeIdentifier

      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 8);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.DimX, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.DimY, itemsBlock, ofs + 20);

      int posSize = 4;
      int imgNoSize = 1;

      for (idx = 0; idx < modelsTotalItems; idx++) {
        // For entry 0 the selection offset is still 0, so that entry's SelectionValue is written
        // to record bytes 0 to 3.
        if (idx == 0) {
          writePosX = 128;
          writePosY = 132;
          writeImageNoOfs = 136;
        } else if (idx == 1) {
          writePosX = 24;
          writePosY = 56;
          writeImageNoOfs = 120;
          writeSelectValOfs = 88;
        }
        imageInfo = item.ImageAndTextInfoList[idx];
        imgFile = null;
        // 255 marks "no image". It stays 255 when the entry has no merged image or when the name
        // was not registered for this page; the second case is logged.
        tmpInt = 255;
        imgFile = imageInfo.InternalMergedBkImageFile;
        if (!string.IsNullOrEmpty(imgFile)) {
          imgFile = System.IO.Path.GetFileName(imgFile);
        }
        if (!string.IsNullOrEmpty(imgFile)) {
          if (_knownFinalPageControlImages.TryGetValue(imgFile, out value)) {
            tmpInt = value.index;
          } else {
            message = string.Format("Image {0} not found in known images to get the image number for control {1}: ", imgFile, item.Name);
            Console.Error.WriteLine(message);
            _logLines.Add(message);
          }
        }

        DataConvert.WriteInt32LitEndToByteArray(imageInfo.BkImagePosX, itemsBlock, ofs + writePosX);
        DataConvert.WriteInt32LitEndToByteArray(imageInfo.BkImagePosY, itemsBlock, ofs + writePosY);
        DataConvert.WriteInt32LitEndToByteArray(imageInfo.SelectionValue, itemsBlock, ofs + writeSelectValOfs);

        itemsBlock[ofs + writeImageNoOfs] = Convert.ToByte(tmpInt);

        if (idx > 0) {
          writePosX = writePosX + posSize;
          writePosY = writePosY + posSize;
          writeSelectValOfs = writeSelectValOfs + posSize;
          writeImageNoOfs = writeImageNoOfs + imgNoSize;
        }
      }

      // The push settings and effect color follow the image tables. The color is converted the
      // same way as the other colors and throws on a name it cannot parse.
      itemsBlock[ofs + 138] = Convert.ToByte(item.UsePushValue);

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.BtnDownEffectColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 140, bytes.Length);
      itemsBlock[ofs + 139] = Convert.ToByte(item.BtnDownEffectMode);
      DataConvert.WriteInt32LitEndToByteArray(item.PushValue, itemsBlock, ofs + 144);
      DataConvert.WriteInt32LitEndToByteArray(item.ToggleValue, itemsBlock, ofs + 148);
      
      // The marker bytes are filled only when a data source is set; otherwise they stay zero.
      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 152] = Convert.ToByte(item.StatusMarkerParams.DataSource); 
        itemsBlock[ofs + 153] = Convert.ToByte( item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 154] = Convert.ToByte(item.StatusMarkerParams.BitMaskCode);
        itemsBlock[ofs + 155] = Convert.ToByte( item.StatusMarkerParams.DataFormat);
        itemsBlock[ofs + 156] = Convert.ToByte( item.StatusMarkerParams.ScanMode);
      }

      // These values come from AssignControlsLinkNo, which must run before this method; 255 means
      // no linked child.
      itemsBlock[ofs + 157] = Convert.ToByte(item.CompileTimeChildNo0); // TouchObjectsLinkSupport
      itemsBlock[ofs + 158] = Convert.ToByte(item.CompileTimeChildNo1); // TouchObjectsLinkSupport
    }
    /// <summary>
    /// Writes a slider record, type 10. Size, value range and two slot colors come first, then the
    /// sizes of image entry 0 at 24 and 28 and image numbers at 52 and 53. A third image entry
    /// throws, which aborts the page.
    /// </summary>
    private void HandleSlider(TouchPageSliderItem item, int ofs, byte[] itemsBlock) {
      int modelsTotalItems, idx = 0, tmpInt = 0, writeImgNoOfs = 0;
      byte[] bytes;
      string imgFile;

      ControlImageInfo imageInfo = null;

      ImageAddressIndex tmpVal;

      modelsTotalItems = item.ImageAndTextInfoList.Count;

      itemsBlock[ofs + 7] = 10; // ControlItemTypeIdentifier

      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 8);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.SliderLength, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.SliderWidth, itemsBlock, ofs + 20);
      DataConvert.WriteInt32LitEndToByteArray(item.SlotWidth, itemsBlock, ofs + 32);
      // The range values are cast to int before they are written as 32-bit fields.
      DataConvert.WriteInt32LitEndToByteArray((int)item.TopLeftVal, itemsBlock, ofs + 36);
      DataConvert.WriteInt32LitEndToByteArray((int)item.BottomRightVal, itemsBlock, ofs + 40);

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.SlotUpColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 44, bytes.Length);

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.SlotDownColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 48, bytes.Length);

      for (idx = 0; idx < modelsTotalItems; idx++) {
        imageInfo = item.ImageAndTextInfoList[idx];
        if (idx == 0) {
          DataConvert.WriteInt32LitEndToByteArray(imageInfo.BkImageDimX, itemsBlock, ofs + 24);
          DataConvert.WriteInt32LitEndToByteArray(imageInfo.BkImageDimY, itemsBlock, ofs + 28);
        }
        imgFile = null;
        tmpInt = 255;
        imgFile = imageInfo.InternalBkImageFile;
        if (!string.IsNullOrEmpty(imgFile)) {
          imgFile = System.IO.Path.GetFileName(imgFile);
        }
        if (!string.IsNullOrEmpty(imgFile)) {
          if (_knownFinalPageControlImages.TryGetValue(imgFile, out tmpVal)) {
            tmpInt = tmpVal.index;
          } else {
            message = string.Format("Image {0} not found in known images to get the image number for control {1}: ", imgFile, item.Name);
            Console.Error.WriteLine(message);
            _logLines.Add(message);
          }
        }

        switch (idx) {
          case 0:
            writeImgNoOfs = 52;
            break;
          case 1:
            writeImgNoOfs = 53;
            break;
          default:
            throw new ArgumentException("Unexpected image index");
        }

        itemsBlock[ofs + writeImgNoOfs] = Convert.ToByte(tmpInt);
      }

      itemsBlock[ofs + 54] = item.UseGlowEffect;
      itemsBlock[ofs + 55] = item.Orientation;

      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 56] = Convert.ToByte(item.StatusMarkerParams.DataSource); ;
        itemsBlock[ofs + 57] = Convert.ToByte(item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 58] = Convert.ToByte(item.StatusMarkerParams.BitMaskCode);
        itemsBlock[ofs + 59] = Convert.ToByte(item.StatusMarkerParams.DataFormat);
        itemsBlock[ofs + 60] = Convert.ToByte(item.StatusMarkerParams.ScanMode);
      }
      
      itemsBlock[ofs + 61] = Convert.ToByte(item.CompileTimeChildNo0); // TouchObjectsLinkSupport
      itemsBlock[ofs + 62] = Convert.ToByte(item.CompileTimeChildNo1); // TouchObjectsLinkSupport

      // The special-mode fields occupy record bytes 80 to 106 and are written only when
      // specialModeActive is set.
      if (specialModeActive) {
        itemsBlock[ofs + 80] = item.Sp_page_mode;
        itemsBlock[ofs + 81] = item.Sp_com_fix;
        itemsBlock[ofs + 82] = item.Sp_Reserve_A;
        itemsBlock[ofs + 83] = item.Sp_Reserve_B;
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_com_id_clicked_16, itemsBlock, ofs + 82);
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_com_id_released_16, itemsBlock, ofs + 84);
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_com_id_value_change_16, itemsBlock, ofs + 86);
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_Reserve_C_16, itemsBlock, ofs + 88);
        DataConvert.WriteInt32LitEndToByteArray(item.Sp_MoveOutLinks_32, itemsBlock, ofs + 90);
        DataConvert.WriteInt32LitEndToByteArray(item.Sp_MoveOutRechts_32, itemsBlock, ofs + 94);
        DataConvert.WriteInt32LitEndToByteArray(item.Sp_MoveOutOben_32, itemsBlock, ofs + 98);
        DataConvert.WriteInt32LitEndToByteArray(item.Sp_MoveOutUnten_32, itemsBlock, ofs + 102);
        itemsBlock[ofs + 106] = item.TouchmodeRectOnLevel;

      }
    }
    /// <summary>
    /// Writes a slider-view record, type 11. The layout matches the slider but is packed closer and
    /// has no colors: image sizes at 20 and 24, image numbers at 36 and 37, orientation at 38,
    /// markers at 40 to 44 and children at 45 and 46.
    /// </summary>
    private void HandleSliderView(TouchPageSliderViewItem item, int ofs, byte[] itemsBlock) {
      int modelsTotalItems, idx = 0, tmpInt = 0, writeImgNoOfs = 0;
      string imgFile;
      ControlImageInfo imageInfo = null;
      ImageAddressIndex tmpVal;

      modelsTotalItems = item.ImageAndTextInfoList.Count;

      itemsBlock[ofs + 7] = 11; // ControlItemTypeIdentifier

      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 8);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.SliderLength, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray((int)item.TopLeftVal, itemsBlock, ofs + 28);
      DataConvert.WriteInt32LitEndToByteArray((int)item.BottomRightVal, itemsBlock, ofs + 32);

      for (idx = 0; idx < modelsTotalItems; idx++) {
        imageInfo = item.ImageAndTextInfoList[idx];
        if (idx == 0) {
          DataConvert.WriteInt32LitEndToByteArray(imageInfo.BkImageDimX, itemsBlock, ofs + 20);
          DataConvert.WriteInt32LitEndToByteArray(imageInfo.BkImageDimY, itemsBlock, ofs + 24);
        }
        imgFile = null;
        tmpInt = 255;
        imgFile = imageInfo.InternalBkImageFile;
        if (!string.IsNullOrEmpty(imgFile)) {
          imgFile = System.IO.Path.GetFileName(imgFile);
        }
        if (!string.IsNullOrEmpty(imgFile)) {
          if (_knownFinalPageControlImages.TryGetValue(imgFile, out tmpVal)) {
            tmpInt = tmpVal.index;
          } else {
            message = string.Format("Image {0} not found in known images to get the image number for control {1}: ", imgFile, item.Name);
            Console.Error.WriteLine(message);
            _logLines.Add(message);
          }
        }

        switch (idx) {
          case 0:
            writeImgNoOfs = 36;
            break;
          case 1:
            writeImgNoOfs = 37;
            break;
          default:
            // Only two image entries are supported; any more throws and aborts the page.
            throw new ArgumentException("Unexpected image index");
        }

        itemsBlock[ofs + writeImgNoOfs] = Convert.ToByte(tmpInt);
      }
      
      itemsBlock[ofs + 38] = item.Orientation;

      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 40] = Convert.ToByte(item.StatusMarkerParams.DataSource);
        itemsBlock[ofs + 41] = Convert.ToByte(item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 42] = Convert.ToByte(item.StatusMarkerParams.BitMaskCode);
        itemsBlock[ofs + 43] = Convert.ToByte(item.StatusMarkerParams.DataFormat);
        itemsBlock[ofs + 44] = Convert.ToByte(item.StatusMarkerParams.ScanMode);
      }
      
      itemsBlock[ofs + 45] = Convert.ToByte(item.CompileTimeChildNo0); // TouchObjectsLinkSupport
      itemsBlock[ofs + 46] = Convert.ToByte(item.CompileTimeChildNo1); // TouchObjectsLinkSupport

      // The special-mode fields are four bytes starting at 64.
      if (specialModeActive) {
        itemsBlock[ofs + 64] = item.Sp_page_mode;
        itemsBlock[ofs + 65] = item.Sp_com_fix;
        itemsBlock[ofs + 66] = item.Sp_Reserve_A;
        itemsBlock[ofs + 67] = item.Sp_Reserve_B;
      }
    }

    /// <summary>
    /// Writes a bargraph record, type 13, with no images: geometry, the valid range cast to int,
    /// under- and overflow limits, three colors at 40, 44 and 48, orientation at 52, markers from
    /// 56, children at 61 and 62, and special fields from 80.
    /// </summary>
    private void HandleBargraph(TouchPageBargraphItem item, int ofs, byte[] itemsBlock) {
      byte[] bytes;

      itemsBlock[ofs + 7] = 13; // ControlItemTypeIdentifier

      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 8);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.DimX, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.DimY, itemsBlock, ofs + 20);
      DataConvert.WriteInt32LitEndToByteArray((int)item.ValidRangeMinValue, itemsBlock, ofs + 24);
      DataConvert.WriteInt32LitEndToByteArray((int)item.ValidRangeMaxValue, itemsBlock, ofs + 28); ;
      DataConvert.WriteInt32LitEndToByteArray(item.UnderFlowMinValue, itemsBlock, ofs + 32);
      DataConvert.WriteInt32LitEndToByteArray(item.OverFlowMaxValue, itemsBlock, ofs + 36);

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.UnderFlowColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 40, bytes.Length);

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.ValidColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 44, bytes.Length);

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.OverFlowColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 48, bytes.Length);

      itemsBlock[ofs + 52] = item.BargraphOrientation;
      // ofs 53 - 55 nicht benutzt

      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 56] = Convert.ToByte(item.StatusMarkerParams.DataSource); ;
        itemsBlock[ofs + 57] = Convert.ToByte(item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 58] = Convert.ToByte(item.StatusMarkerParams.BitMaskCode);
        itemsBlock[ofs + 59] = Convert.ToByte(item.StatusMarkerParams.DataFormat);
        itemsBlock[ofs + 60] = Convert.ToByte(item.StatusMarkerParams.ScanMode);
      }
      
      itemsBlock[ofs + 61] = Convert.ToByte(item.CompileTimeChildNo0); // TouchObjectsLinkSupport
      itemsBlock[ofs + 62] = Convert.ToByte(item.CompileTimeChildNo1); // TouchObjectsLinkSupport

      if (specialModeActive) {
        itemsBlock[ofs + 80] = item.Sp_page_mode;
        itemsBlock[ofs + 81] = item.Sp_com_fix; 
        itemsBlock[ofs + 82] = item.Sp_Reserve_A;
        itemsBlock[ofs + 83] = item.Sp_Reserve_B;
      }
    }

    /// <summary>
    /// Writes a value-edit record, type 12. The setpoint pairs, unit and description texts, display
    /// options and step values are placed at fixed offsets.
    /// </summary>
    private void HandleValueEdit(TouchPageValueEditItem item, int ofs, byte[] itemsBlock) {
      byte[] bytes;

      itemsBlock[ofs + 7] = 12; // ControlItemTypeIdentifier

      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 8);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.DimX, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.DimY, itemsBlock, ofs + 20);
      DataConvert.WriteInt32LitEndToByteArray(item.TextPosX, itemsBlock, ofs + 24);
      DataConvert.WriteInt32LitEndToByteArray(item.TextPosY, itemsBlock, ofs + 28);
      DataConvert.WriteInt32LitEndToByteArray((int)item.SrcValMin, itemsBlock, ofs + 32);
      DataConvert.WriteInt32LitEndToByteArray((int)item.SrcValMax, itemsBlock, ofs + 36);

      // SpActivePairsCode + 1 pairs are read, so SetPoints must hold at least that many. Otherwise
      // this throws and the page is aborted.
      if ((item.SpActivePairsCode + 1) > item.SetPoints.Count) {
        message = string.Format("ValueEdit {0}: Index {1} - out of range for setpoint array access", item.Name, item.SpActivePairsCode + 1);
        Console.Error.WriteLine(message);
        throw new IndexOutOfRangeException(message);
      }

      int Limit = 0;
      // Pairs are written only when the code is above zero. A code of 3 writes 4 pairs: source
      // values at 40, 44, 48 and 52, and output values at 72, 76, 80 and 84. The source table fits
      // 8 pairs before 72.
      if (item.SpActivePairsCode > 0) {
        Limit = Math.Min(item.SpActivePairsCode + 1, item.SetPoints.Count);
        int sizeLong = 4; // in this case it's a 32 bit value
        int srcValOfs = 40;
        int outValOfs = 72;

        for (int i = 0; i < Limit; i++) {
          SetPointParams sp = item.SetPoints[i];
          DataConvert.WriteInt32LitEndToByteArray(sp.SrcValue, itemsBlock, ofs + srcValOfs);
          DataConvert.WriteInt32LitEndToByteArray(sp.OutValue, itemsBlock, ofs + outValOfs);

          srcValOfs = srcValOfs + sizeLong;
          outValOfs = outValOfs + sizeLong;
        }
      }

      if (!string.IsNullOrEmpty(item.UnitText)) {
        bytes = Encoding.Default.GetBytes(item.UnitText);
        // The unit text takes at most 6 bytes at 104, and the description at most 23 bytes at 112,
        // each leaving zero bytes before the next field.
        Limit = Math.Min(6, bytes.Length);
        Array.Copy(bytes, 0, itemsBlock, ofs + 104, Limit);
      }

      if (!string.IsNullOrEmpty(item.DescText)) {
        bytes = Encoding.Default.GetBytes(item.DescText);
        Limit = Math.Min(23, bytes.Length);
        Array.Copy(bytes, 0, itemsBlock, ofs + 112, Limit);
      }

      itemsBlock[ofs + 136] = Convert.ToByte(item.DecimalPlaces);
      itemsBlock[ofs + 137] = Convert.ToByte(item.DisplayMode);
      itemsBlock[ofs + 138] = Convert.ToByte(item.TextAlign);
      itemsBlock[ofs + 139] = Convert.ToByte(item.TouchFontNo);
      itemsBlock[ofs + 140] = Convert.ToByte(item.ShowPlusSign);
      itemsBlock[ofs + 141] = item.DisplayFormat;
      itemsBlock[ofs + 142] = Convert.ToByte(item.LeadingZeros);
      itemsBlock[ofs + 143] = item.SpActivePairsCode;

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.TextColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 144, bytes.Length);
      
      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 148] = Convert.ToByte(item.StatusMarkerParams.DataSource); 
        itemsBlock[ofs + 149] = Convert.ToByte(item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 150] = Convert.ToByte(item.StatusMarkerParams.BitMaskCode);
        itemsBlock[ofs + 151] = Convert.ToByte(item.StatusMarkerParams.DataFormat);
        itemsBlock[ofs + 152] = Convert.ToByte(item.StatusMarkerParams.ScanMode);
      }
      
      itemsBlock[ofs + 153] = Convert.ToByte(item.CompileTimeChildNo0); // TouchObjectsLinkSupport
      itemsBlock[ofs + 154] = Convert.ToByte(item.CompileTimeChildNo1); // TouchObjectsLinkSupport
      
      itemsBlock[ofs + 155] = item.InputMode;
      // The three step values are 16-bit fields at 156, 158 and 160, which are the last bytes the
      // record uses.
      DataConvert.WriteUInt16LitEndToByteArray(item.StepUpdownBtFirst, itemsBlock, ofs + 156);
      DataConvert.WriteUInt16LitEndToByteArray(item.StepUpdownBtSlow, itemsBlock, ofs + 158);
      DataConvert.WriteUInt16LitEndToByteArray(item.StepUpdownBtFast, itemsBlock, ofs + 160);
    }

    /// <summary>
    /// Writes a push-button record, type 5. Image entry 0 goes to 32, 36 and 45, and entry 1 to 24,
    /// 28 and 44, which is the reverse of the dim button.
    /// </summary>
    private void HandlePushButton(TouchPagePushButtonItem item, int ofs, byte[] itemsBlock) {
      int modelsTotalItems, idx = 0, tmpInt = 0, writeImageOriginalXOfs = 0, writeImageOriginalYOfs = 0, writeImageNoOfs = 0;
      byte[] bytes;
      string imgFile;

      ControlImageAndTextInfo imageInfo = null;
      ImageAddressIndex tmpVal;

      modelsTotalItems = item.ImageAndTextInfoList.Count;

      itemsBlock[ofs + 7] = 5; // ControlItemTypeIdentifier

      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 8);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.DimX, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.DimY, itemsBlock, ofs + 20);

      for (idx = 0; idx < modelsTotalItems; idx++) {
        imageInfo = item.ImageAndTextInfoList[idx];

        imgFile = null;
        tmpInt = 255;
        imgFile = imageInfo.InternalMergedBkImageFile;
        if (!string.IsNullOrEmpty(imgFile)) {
          imgFile = System.IO.Path.GetFileName(imgFile);
        }
        if (!string.IsNullOrEmpty(imgFile)) {
          if (_knownFinalPageControlImages.TryGetValue(imgFile, out tmpVal)) {
            tmpInt = tmpVal.index;
          } else {
            message = string.Format("Image {0} not found in known images to get the image number for control {1}: ", imgFile, item.Name);
            Console.Error.WriteLine(message);
            _logLines.Add(message);
          }
        }

        switch (idx) {
          case 0:
            writeImageOriginalXOfs = 32;
            writeImageOriginalYOfs = 36;
            writeImageNoOfs = 45;
            break;
          case 1:
            writeImageOriginalXOfs = 24;
            writeImageOriginalYOfs = 28;
            writeImageNoOfs = 44;
            break;
          default:
            throw new ArgumentException("Unexpected image index");
        }

        DataConvert.WriteInt32LitEndToByteArray(imageInfo.MergedBkImagePosX, itemsBlock, ofs + writeImageOriginalXOfs);
        DataConvert.WriteInt32LitEndToByteArray(imageInfo.MergedBkImagePosY, itemsBlock, ofs + writeImageOriginalYOfs);
        itemsBlock[ofs + writeImageNoOfs] = Convert.ToByte(tmpInt);
      }
      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.BtnDownEffectColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 40, bytes.Length);
      itemsBlock[ofs + 46] = Convert.ToByte(item.BtnDownEffectMode);

      // The target marker fields, including PushButtonMode at 51, are written only when the target
      // has a data source, so with no target the mode byte stays zero.
      if (item.TargetMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 48] = Convert.ToByte(item.TargetMarkerParams.DataSource); ;
        itemsBlock[ofs + 49] = Convert.ToByte(item.TargetMarkerParams.MarkerNo);
        itemsBlock[ofs + 50] = Convert.ToByte(item.TargetMarkerParams.BitMaskCode);
        itemsBlock[ofs + 51] = Convert.ToByte(item.PushButtonMode);
      }

      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 52] = Convert.ToByte(item.StatusMarkerParams.DataSource); ;
        itemsBlock[ofs + 53] = Convert.ToByte(item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 54] = Convert.ToByte(item.StatusMarkerParams.BitMaskCode);
        itemsBlock[ofs + 55] = Convert.ToByte(item.StatusMarkerParams.ScanMode);
      }

      // In this record the child numbers at 56 and 57 are written only in special mode; otherwise
      // they stay zero rather than 255.
      if (specialModeActive) {
        itemsBlock[ofs + 76] = item.Sp_page_mode;
        itemsBlock[ofs + 77] = item.Sp_com_fix;
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_com_id_clicked_16, itemsBlock, ofs + 78);
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_com_id_released_16, itemsBlock, ofs + 80);
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_com_id_push_timer_0_16, itemsBlock, ofs + 82);
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_com_id_push_timer_1_16, itemsBlock, ofs + 84);
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_time_ms_16, itemsBlock, ofs + 86);
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_FirstRepTimePeriod_ms_16, itemsBlock, ofs + 88);
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_timer_mode, itemsBlock, ofs + 90);

        DataConvert.WriteInt16LitEndToByteArray(item.Sp_auto_update_on_click, itemsBlock, ofs + 91);
        DataConvert.WriteInt16LitEndToByteArray(item.Sp_auto_update_on_release, itemsBlock, ofs + 92);
                
        itemsBlock[ofs + 56] = Convert.ToByte(item.CompileTimeChildNo0); // TouchObjectsLinkSupport
        itemsBlock[ofs + 57] = Convert.ToByte(item.CompileTimeChildNo1); // TouchObjectsLinkSupport
      }
    }

    /// <summary>
    /// Writes a dim-button record, type 2. Image entry 0 goes to 24, 28 and 40, and entry 1 to 32,
    /// 36 and 41. Then come one child number, the step settings from 43 to 63, markers at 64 to 67,
    /// and the effect bytes and color from 70.
    /// </summary>
    private void HandleDimButton(TouchPageDimButtonItem item, int ofs, byte[] itemsBlock) {
      int modelsTotalItems, idx = 0, tmpInt = 0, writeImageOriginalXOfs = 0, writeImageOriginalYOfs = 0, writeImageNoOfs = 0;
      byte[] bytes;
      string imgFile;

      ControlImageAndTextInfo imageInfo = null;
      ImageAddressIndex tmpVal;

      modelsTotalItems = item.ImageAndTextInfoList.Count;

      itemsBlock[ofs + 7] = 2; // ControlItemTypeIdentifier

      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 8);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.DimX, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.DimY, itemsBlock, ofs + 20);

      for (idx = 0; idx < modelsTotalItems; idx++) {
        imageInfo = item.ImageAndTextInfoList[idx];
         
        imgFile = null;
        tmpInt = 255;
        imgFile = imageInfo.InternalMergedBkImageFile;
        if (!string.IsNullOrEmpty(imgFile)) {
          imgFile = System.IO.Path.GetFileName(imgFile);
        }
        if (!string.IsNullOrEmpty(imgFile)) {
          if (_knownFinalPageControlImages.TryGetValue(imgFile, out tmpVal)) {
            tmpInt = tmpVal.index;
          } else {
            message = string.Format("Image {0} not found in known immages to get the image number for control {1}: ", imgFile, item.Name);
            Console.Error.WriteLine(message);
            _logLines.Add(message);
          }
        }

        switch (idx) {
          case 0:
            writeImageOriginalXOfs = 24;
            writeImageOriginalYOfs = 28;
            writeImageNoOfs = 40;
            break;
          case 1:
            writeImageOriginalXOfs = 32;
            writeImageOriginalYOfs = 36;
            writeImageNoOfs = 41;
            break;
          default:
            throw new ArgumentException("Unexpected image index");
        }

        DataConvert.WriteInt32LitEndToByteArray(imageInfo.MergedBkImagePosX, itemsBlock, ofs + writeImageOriginalXOfs);
        DataConvert.WriteInt32LitEndToByteArray(imageInfo.MergedBkImagePosY, itemsBlock, ofs + writeImageOriginalYOfs);
        itemsBlock[ofs + writeImageNoOfs] = Convert.ToByte(tmpInt);
      }

      // Only the first child link is stored for this control type.
      itemsBlock[ofs + 42] = Convert.ToByte(item.CompileTimeChildNo0); // TouchObjectsLinkSupport


      itemsBlock[ofs + 43] = item.DimStepSlowMumSteps;
      DataConvert.WriteInt32LitEndToByteArray(item.TimeFirstStepMs, itemsBlock, ofs + 44);
      DataConvert.WriteInt32LitEndToByteArray(item.TimeRepNextStepsMs, itemsBlock, ofs + 48);

      DataConvert.WriteInt32LitEndToByteArray(item.DimStepOnClicked, itemsBlock, ofs + 52);
      DataConvert.WriteInt32LitEndToByteArray(item.DimStepSlow, itemsBlock, ofs + 56);
      DataConvert.WriteInt32LitEndToByteArray(item.DimStepFast, itemsBlock, ofs + 60);

      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 64] = Convert.ToByte(item.StatusMarkerParams.DataSource); ;
        itemsBlock[ofs + 65] = Convert.ToByte(item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 66] = Convert.ToByte(item.StatusMarkerParams.BitMaskCode);
        itemsBlock[ofs + 67] = Convert.ToByte(item.StatusMarkerParams.ScanMode);
      }

      itemsBlock[ofs + 70] = Convert.ToByte(item.UseGlowEffect);
      itemsBlock[ofs + 71] = Convert.ToByte(item.BtnDownEffectMode);
      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.BtnDownEffectColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 72, bytes.Length);
    }

    /// <summary>
    /// Writes a color-button record, type 15. It has no images: geometry, palette settings, effect
    /// mode, two colors at 28 and 32, a child number at 36 and the save flag at 37.
    /// </summary>
    private void HandleColorButton(TouchPageColorButtonItem item, int ofs, byte[] itemsBlock) {
      byte[] bytes;

      itemsBlock[ofs + 7] = 15; // ControlItemTypeIdentifier

      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 8);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.DimX, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.DimY, itemsBlock, ofs + 20);
      itemsBlock[ofs + 24] = item.PaletteType;
      itemsBlock[ofs + 25] = item.PaletteColorNo;
      itemsBlock[ofs + 26] = item.TouchMode;
      itemsBlock[ofs + 27] = Convert.ToByte(item.BtnDownEffectMode);

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.BtnDownEffectColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 28, bytes.Length);
      
      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.FixedColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 32, bytes.Length);
      
      itemsBlock[ofs + 36] = Convert.ToByte(item.CompileTimeChildNo0); // TouchObjectsLinkSupport

      // The save flag is forced to 0 for palette type 0 or any type above 3; only types 1 to 3
      // carry SaveColorEnabled.
      if (item.PaletteType == 0 || item.PaletteType > 3) {
        itemsBlock[ofs + 37] = 0;  // Button has no function and doesn't confirm save-usage 
      } else {
        itemsBlock[ofs + 37] = item.SaveColorEnabled;  // EnableSave
      }

      if (specialModeActive) {
        itemsBlock[ofs + 56] = item.Sp_page_mode;
        itemsBlock[ofs + 57] = item.Sp_param1;
        itemsBlock[ofs + 58] = item.Sp_param2;
        itemsBlock[ofs + 59] = item.Sp_param3;

        bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.Sp_colorname), true, true);
        Array.Copy( bytes, 0, itemsBlock, ofs + 60, bytes.Length);
      }
    }

    /// <summary>
    /// Writes a color-edit record, type 16, with no images. Bytes 24 to 26 hold display mode,
    /// effect mode and dialog palette. The marker uses three bytes at 32, and the description takes
    /// up to 23 bytes at 52.
    /// </summary>
    private void HandleColorEdit(TouchPageColorEditItem item, int ofs, byte[] itemsBlock) {
      byte[] bytes;

      itemsBlock[ofs + 7] = 16; // ControlItemTypeIdentifier

      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 8);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.DimX, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.DimY, itemsBlock, ofs + 20);
      
      itemsBlock[ofs + 24] = item.DisplayMode;
     
      itemsBlock[ofs + 26] = item.UsedDialogPalette; // Scalable or fixed dialog
      
      itemsBlock[ofs + 25] = Convert.ToByte(item.BtnDownEffectMode);

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.BtnDownEffectColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 28, bytes.Length);
      
      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 32] = Convert.ToByte(item.StatusMarkerParams.DataSource);
        itemsBlock[ofs + 33] = Convert.ToByte(item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 34] = Convert.ToByte(item.StatusMarkerParams.ScanMode);
      }

      if (!string.IsNullOrEmpty(item.DescText)) {
        bytes = Encoding.Default.GetBytes(item.DescText);
        int Limit = Math.Min(23, bytes.Length);
        Array.Copy(bytes, 0, itemsBlock, ofs + 52, Limit);
      }
      
      if (specialModeActive) {
        itemsBlock[ofs + 76] = item.Sp_page_mode;
        itemsBlock[ofs + 77] = item.Sp_param1;
        itemsBlock[ofs + 78] = item.Sp_param2;
        itemsBlock[ofs + 79] = item.Sp_param3;

        bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.Sp_colorname), true, true);
        Array.Copy( bytes, 0, itemsBlock, ofs + 80, bytes.Length);
      }
    }

    /// <summary>
    /// Writes a link-menu record, type 17. Position and size sit four bytes later than in the other
    /// records, at 12 to 27. It then fills two rows of up to 16 buttons, each with image positions,
    /// image numbers, link page numbers and 16-bit passwords.
    /// </summary>
    private void HandleLinkMenu(TouchPageLinkMenuItem item, int ofs, byte[] itemsBlock) {
      int modelsTotalItems = 0, modelsTotalSub = 0, idxRow = 0, idxImg = 0, tmpInt = 0, writedx = 0, writedy = 0, writeBkImgNo = 0;
      byte[] bytes;
      string imgFile;
      ControlImageAndTextInfo imageInfo = null;
      List<TouchPageLinkMenuSubItem> subItems = null;
      TouchPageLinkMenuSubItem subItem;
      ImageAddressIndex imageEntry;

      int imgNoSize = 1;
      int posSize = 4;

      // ofs in file record format for (,,) writing in implementation: ofs + subWriteOfsDx, ofs + subWriteOfsDy, ofs + subWriteImgOfs
      int subWriteImgOfs = 0, subWriteOfsDx1 = 0, subWriteOfsDy1 = 0, subWriteOfsDx0 = 0, subWriteOfsDy0 = 0, subWriteOfsDx2 = 0, subWriteOfsDy2 = 0, subWriteOfsMap = 0, subWriteLpMap = 0;

      itemsBlock[ofs + 7] = 17; // ControlItemTypeIdentifier
      //  ofs + 8 - 11 ???


      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.DimX, itemsBlock, ofs + 20);
      DataConvert.WriteInt32LitEndToByteArray(item.DimY, itemsBlock, ofs + 24);

      itemsBlock[ofs + 33] = item.LinkMenuOrientation;
      itemsBlock[ofs + 34] = item.LinkMenuButtonCount;
      itemsBlock[ofs + 35] = item.LinkMenuBarOpenStateOnPageLoad;

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.BtnDownEffectColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 28, bytes.Length);
      itemsBlock[ofs + 32] = Convert.ToByte(item.BtnDownEffectMode);

      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 36] = Convert.ToByte(item.StatusMarkerParams.DataSource);
        itemsBlock[ofs + 37] = Convert.ToByte(item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 38] = Convert.ToByte(item.StatusMarkerParams.BitMaskCode);
        itemsBlock[ofs + 39] = Convert.ToByte(item.StatusMarkerParams.ScanMode);
      }

      modelsTotalItems = 16;

      int btnMapSize = 1;
      int pwUi16SubWriteOfsDx = 2;
      int imgSize = 1;

      // First presets, for both rows, the two image-number tables and the link-page table to 255,
      // so that buttons without data read as "none". Row 0 uses 56, 200 and 344; row 1 uses 392,
      // 536 and 680, each 16 bytes long.
      for (int i_Row_Field = 0; i_Row_Field < 2; i_Row_Field++) {
        if (i_Row_Field == 0) {
          subWriteImgOfs = 56;
          subWriteOfsDx0 = 200;
          subWriteOfsDy0 = 344;
        } else {
          subWriteImgOfs = 392;
          subWriteOfsDx0 = 536;
          subWriteOfsDy0 = 680;
        }

        for (idxImg = 0; idxImg < modelsTotalItems; idxImg++) {
          itemsBlock[ofs + subWriteImgOfs] = Convert.ToByte(0xff);
          itemsBlock[ofs + subWriteOfsDx0] = Convert.ToByte(0xff);
          itemsBlock[ofs + subWriteOfsDy0] = Convert.ToByte(0xff);

          subWriteImgOfs = subWriteImgOfs + imgSize;
          subWriteOfsDx0 = subWriteOfsDx0 + imgSize;
          subWriteOfsDy0 = subWriteOfsDy0 + btnMapSize;
        }
      }

      // Row 0 is always filled. Row 1 is filled only when a status data source is set, which
      // matches the rows that CollectLinkMenuImages registered.
      for (int i_Row_Field = 0; i_Row_Field < 2; i_Row_Field++) {
        subItems = null;
        
        if (i_Row_Field == 0) {
          // Preset
          subItems = item.TouchPageLinkMenu0Items;
          subWriteOfsDx1 = 72;
          subWriteOfsDy1 = 136;
          subWriteImgOfs = 56;
          subWriteOfsDx2 = 216;
          subWriteOfsDy2 = 280;
          subWriteOfsDx0 = 200;
          subWriteOfsMap = 344;
          subWriteLpMap = 360;
        } else if (i_Row_Field == 1) {
          if (item.StatusMarkerParams.DataSource > 0) {
            // Preset
            subItems = item.TouchPageLinkMenu1Items;
            subWriteOfsDx1 = 408;
            subWriteOfsDy1 = 472;
            subWriteImgOfs = 392;
            subWriteOfsDx2 = 552;
            subWriteOfsDy2 = 616;
            subWriteOfsDx0 = 536;
            subWriteOfsMap = 680;
            subWriteLpMap = 696;
          }
        } else {
          throw new ArgumentException();
        }
        // Preset ende

        if (subItems != null) {
          // For button k in row 0, the normal image goes to X 72 + 4k, Y 136 + 4k and number 56 +
          // k, and the second image to 216 + 4k, 280 + 4k and 200 + k. For example, k = 2 uses 80,
          // 144, 58 and 224, 288, 202.
          for (idxRow = 0; idxRow < subItems.Count; idxRow++) {
            subItem = subItems[idxRow];

            // A null sub item ends the row, so buttons after it are not written.
            if (subItem == null) {
              break;
            }

            modelsTotalSub = subItem.ImageAndTextInfoList.Count;

            for (idxImg = 0; idxImg < modelsTotalSub; idxImg++) {
              imageInfo = subItem.ImageAndTextInfoList[idxImg];
              imgFile = null;
              tmpInt = 255;
              imgFile = imageInfo.InternalMergedBkImageFile;
              if (!string.IsNullOrEmpty(imgFile)) {
                imgFile = System.IO.Path.GetFileName(imgFile);
              }
              if (!string.IsNullOrEmpty(imgFile)) {
                if (_knownFinalPageControlImages.TryGetValue(imgFile, out imageEntry)) {
                  tmpInt = imageEntry.index;
                } else {
                  message = string.Format("Image {0} not found in known images to get the image number for control {1}: ", imgFile, item.Name);
                  Console.Error.WriteLine(message);
                  _logLines.Add(message);
                }
              }
              switch (idxImg) {
                case 0:
                  writedx = subWriteOfsDx1;
                  writedy = subWriteOfsDy1;
                  writeBkImgNo = subWriteImgOfs;
                  subWriteOfsDx1 = subWriteOfsDx1 + posSize;
                  subWriteOfsDy1 = subWriteOfsDy1 + posSize;
                  subWriteImgOfs = subWriteImgOfs + imgNoSize;
                  break;
                case 1:
                  writedx = subWriteOfsDx2;
                  writedy = subWriteOfsDy2;
                  writeBkImgNo = subWriteOfsDx0;
                  subWriteOfsDx2 = subWriteOfsDx2 + posSize;
                  subWriteOfsDy2 = subWriteOfsDy2 + posSize;
                  subWriteOfsDx0 = subWriteOfsDx0 + imgNoSize;
                  break;
                default:
                  throw new ArgumentException("Unexpected image index");
              }
              DataConvert.WriteInt32LitEndToByteArray(imageInfo.MergedBkImagePosX, itemsBlock, ofs + writedx);
              DataConvert.WriteInt32LitEndToByteArray(imageInfo.MergedBkImagePosY, itemsBlock, ofs + writedy);
              itemsBlock[ofs + writeBkImgNo] = Convert.ToByte(tmpInt);
            }

            itemsBlock[ofs + subWriteOfsMap] = Convert.ToByte(subItem.LinkPageNo);
            
            // The link page goes to the byte table and the password to a 16-bit table at 360 + 2k.
            // Convert.ToUInt16 throws for a password above 65535, which aborts the page.
            DataConvert.WriteUInt16LitEndToByteArray(Convert.ToUInt16(subItem.Password), itemsBlock, ofs + subWriteLpMap);
            
            subWriteOfsMap = subWriteOfsMap + btnMapSize;
            subWriteLpMap = subWriteLpMap + pwUi16SubWriteOfsDx;
          }
        }
      }
    }

    /// <summary>
    /// Writes a link-button record, type 1. The password is at 8 to 11, geometry at 16 to 31, image
    /// entry 0 at 32, 36 and 52, entry 1 at 40, 44 and 53, and then the color, both link pages, the
    /// effect mode, markers and special fields.
    /// </summary>
    private void HandleLinkButton(TouchPageLinkButtonItem item, int ofs, byte[] itemsBlock) {
      int modelsTotal = 0, idx = 0, tmpInt = 0, writePosXOfs = 0, writePosYOfs = 0, writeImageNoOfs = 0;
      uint Password = 0; // Write to position 8-11 = 4Byte
      byte[] bytes;
      string imgFile;

      ControlImageAndTextInfo imageInfo = null;

      ImageAddressIndex imageEntry;

      modelsTotal = item.ImageAndTextInfoList.Count;

      // The password field stays 0 unless UsePassword is set, whatever value Password holds.
      if (item.UsePassword) {
        Password = item.Password;
      }

      itemsBlock[ofs + 7] = 1; // ControlItemTypeIdentifier

      DataConvert.WriteUInt32LitEndToByteArray(Password, itemsBlock, ofs + 8);

      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 20);
      DataConvert.WriteInt32LitEndToByteArray(item.DimX, itemsBlock, ofs + 24);
      DataConvert.WriteInt32LitEndToByteArray(item.DimY, itemsBlock, ofs + 28);

      for (idx = 0; idx < modelsTotal; idx++) {
        imageInfo = item.ImageAndTextInfoList[idx];

        imgFile = null;
        tmpInt = 255;
        imgFile = imageInfo.InternalMergedBkImageFile;
        if (!string.IsNullOrEmpty(imgFile)) {
          imgFile = System.IO.Path.GetFileName(imgFile);
        }
        if (!string.IsNullOrEmpty(imgFile)) {
          if (_knownFinalPageControlImages.TryGetValue(imgFile, out imageEntry)) {
            tmpInt = imageEntry.index;
          } else {
            message = string.Format("Image {0} not found in known immages to get the image number for control {1}: ", imgFile, item.Name);
            Console.Error.WriteLine(message);
            _logLines.Add(message);
          }
        }

        switch (idx) {
          case 0:
            writePosXOfs = 32;
            writePosYOfs = 36;
            writeImageNoOfs = 52;
            break;
          case 1:
            writePosXOfs = 40;
            writePosYOfs = 44;
            writeImageNoOfs = 53;
            break;
          default:
            throw new ArgumentException("Unexpected image index");
        }

        DataConvert.WriteInt32LitEndToByteArray(imageInfo.MergedBkImagePosX, itemsBlock, ofs + writePosXOfs);
        DataConvert.WriteInt32LitEndToByteArray(imageInfo.MergedBkImagePosY, itemsBlock, ofs + writePosYOfs);
        itemsBlock[ofs + writeImageNoOfs] = Convert.ToByte(tmpInt);
      }

      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.BtnDownEffectColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 48, bytes.Length);
      // The first link page goes to byte 55 and the second to byte 54, the reverse of their index
      // order.
      itemsBlock[ofs + 55] = Convert.ToByte(item.LinkPageNo0);
      itemsBlock[ofs + 54] = Convert.ToByte(item.LinkPageNo1);
      itemsBlock[ofs + 56] = Convert.ToByte(item.BtnDownEffectMode);

      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 60] = Convert.ToByte(item.StatusMarkerParams.DataSource); ;
        itemsBlock[ofs + 61] = Convert.ToByte(item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 62] = Convert.ToByte(item.StatusMarkerParams.BitMaskCode);
        itemsBlock[ofs + 63] = Convert.ToByte(item.StatusMarkerParams.ScanMode);
      }

      if (specialModeActive) {
        itemsBlock[ofs + 80] = item.Sp_page_mode;
        itemsBlock[ofs + 81] = item.Sp_page_nr_rm_off;
        itemsBlock[ofs + 82] = item.Sp_page_nr_rm_on;
        itemsBlock[ofs + 83] = item.Sp_param_1;
        
      }
    }
    /// <summary>
    /// Writes a switch-time record, type 14. Image entry 0 goes to 24, 28 and 40, and entry 1 to
    /// 32, 36 and 41. Then come the time number at 42, markers at 44 to 47, effect mode at 51,
    /// color at 52 and up to 23 description bytes at 56.
    /// </summary>
    private void HandleSwTime(TouchPageSwTimeItem item, int ofs, byte[] itemsBlock) {
      int modelsTotalItems, idx = 0, tmpInt = 0, writePosXOfs = 0, writePosYOfs = 0, writeImageNoOfs = 0;
      byte[] bytes;
      string imgFile;
      ControlImageAndTextInfo imageInfo = null;
      ImageAddressIndex imageEntry;
      modelsTotalItems = item.ImageAndTextInfoList.Count;
      itemsBlock[ofs + 7] = 14; // ControlItemTypeIdentifier
      DataConvert.WriteInt32LitEndToByteArray(item.PosX, itemsBlock, ofs + 8);
      DataConvert.WriteInt32LitEndToByteArray(item.PosY, itemsBlock, ofs + 12);
      DataConvert.WriteInt32LitEndToByteArray(item.DimX, itemsBlock, ofs + 16);
      DataConvert.WriteInt32LitEndToByteArray(item.DimY, itemsBlock, ofs + 20);
      for (idx = 0; idx < modelsTotalItems; idx++) {
        imageInfo = item.ImageAndTextInfoList[idx];
        imgFile = null;
        tmpInt = 255;
        imgFile = imageInfo.InternalMergedBkImageFile;
        if (!string.IsNullOrEmpty(imgFile)) {
          imgFile = System.IO.Path.GetFileName(imgFile);
        }
        if (!string.IsNullOrEmpty(imgFile)) {
          if (_knownFinalPageControlImages.TryGetValue(imgFile, out imageEntry)) {
            tmpInt = imageEntry.index;
          } else {
            message = string.Format("Image {0} not found in known immages to get the image number for control {1}: ", imgFile, item.Name);
            Console.Error.WriteLine(message);
            _logLines.Add(message);
          }
        }

        switch (idx) {
          case 0:
            writePosXOfs = 24;
            writePosYOfs = 28;
            writeImageNoOfs = 40;
            break;
          case 1:
            writePosXOfs = 32;
            writePosYOfs = 36;
            writeImageNoOfs = 41;
            break;
          default:
            throw new ArgumentException("Unexpected image index");
        }

        DataConvert.WriteInt32LitEndToByteArray(imageInfo.MergedBkImagePosX, itemsBlock, ofs + writePosXOfs);
        DataConvert.WriteInt32LitEndToByteArray(imageInfo.MergedBkImagePosY, itemsBlock, ofs + writePosYOfs);
        itemsBlock[ofs + writeImageNoOfs] = Convert.ToByte(tmpInt);
      }
      
      itemsBlock[ofs + 42] = item.SwTimeNo;
      bytes = ImageHelper.GetColorAsSeggerByteSequence((Color)ColorConverter.ConvertFromString(item.BtnDownEffectColorName), true, true);
      Array.Copy(bytes, 0, itemsBlock, ofs + 52, bytes.Length);
      itemsBlock[ofs + 51] = Convert.ToByte(item.BtnDownEffectMode);
      
      if (item.StatusMarkerParams.DataSource > 0) {
        itemsBlock[ofs + 44] = Convert.ToByte(item.StatusMarkerParams.DataSource); ;
        itemsBlock[ofs + 45] = Convert.ToByte(item.StatusMarkerParams.MarkerNo);
        itemsBlock[ofs + 46] = Convert.ToByte(item.StatusMarkerParams.BitMaskCode);
        itemsBlock[ofs + 47] = Convert.ToByte(item.StatusMarkerParams.ScanMode);
      }
      
      if (!string.IsNullOrEmpty(item.DescText)) {
        bytes = Encoding.Default.GetBytes(item.DescText);
        int Limit = Math.Min(23, bytes.Length);
        Array.Copy(bytes, 0, itemsBlock, ofs + 56, Limit);
      }
    }

    /// <summary>
    /// Gives each kept control a consecutive number in list order, starting at 0 and skipping
    /// left-out controls. HandlePageControls walks the same list with the same filter, so object
    /// number n is the record in slot n at n * 1024.
    /// </summary>
    private void AssignControlsSerialObjectNo(PageContainer page, List<int> itemsToIgnore) {
      byte controlNoBase = 0; // should be leave as 0 - as it's the index with which LinkObjects refer to their targets
      // The map is rebuilt for every page, so links can only resolve to controls on the same page.
      this.uniqueIdToCompileTimeObjectNo = new Dictionary<int, byte>();
      string strLogInfo;

      foreach (TouchPageControlItem control in page.ControlPageItems) {
        if (itemsToIgnore == null || !itemsToIgnore.Contains(control.UniqueId)) {
          control.CompileTimeObjectNo = controlNoBase;
          // Dictionary.Add throws on a duplicate UniqueId, which aborts the page.
          this.uniqueIdToCompileTimeObjectNo.Add(control.UniqueId, control.CompileTimeObjectNo);
          controlNoBase += 1;
          strLogInfo = string.Format("Page: {0} / Control: {1} / object number: {2}", page.Name, control.Name, control.CompileTimeObjectNo);
          this.pageControlCompileObjectNoDetails.Add(strLogInfo);
        }
      }
    }

    /// <summary>
    /// Turns each control's two child unique ids into the compile-time object numbers that the
    /// record writers store. It loops over every control, including left-out ones, and always
    /// resets both values to 255 first.
    /// </summary>
    private void AssignControlsLinkNo(PageContainer page) {
      byte safeObjectNo;
      int originalObjectNo;
      for (int i = 0; i < page.ControlPageItems.Count; i++) {
        TouchPageControlItem tco = page.ControlPageItems[i];

        tco.CompileTimeChildNo0 = 255; // Original = 0 but 255 means: no link - as used "" and compiler knows 255 as no-value
        tco.CompileTimeChildNo1 = 255; 

        for (int childTestIndex = 0; childTestIndex < 2; childTestIndex++) {
          originalObjectNo = int.MaxValue;

          switch (childTestIndex) {
            case 0:
              originalObjectNo = tco.ChildUniqueId0;
              break;
            case 1:
              originalObjectNo = tco.ChildUniqueId1;
              break;
          }

          // 0 and int.MaxValue both mean "no child". A child that is not in the map, for example a
          // left-out control, only raises a warning and keeps 255.
          if (originalObjectNo != int.MaxValue && originalObjectNo != 0) {
            if (this.uniqueIdToCompileTimeObjectNo.TryGetValue(originalObjectNo, out safeObjectNo)) {
              switch (childTestIndex) {
                case 0:
                  tco.CompileTimeChildNo0 = safeObjectNo;
                  break;
                case 1:
                  tco.CompileTimeChildNo1 = safeObjectNo;
                  break;
              }
            } else {
              this.message = string.Format("{0} / {1} - Object link to unknown child {2} - will be ignored", page.Name, tco.Name, childTestIndex + 1);
              AddWarning(message);
            }
          }
        }
      }
    }

    /// <summary>
    /// Writes one 1024-byte record per kept control, in list order. Each record starts with 255,
    /// the page number and the object number. Fields a writer does not set stay zero from the
    /// freshly allocated array.
    /// </summary>
    private void HandlePageControls(PageContainer page, List<int> itemsToIgnore, byte[] itemsBlock) {
      const int intBytesSize = 1024;
      int ofs = 0;

      foreach (TouchPageControlItem controlItem in page.ControlPageItems) {
        if (itemsToIgnore == null || !itemsToIgnore.Contains(controlItem.UniqueId)) {
          itemsBlock[ofs + 4] = 255;
          itemsBlock[ofs + 5] = Convert.ToByte(page.No);
          itemsBlock[ofs + 6] = Convert.ToByte(controlItem.CompileTimeObjectNo);

          switch (controlItem.ControlModelType) {
            case ControlItemType.ControlItemLinkButton:
              HandleLinkButton((TouchPageLinkButtonItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemDimButton:
              HandleDimButton((TouchPageDimButtonItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemPushButton:
              HandlePushButton((TouchPagePushButtonItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemValueEdit:
              HandleValueEdit((TouchPageValueEditItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemSlider:
              HandleSlider((TouchPageSliderItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemSliderView:
              HandleSliderView((TouchPageSliderViewItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemBitmapValue:
              HandleBitmapValue((TouchPageBitmapValueItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemBargraph:
              HandleBargraph((TouchPageBargraphItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemSwTime:
              HandleSwTime((TouchPageSwTimeItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemColorButton:
              HandleColorButton((TouchPageColorButtonItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemColorEdit:
              HandleColorEdit((TouchPageColorEditItem)(object)controlItem, ofs, itemsBlock);
              break;
            case ControlItemType.ControlItemLinkMenu:
              HandleLinkMenu((TouchPageLinkMenuItem)(object)controlItem, ofs, itemsBlock);
              break;
            // A control of type None still takes a slot and is counted, but only its three header
            // bytes are written.
            case ControlItemType.ControlItemNone:
              Console.Error.WriteLine("Unexpected control type: None");
              break;
            default:
              // An unknown type throws, which aborts the page.
              throw new ArgumentException("Unexpected control type: " + EnumHelper.Description(controlItem.ControlModelType));
          }
          ofs += intBytesSize;
          _processedControls++;
        }
      }
    }

    /**
     *  Zwischen zwei ControlItems darf keine (teilweise) Überlagerung stattfinden - betrifft jedoch nicht Linkmenu-Items
     *
     *  @return: # allowede Fehler = 0
    */
    private bool VerifyControlItemCollision(PageContainer page, out List<PlacementCollisionPair> collisions, List<ControlItemType> typeFilterList) {
      // Checks every pair of controls once, including controls that will later be left out. A pair
      // is excused if either control has a filtered type. The result is false when any unexcused
      // pair intersects, and collisions stays null when there are none.
      bool canCompare = true;
      ControlItemPlacementInfo placementInfo;
      List<ControlItemPlacementInfo> placementInfoList = new List<ControlItemPlacementInfo>();
      collisions = null;

      foreach (TouchPageControlItem controlItem in page.ControlPageItems) {
        // Size is passed as DimX - 1 and DimY - 1, so each rectangle covers its last pixel rather
        // than one past it.
        placementInfo = new ControlItemPlacementInfo(controlItem.UniqueId, controlItem.ControlModelType, controlItem.Name, 
					controlItem.PosX, controlItem.PosY, 
					controlItem.DimX - 1, controlItem.DimY - 1);
        placementInfoList.Add(placementInfo);
      }

      if (placementInfoList.Count > 1) {
        for (int idxLeft = 0; idxLeft < (placementInfoList.Count - 1); idxLeft++) {
          for (int idxRight = idxLeft + 1; idxRight < placementInfoList.Count; idxRight++) {
            if (placementInfoList[idxLeft].PlacementRect.IntersectsWith(placementInfoList[idxRight].PlacementRect)) {
              bool typeIsFiltered = false;
              if (typeFilterList != null) {
                foreach (ControlItemType ctrl in typeFilterList) {
                  if (ctrl == placementInfoList[idxLeft].Type || ctrl == placementInfoList[idxRight].Type) {
                    typeIsFiltered = true;
                  }
                }
              }
              
              if (!typeIsFiltered) {
                canCompare = false;
                if (collisions == null) {
                  collisions = new List<PlacementCollisionPair>();
                }
                collisions.Add(new PlacementCollisionPair(placementInfoList[idxLeft], placementInfoList[idxRight]));
              }
            }
          }
        }
      }

      return canCompare;
    }
    /// <summary>
    /// Compiles one page. It creates tmp/p{No}, converts the page background and then each
    /// in-bounds control's images into ImgCollection.dat, numbers and links the kept controls,
    /// writes their records, builds the page header and the address table, and joins everything in
    /// ProcessCollectedPageData. The steps must keep this order, because each one reads results of
    /// the steps before it.
    /// </summary>
    private void PreparePage(PageContainer page) {
      byte[] pageStructure = new byte[1024];
      byte[] controlItems = null;
      byte[] imageAdresses = new byte[1024];
      string dstBkFile = null, dstStaticBkFile = null;

      List<string> controlImageFiles = new List<string>();

      string dir, allInOneBlobPath;
      string dirName = null;
      string exc = null;
      TouchPageControlItem cntrl = null;
      List<int> controlsIntersectionIgnoreThisControlItem;
      List<PlacementCollisionPair> collisions = null;

      // Checked again here because PreparePage builds paths from targetPath on its own.
      if (string.IsNullOrEmpty(targetPath)) {
        throw new ArgumentNullException("Save document is needed before this operation is possible!");
      }
      
      dirName = string.Format("p{0}", page.No);

      dir = System.IO.Path.Combine(targetPath, "compile", "tmp", dirName);

      controlsIntersectionIgnoreThisControlItem = new List<int>();

      try {
        if (!System.IO.Directory.Exists(dir)) {
          System.IO.Directory.CreateDirectory(dir);
        }
      } catch (Exception) {
        exc = "Can't create directory: " + dir;
        Console.Error.WriteLine(exc);
        _logLines.Add( exc);
        throw;
      }

      // 64 slots of 1024 bytes, the most controls that HandlePageStructure accepts.
      controlItems = new byte[65536];
      ResetPageValues();

      // Registration happens before any conversion, so these names count as used even if the page
      // later fails.
      RegisterUsedPageStaticImages(page);

      dstBkFile = page.InternalBkImageFile;
      dstStaticBkFile = page.InternalMergedBkImageFile;

      RegisterUsedControlImageFile(dstBkFile);
      RegisterUsedControlImageFile(dstStaticBkFile);

      // Created anew for each page with FileMode.Create, so a blob left from an earlier run of the
      // same page number is replaced.
      allInOneBlobPath = System.IO.Path.Combine(dir, "ImgCollection.dat");

      // Overlaps only add warnings and do not stop the page. Any exception from the check is
      // swallowed.
      try {
        if (!this.VerifyControlItemCollision(page, out collisions, _ctrlTypeCollisionFilter)) {
          exc = "There are control intersections on page " + page.Name;
          Console.Error.WriteLine(exc);

          exc = TouchDesigner.Properties.Resources.str_Es_gibt_unerlaubte_Control + ": " + page.Name;
          this.AddWarning(exc);

          if (collisions != null) {
            foreach (PlacementCollisionPair collision in collisions) {
              exc = collision.PlacementInfo1.Name + " / " + collision.PlacementInfo2.Name;
              Console.Error.WriteLine(exc);

              exc = TouchDesigner.Properties.Resources.str_Uberlagerung + ": " + collision.PlacementInfo1.Name + " / " + collision.PlacementInfo2.Name;
              this.AddWarning(exc);
            }
          }
        }
      } catch (Exception) {
      }

      try {
        // A control is kept when x + w <= width and y + h <= height. On an 800-wide panel, x = 680
        // with w = 120 ends exactly at 800 and is kept; x = 700 with w = 120 reaches 820 and is
        // left out.
        int maxX = (int)touchSize.Width;
        int maxY = (int)touchSize.Height;
        bool invalidPos;
        int x, y, w, h;
        string controlStr;
        using (FileStream allInOneBlobStream = new FileStream(allInOneBlobPath, FileMode.Create)) {
          // The merged background is converted first, so it gets image number 0 and address 67584.
          if (!string.IsNullOrEmpty(dstStaticBkFile)) {
            HandleFinalImage(dstStaticBkFile, dir, allInOneBlobStream);
          }

          foreach (TouchPageControlItem item in page.ControlPageItems) {
            cntrl = item;
            controlImageFiles.Clear(); // reset control image info
            
            x = item.PosX;
            y = item.PosY;
            w = item.DimX;
            h = item.DimY;
            
            invalidPos = false;

            // A control reaching past the panel size is left out: not numbered, not written, and
            // its images are not converted. They are still registered as used, so the cleanup
            // keeps them.
            if ((x + w) > maxX || x < 0) {
              invalidPos = true;
            }
            if ((y + h) > maxY || y < 0) {
              invalidPos = true;
            }

            CollectControlImageFiles(item, controlImageFiles);
            if (invalidPos) {
              controlsIntersectionIgnoreThisControlItem.Add(item.UniqueId);
              controlStr = item.Name;
              if (string.IsNullOrEmpty(controlStr)) {
                controlStr = EnumHelper.Description(item.ControlModelType);
              }
              exc = string.Format("{0} / {1} - Control at least partial outside of the touch area - will be ignored", page.Name, controlStr);
              this.AddWarning(exc);
            } else {
              foreach (string file in controlImageFiles) {
                HandleFinalImage(file, dir, allInOneBlobStream);
              }
            }
          }
        }
      } catch (Exception e) {
        // The catch logs the blob path, the page and the control last reached in the loop, then
        // rethrows so that ProcessTouchProject marks the build failed.
        exc = "File saving failed: " + allInOneBlobPath;
        Console.Error.WriteLine(exc);
        exc = e.Message;
        Console.Error.WriteLine(exc);
        exc = TouchDesigner.Properties.Resources.str_Fehler_bei_der_Erstellung_der + ": " + page.Name;
        if (cntrl != null) {
          exc = exc + " / Control: " + cntrl.Name;
        }
        Console.Error.WriteLine(exc);

        _logLines.Add(exc);
        exc = TouchDesigner.Properties.Resources.str_Grund + ": " + e.Message;
        _logLines.Add(exc);
        throw;
      }

      if (controlItems != null) {
        try {
          // Numbering must come before link resolution, and both before the records are written,
          // because the records store CompileTimeObjectNo and the child numbers.
          this.AssignControlsSerialObjectNo(page, controlsIntersectionIgnoreThisControlItem);
          this.AssignControlsLinkNo(page);
          HandlePageControls(page, controlsIntersectionIgnoreThisControlItem, controlItems); // write the controls data
        } catch (Exception e) {
          exc = e.Message;
          _logLines.Add(exc);
          throw;
        }
      }
      
      // The header is built after the records because it needs the list of left-out controls and
      // the final image count.
      HandlePageStructure(page, controlsIntersectionIgnoreThisControlItem, pageStructure);

      

      // With no registered images, the address table stays all zero.
      if (_knownFinalPageControlImages.Count() > 0) {
        HandlePageImageAdresses(page, imageAdresses);
      }

      // The blob stream was disposed at the end of its using block, so ProcessCollectedPageData
      // can open the file again for reading.
      ProcessCollectedPageData(page, imageAdresses, pageStructure, controlItems, dir);
    }

    /// <summary>
    /// Gathers the images of a link menu's two rows the same way HandleLinkMenu reads them. Row 1
    /// is used only when a status data source is set, and a null sub item ends a row. Null image
    /// entries are skipped. Both the base and merged names are registered as used.
    /// </summary>
    private void CollectLinkMenuImages(TouchPageLinkMenuItem item, List<string> controlImageFiles) {
      int modelsTotalSub;
      ControlImageAndTextInfo imageInfo = null;
      string dstBkImg, selectedDstBkImg, baseDstBkImg, staticBkImg;
      // As a false constant, this always selects the merged file, so the name added is the same
      // one HandleLinkMenu looks up.
      const bool fastChaos = false;
        
      TouchPageLinkMenuSubItem subItem;
      List<TouchPageLinkMenuSubItem> subItems = null;

      for (int i_Row_Field = 0; i_Row_Field < 2; i_Row_Field++) {
        subItems = null;

        if (i_Row_Field == 0) {
          subItems = item.TouchPageLinkMenu0Items;
        } else if (i_Row_Field == 1) {
          if (item.StatusMarkerParams.DataSource > 0) {
            subItems = item.TouchPageLinkMenu1Items;
          }
        } else {
          throw new ArgumentException();
        }

        if (subItems != null) {
          for (int idxRow = 0; idxRow < subItems.Count; idxRow++) {
            subItem = subItems[idxRow];
            if (subItem == null) {
              break;
            }

            modelsTotalSub = subItem.ImageAndTextInfoList.Count;

            for (int idxImg = 0; idxImg < modelsTotalSub; idxImg++) {
              imageInfo = subItem.ImageAndTextInfoList[idxImg];

              if (imageInfo == null) {
                continue;
              }

              dstBkImg = imageInfo.InternalMergedBkImageFile;

              // only relevant for the Document-owned files
              if (!string.IsNullOrEmpty(dstBkImg)) {
                if (fastChaos) {
                  selectedDstBkImg = imageInfo.InternalBkImageFile;
                } else {
                  selectedDstBkImg = imageInfo.InternalMergedBkImageFile;
                }

                if (!string.IsNullOrEmpty(selectedDstBkImg)) {
                  controlImageFiles.Add(selectedDstBkImg);
                } else {
                  message = "Missing scaled Co-image file for: " + dstBkImg;
                  WriteCompilerLog(message, LogLevel.Error);
                }
              }

              baseDstBkImg = imageInfo.InternalBkImageFile;
              staticBkImg = imageInfo.InternalMergedBkImageFile;

              RegisterUsedControlImageFile(baseDstBkImg);
              RegisterUsedControlImageFile(staticBkImg);
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds to controlImageFiles the image names that HandleFinalImage should convert for one
    /// control, and registers both names of each entry as used. Link menus are handed to
    /// CollectLinkMenuImages, and controls without an image list add nothing.
    /// </summary>
    private void CollectControlImageFiles(TouchPageControlItem item, List<string> controlImageFiles) {
      string message = null;
      int modelsTotal;
      string dstBkImg, baseDstBkImg, mergedStaticBkImg;
      string selectedDstBkImg = null;
      ControlImageAndTextInfo imageInfo = null;
      
      bool doLocalOnly = false;

      // This compares exact runtime types, so only an object whose type is exactly
      // TouchPageLinkMenuItem takes the link-menu path.
      if (item.GetType().Equals(typeof(TouchPageLinkMenuItem))) {
        this.CollectLinkMenuImages(item as TouchPageLinkMenuItem, controlImageFiles);
        return; // different handling for linkmenus
      } 
      
      if (item.ImageAndTextInfoList == null) {
        return;
      }
      
      doLocalOnly = item.UseInternalFileOnly;
      modelsTotal = item.ImageAndTextInfoList.Count;

      for (int i = 0; i < modelsTotal; i++) {
        imageInfo = item.ImageAndTextInfoList[i];
        if (imageInfo == null) {
          continue;
        }

        baseDstBkImg = imageInfo.InternalBkImageFile;
        mergedStaticBkImg = imageInfo.InternalMergedBkImageFile;
        
        RegisterUsedControlImageFile(baseDstBkImg);
        RegisterUsedControlImageFile(mergedStaticBkImg);

        // Sliders decide whether an entry has an image from BkImageFile; the other types use the
        // merged file name.
        if (item.ControlModelType == ControlItemType.ControlItemSlider ||
          item.ControlModelType == ControlItemType.ControlItemSliderView) {
          dstBkImg = imageInfo.BkImageFile;
        } else {
          dstBkImg = imageInfo.InternalMergedBkImageFile;
        }

        if (!string.IsNullOrEmpty(dstBkImg)) {
          // With UseInternalFileOnly the unmerged internal file is converted; otherwise the merged
          // file is used.
          if (doLocalOnly) {
            selectedDstBkImg = baseDstBkImg;
          } else {
            selectedDstBkImg = mergedStaticBkImg;
          }

          if (!string.IsNullOrEmpty(selectedDstBkImg)) {
            controlImageFiles.Add(selectedDstBkImg);
          } else {
            // An entry whose chosen file name is empty is reported only on standard error through
            // WriteCompilerLog and is not counted as an error or warning.
            message = "Missing scaled Co-image file for: " + dstBkImg;
            WriteCompilerLog(message, LogLevel.Error);
          }
        }
      }
    }

    /// <summary>
    /// Prints to standard error only. The level argument has no effect, and nothing is added to the
    /// log collection.
    /// </summary>
    private void WriteCompilerLog(string message, LogLevel level) {
      Console.Error.WriteLine(message);
    }

    /// <summary>
    /// Joins the address table (1024 bytes), the page header (1024 bytes) and the control records
    /// (65536 bytes) into one 67584-byte block. It then reads the page's image blob back and writes
    /// both into compile/p{No}.dat.
    /// </summary>
    private void ProcessCollectedPageData(PageContainer page, byte[] imageAdresses, byte[] pageStructure, byte[] controlItems, string imageCollectionPath) {
      int cnt = 0;
      byte[] fullData = null;
      int tmp = 0;
      byte[] split = null;
      int size = 0;
      
      cnt = imageAdresses.Length + pageStructure.Length;

      if (controlItems != null) {
        cnt += controlItems.Length;
      }

      fullData = new byte[cnt];

      
      // The order address table, header, records is what makes an image address equal its offset
      // in the output file, via ControlImageStartAddress.
      for (int idx = 0; idx < 3; idx++) {
        split = null;
        switch (idx) {
          case 0:
            split = imageAdresses;
            size = imageAdresses.Length;
            break;
          case 1:
            split = pageStructure;
            size = pageStructure.Length;
            break;
          case 2:
            if (controlItems != null) {
              split = controlItems;
              size = controlItems.Length;
            }
            break;
        }

        if (split != null) {
          Array.Copy(split, 0, fullData, tmp, size);
          tmp += size;
        }
      }
      string filename = null;

      string allInOneArrayPath = Path.Combine(imageCollectionPath, "ImgCollection.dat");
      
      byte[] allImages = null;
      int bytes = 0;
      bool readFailed = false;

      if (File.Exists(allInOneArrayPath)) {
        using (FileStream imgCollectStream = new FileStream(allInOneArrayPath, FileMode.Open, FileAccess.Read)) {
          long readLength = imgCollectStream.Length;
          if (readLength > 0) {
            allImages = new byte[readLength];
            // Uses a single Read call. If it returns fewer bytes than the file length, the images
            // are left out and only the 67584-byte block is written.
            bytes = imgCollectStream.Read(allImages, 0, allImages.Length);
            if (bytes < allImages.Length) {
              Console.Error.WriteLine("imgCollectStream - read bytes < requested Length: " + bytes + " / " + readLength);
              readFailed = true;
            }
          } else {
            Console.Error.WriteLine("File is empty: " + allInOneArrayPath);
          }
        }
      }

      filename = string.Format("p{0}", page.No);

      // Pages are named by page.No, so two pages with the same number write the same file and the
      // later one replaces the earlier.
      using (FileStream fs = new FileStream(Path.Combine(_compilerPath, filename + ".dat"), FileMode.Create, FileAccess.Write)) {
        fs.Write(fullData, 0, fullData.Length);
        // A page is counted only when its images were appended. An empty or unread blob still
        // leaves the control data in the file but not in the page count.
        if (allImages != null && !readFailed && bytes > 0) {
          fs.Write(allImages, 0, bytes);
          _processedPages += 1;
        }
      }
    }

    /// <summary>
    /// Writes s.dat, then compiles the pages in order. HandleProjectData runs outside the try, so
    /// an exception from it leaves Run. An exception from any page is caught here, skips the
    /// remaining pages and leaves BuildOk false. A null page list also leaves BuildOk false.
    /// </summary>
    private void ProcessTouchProject() {
      HandleProjectData();

      if (pageList != null) {
        try {
          foreach (PageContainer page in pageList) {
            // Stop takes effect between pages. A page already started finishes; the build is not
            // OK, so the cleanup does not run.
            if (this.doRun == false) {
              return;
            }
            
            PreparePage(page);
          }
          // Reached only after every page finished without an exception and without a Stop.
          this.BuildOk = true;
        } catch (Exception) {
          this.BuildOk = false;
        }
      }
    }
    
    /// <summary>
    /// Writes the collected object-number lines to info/StructureInfo.txt, replacing the file. It
    /// also runs after a failed build and then lists only the pages numbered before the failure. A
    /// write failure is rethrown and leaves Run.
    /// </summary>
    private void ExportProjectStructureInfo() {
      string filePath =  Path.Combine(_compilerInfoPath, "StructureInfo.txt");
      if (this.pageControlCompileObjectNoDetails != null && this.pageControlCompileObjectNoDetails.Count >  0) {
        try {
          using ( StreamWriter sw = new StreamWriter(filePath, append: false)) {
            foreach (string log in this.pageControlCompileObjectNoDetails) {
              if (!string.IsNullOrEmpty(log)) {
                sw.WriteLine(log);
              }
            }
          }
        } catch (Exception) {
          Console.Error.WriteLine("File saving failed: " + filePath);
          throw;
        }
      }
    }

    /// <summary>
    /// Starts the cleanup of the internal image folder and hands TrashHandler the union of both
    /// used-image sets. It returns early for a missing project, an empty folder path, no recorded
    /// images, or a cleanup that was already started on this instance.
    /// </summary>
    internal async void CleanupUnusedInternalImageFiles() {
      string internalCleanerPath = _internalImagePath;
      if (this.project == null ||
        this._trashHandler != null ||
        string.IsNullOrEmpty(internalCleanerPath) ||
        (_usedControlImages.Count == 0 && _usedStaticImages.Count == 0)) {
        return;
      }
      // Both sets are joined into one sequence, which may contain a name twice if it appears in
      // both sets.
      IEnumerable<string> lst = new HashSet<string>();
      lst = lst.Concat(_usedStaticImages);
      lst = lst.Concat(_usedControlImages);
      _trashHandler = new TrashHandler(internalCleanerPath, false, lst, null);
      try {
        // Being async void, Run does not wait for this, so the summary lines can be logged before
        // the cleanup completes. Exceptions from Start are only printed to standard error.
        await _trashHandler.Start();
      } catch (Exception e) {
        Console.Error.WriteLine(e.Message);
      }
    }
    
    /// <summary>
    /// Runs one build: logs a start line, resets the used-image sets, prepares the folders,
    /// compiles, exports the structure info, starts the cleanup only after a successful build, and
    /// logs the result with the page, control and image counts and an end line. Exceptions from
    /// folder preparation, s.dat writing or the structure export end Run before the summary.
    /// </summary>
    public void Run() {
      bool preparationdOk = false;

      this.BuildOk = false;
      this.doRun = true;
      
      DateTime iD = DateTime.Now;
      message = ">>> ";
      message += TouchDesigner.Properties.Resources.str_Build_start;
      message = message + ": " + iD.ToLongTimeString();
      message += " <<<";
      _logLines.Add(message);

      // Cleanup, Verzeichnisse-Erstellung/-Prüfung
      Init();
      preparationdOk = RefreshOutputDirectories();
      // The non-short-circuit & evaluates both operands, but both have already been computed here.
      if (doRun & preparationdOk) {
        ProcessTouchProject();
        ExportProjectStructureInfo();
        if (this.BuildOk) {
          CleanupUnusedInternalImageFiles();
        }
      }

      if (this.BuildOk) {
        message = TouchDesigner.Properties.Resources.str_Compiler_Durchlauf_Ok;
        // A successful build with warnings gets the extra suffix; the error counter has no
        // influence on the message.
        if (_warnings > 0) {
          message = message + " (" + TouchDesigner.Properties.Resources.str_mit_Warnungen + ")";
        }
      } else {
        message =  TouchDesigner.Properties.Resources.str_Compiler_Durchlauf_Abbruch_mit;
      }

      _logLines.Add(message);

      // The counts only increase during a run and are reset only by the constructor, so a second
      // Run on the same instance adds to the earlier totals.
      _logLines.Add(TouchDesigner.Properties.Resources.str_Seiten + ": " + _processedPages);
      _logLines.Add("Controls: " + _processedControls);
      _logLines.Add(TouchDesigner.Properties.Resources.str_Bilder + ": " + _processedImages);

      iD = DateTime.Now;
      message = ">>> ";
      message += TouchDesigner.Properties.Resources.str_Build_beendet;
      message = message + ": " + iD.ToLongTimeString();
      message += " <<<";
      _logLines.Add(message);
    }

    /// <summary>
    /// Only clears the flag. The page being compiled finishes, no later page starts, and BuildOk
    /// stays false.
    /// </summary>
    public void Stop() {
      this.doRun = false;
    }

    /// <summary>
    /// Per-page registry entry: index is the image number stored in control records, and address is
    /// the image's byte offset in p{No}.dat. Because it is a value type, a changed copy must be
    /// stored back into the dictionary.
    /// </summary>
    internal struct ImageAddressIndex {
      public int index;
      public int address;

      public ImageAddressIndex(int i, int a) {
        this.index = i;
        this.address = a;
      }
    }
    /// <summary>
    /// Passed to WriteCompilerLog, which does not use it for its output.
    /// </summary>
    private enum LogLevel {
      Info,
      Debug,
      Warn,
      Error
    }
  }
}
