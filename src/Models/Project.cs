/*
 * Holds the settings of one touch-panel project and its list of pages: version bytes, names, four
 * numeric values checked by FieldMaskHelper, display brightness levels, signal settings and a
 * 48-color palette. The constructor sets scalar defaults through the validating setters. Init on a
 * new project, or PostInit, then fills any collections that are null or incomplete, and PostInit
 * also forwards to each page. The page methods create, copy, delete, restore and look up
 * PageContainer entries. Creating and copying share GetNextFreePageNo, which sorts the list and
 * picks the lowest unused number below 255.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TouchDesigner.ViewModels;
using TouchDesigner.ViewModelCore;
using TouchDesigner.Validation;
using TouchDesigner.Helper;

namespace TouchDesigner.Models
{
    public class Project : ViewModelBase
    {
        private byte majorVersion;
        private byte minorVersion;
        private byte buildVersion;
        private String subProjectName;
        private String projectNumber;
        private String panelProjectName;
        private String installationLocation;

        private int startPageNo;

        private TouchOrientationOptions touchOrientationOptions;

        /// <summary>
        /// Pages of the project, each with its own number No. The list may stay null until
        /// GetNextFreePageNo creates it, and its order changes whenever that method sorts it.
        /// </summary>
        private List<PageContainer> pageContainerList;

        private String pwCaptionTextInput;
        private UInt16 pwIsygltAddr;
        private UInt16 pwDisplayRot180;
        private UInt16 pwSaveMarkerBanks;
        private UInt16 pwSpecial2;

        /// <summary>
        /// Fifteen page numbers, one per index. InitPageNoToExternalId creates the array with every
        /// entry 255, which is outside the 0–254 range the page methods accept.
        /// </summary>
        private int[] isygltPageNoForId;

        private UInt16 pieperFrequency;
        /// <summary>
        /// InitPieperSignals tops this up to four entries and keeps any entries already present.
        /// </summary>
        private List<PieperSignal> pieperSignals;

        
        private byte isygltDayNormalDisplayBrightness;
        private byte isygltDayActiveDisplayBrightness;
        private byte isygltNightNormalDisplayBrightness;
        private byte isygltNightActiveDisplayBrightness;
        private byte isygltDisplayBrightnessActiveTime;
        private byte functionAx5;
        /// <summary>
        /// The constructor default is 255, which GetPageByNo and IsPageNoAvailable both treat as
        /// outside the valid page numbers 0–254.
        /// </summary>
        private int specialPageNo;

        // 48 color names (6 rows of 8 columns), format like '#FF0000'
        private List<String> defaultPaletteColorNames;

        private String specialPagesStyle;

        #region Properties

        public byte MajorVersion
        {
            get { return majorVersion; }
            set { SetProperty(ref majorVersion, value); }
        }

        public byte MinorVersion
        {
            get { return minorVersion; }
            set { SetProperty(ref minorVersion, value); }
        }

        public byte BuildVersion
        {
            get { return buildVersion; }
            set { SetProperty(ref buildVersion, value); }
        }

        public String ProjectNumber
        {
            get { return projectNumber; }
            set { SetProperty(ref projectNumber, value); }
        }

        public String PanelProjectName
        {
            get { return panelProjectName; }
            set { SetProperty(ref panelProjectName, value); }
        }

        public String SubProjectName
        {
            get { return subProjectName; }
            set { SetProperty(ref subProjectName, value); }
        }

        public String InstallationLocation
        {
            get { return installationLocation; }
            set { SetProperty(ref installationLocation, value); }
        }

        public int StartPageNo
        {
            get { return startPageNo; }
            set { SetProperty(ref startPageNo, value); }
        }

        public TouchOrientationOptions TouchOrientation
        {
            get { return touchOrientationOptions; }
            set { SetProperty(ref touchOrientationOptions, value ); }
        }

        public String PwCaptionTextInput
        {
            get { return pwCaptionTextInput; }
            set { SetProperty(ref pwCaptionTextInput, value); }
        }

        public UInt16 PwIsygltAddr
        {
            get { return pwIsygltAddr; }
            set
            {
                // The helper gets the range 0–9999, a digit count of 4, the current value, and the
                // candidate by ref, so it may alter the candidate before it is stored. On false
                // the setter returns quietly and the old value stays, with no exception. The three
                // setters below follow the same pattern.
                if( FieldMaskHelper.ValidNumericPasswordWithOverride( (UInt16)0, (UInt16)9999, 4, pwIsygltAddr, ref value ) )
                { SetProperty( ref pwIsygltAddr, value ); }
            }
        }
        public UInt16 PwDisplayRot180
        {
            get { return pwDisplayRot180; }
            set
            {
                if (FieldMaskHelper.ValidNumericPasswordWithOverride((UInt16)0, (UInt16)9999, 4, pwDisplayRot180, ref value))
                { SetProperty(ref pwDisplayRot180, value); }
            }
        }
        public UInt16 PwSaveMarkerBanks
        {
            get { return pwSaveMarkerBanks; }
            set
            {
                if (FieldMaskHelper.ValidNumericPasswordWithOverride((UInt16)0, (UInt16)9999, 4, pwSaveMarkerBanks, ref value))
                { SetProperty(ref pwSaveMarkerBanks, value); }
            }
        }
        public UInt16 PwSpecial2
        {
            get { return pwSpecial2; }
            set
            {
                if (FieldMaskHelper.ValidNumericPasswordWithOverride((UInt16)0, (UInt16)9999, 4, pwSpecial2, ref value))
                { SetProperty(ref pwSpecial2, value); }
            }
        }
        /// <summary>
        /// SetProperty runs only when the whole array is replaced; writing a single element
        /// bypasses this setter.
        /// </summary>
        public int[] IsygltPageNoForId
        {
            get { return isygltPageNoForId; }
            set { SetProperty(ref isygltPageNoForId, value); }
        }


        public UInt16 PieperFrequency {
            get { return pieperFrequency; }
            set
            {
                // Unlike the values above, an out-of-range frequency throws ArgumentException with
                // a hint built from 50 and 10000. For example, 49 throws, while 50 and 10000 are
                // stored.
                if (value < 50 || 10000 < value)
                { throw new ArgumentException(ValidationHelper.BuildMinMaxViolationHint((UInt16)50, (UInt16)10000)); }
                SetProperty(ref pieperFrequency, value); 
            }
        }

        public List<PieperSignal> PieperSignals {
            get { return pieperSignals; }
            set { SetProperty(ref pieperSignals, value); }
        }

        public byte IsygltDayNormalDisplayBrightness {
            get { return isygltDayNormalDisplayBrightness; }
            set
            {
                // Normal brightness accepts 0–100 and active brightness accepts 1–100. Anything
                // above 100, such as 101, throws ArgumentException before the field changes.
                if (value < 0 || 100 < value)
                { throw new ArgumentException(ValidationHelper.BuildMinMaxViolationHint((byte)0, (byte)100)); }
                SetProperty(ref isygltDayNormalDisplayBrightness, value); 
            }
        }
        public byte IsygltDayActiveDisplayBrightness {
            get { return isygltDayActiveDisplayBrightness; }
            set
            {
                if (value < 1 || 100 < value)
                { throw new ArgumentException(ValidationHelper.BuildMinMaxViolationHint((byte)1, (byte)100)); }
                SetProperty(ref isygltDayActiveDisplayBrightness, value); 
            }
        }
        public byte IsygltNightNormalDisplayBrightness {
            get { return isygltNightNormalDisplayBrightness; }
            set
            {
                if (value < 0 || 100 < value)
                { throw new ArgumentException(ValidationHelper.BuildMinMaxViolationHint((byte)0, (byte)100)); }
                SetProperty(ref isygltNightNormalDisplayBrightness, value); 
            }
        }
        public byte IsygltNightActiveDisplayBrightness {
            get { return isygltNightActiveDisplayBrightness; }
            set
            {
                if (value < 1 || 100 < value)
                { throw new ArgumentException(ValidationHelper.BuildMinMaxViolationHint((byte)1, (byte)100)); }
                SetProperty(ref isygltNightActiveDisplayBrightness, value); 
            }
        }
        public byte IsygltDisplayBrightnessActiveTime {
            get { return isygltDisplayBrightnessActiveTime; }
            set
            {
                if (value < 3 || 250 < value)
                { throw new ArgumentException(ValidationHelper.BuildMinMaxViolationHint((byte)3, (byte)250)); }
                SetProperty(ref isygltDisplayBrightnessActiveTime, value); 
            }
        }
        public byte FunctionAx5
        {
            get { return functionAx5; }
            set { SetProperty(ref functionAx5, value); }
        }
        public int SpecialPageNo
        {
            get { return specialPageNo; }
            set { SetProperty(ref specialPageNo, value); }
        }

        public List<String> DefaultPaletteColorNames
        {
            get { return defaultPaletteColorNames; }
            set { SetProperty(ref defaultPaletteColorNames, value); }
        }

        /// <summary>
        /// Assigning a new list goes through SetProperty. The page methods below raise
        /// PageContainerList by hand after Add or Remove, because List&lt;T&gt; has no change
        /// events of its own.
        /// </summary>
        public List<PageContainer> PageContainerList
        {
            get { return pageContainerList; }
            set { SetProperty(ref pageContainerList, value); }
        }

        public String SpecialPagesStyle
        {
            get { return specialPagesStyle; }
            set { SetProperty( ref specialPagesStyle, value ); }
        }

        #endregion Properties


        #region Constructor

        /// <summary>
        /// Defaults go through the property setters, so the range checks run here too: 2730 lies
        /// inside 50–10000, and 80/100/50/70/10 lie inside the brightness and time ranges. The
        /// collections stay null for Init or PostInit to fill.
        /// </summary>
        public Project()
        {
            PanelProjectName                            = AppHelper.DefProjectName;
            MajorVersion                                = 0;
            MinorVersion                                = 0;
            BuildVersion                                = 0;
            StartPageNo                                 = 0x0;
            TouchOrientation                            = TouchOrientationOptions.Vertical;
            FunctionAx5                                 = 0x0;
            SpecialPageNo                               = 255;
            
            /* passwords */
            PwDisplayRot180                             = 1234;
            PwIsygltAddr                                = 5678;
            PwSaveMarkerBanks                           = 1704;
            PwSpecial2                                  = 1704;

            PieperFrequency                             = 2730;
            
            IsygltDayNormalDisplayBrightness            = 80;
            IsygltDayActiveDisplayBrightness            = 100;
            IsygltNightNormalDisplayBrightness          = 50;
            IsygltNightActiveDisplayBrightness          = 70;
            IsygltDisplayBrightnessActiveTime           = 10;

            SpecialPagesStyle                           = "-----";
        }

        /// <summary>
        /// Fills null or incomplete collections and returns this, so construction can be chained as
        /// new Project().Init(). Data already present is kept, except a palette whose count is not
        /// 48.
        /// </summary>
        public Project Init()
        {
            InitPageNoToExternalId();
            InitPieperSignals();
            InitDefaultPalette( false );

            return this;
        }

        /// <summary>
        /// Creates the table only when it is null; an existing array is kept whatever its length.
        /// </summary>
        private void InitPageNoToExternalId()
        {
            if (IsygltPageNoForId == null)
            {
                IsygltPageNoForId = new int[15];
                Utility.Populate(IsygltPageNoForId, 255);
            }
        }

        private void InitPieperSignals()
        {
            if (PieperSignals == null)
            { PieperSignals = new List<PieperSignal>(); }

            if (PieperSignals.Count >= 4)
            { return; }

            // The loop starts at the current count, so only missing positions get defaults. With
            // one signal present, the defaults for indices 1, 2 and 3 are appended. The switch
            // covers indices 0–3, which is all the loop can produce.
            for (int i = PieperSignals.Count; i < 4; ++i)
            {
                PieperSignal pieper;
                switch (i)
                {
                    case 0: pieper = new PieperSignal(2, 4, 4, 20); break;
                    case 1: pieper = new PieperSignal(6, 1, 2, 20); break;
                    case 2: pieper = new PieperSignal(4, 4, 4, 20); break;
                    case 3: pieper = new PieperSignal(5, 4, 4, 20); break;
                    default:
                        throw new IndexOutOfRangeException();
                }
                PieperSignals.Add(pieper);
            }
        }

        internal void InitDefaultPalette( bool reset )
        {   
            // With reset true, or with a non-null list whose count is not 48 (an empty list
            // included), the list is dropped and rebuilt. A 48-entry list is kept unless reset is
            // true. For example, a list of 47 colors is replaced by the 48 defaults.
            if( reset || ( (DefaultPaletteColorNames != null) && ( DefaultPaletteColorNames.Count != 48 ) ) )
            { DefaultPaletteColorNames = null; }

            if( (null == DefaultPaletteColorNames) || ( 0 == DefaultPaletteColorNames.Count ) )
            {
                // In each row of eight, one channel rises by 0x20 per entry while another stays at
                // FF. The first row, for example, runs #FF0000, #FF2000 … #FFE000.
                DefaultPaletteColorNames = new List<string>();

                DefaultPaletteColorNames.Add( "#FF0000" );
                DefaultPaletteColorNames.Add( "#FF2000" );
                DefaultPaletteColorNames.Add( "#FF4000" );
                DefaultPaletteColorNames.Add( "#FF6000" );
                DefaultPaletteColorNames.Add( "#FF8000" );
                DefaultPaletteColorNames.Add( "#FFA000" );
                DefaultPaletteColorNames.Add( "#FFC000" );
                DefaultPaletteColorNames.Add( "#FFE000" );
                DefaultPaletteColorNames.Add( "#20FF00" );
                DefaultPaletteColorNames.Add( "#40FF00" );
                DefaultPaletteColorNames.Add( "#60FF00" );
                DefaultPaletteColorNames.Add( "#80FF00" );
                DefaultPaletteColorNames.Add( "#A0FF00" );
                DefaultPaletteColorNames.Add( "#C0FF00" );
                DefaultPaletteColorNames.Add( "#E0FF00" );
                DefaultPaletteColorNames.Add( "#FFFF00" );
                DefaultPaletteColorNames.Add( "#00FF00" );
                DefaultPaletteColorNames.Add( "#00FF20" );
                DefaultPaletteColorNames.Add( "#00FF40" );
                DefaultPaletteColorNames.Add( "#00FF60" );
                DefaultPaletteColorNames.Add( "#00FF80" );
                DefaultPaletteColorNames.Add( "#00FFA0" );
                DefaultPaletteColorNames.Add( "#00FFC0" );
                DefaultPaletteColorNames.Add( "#00FFE0" );
                DefaultPaletteColorNames.Add( "#0020FF" );
                DefaultPaletteColorNames.Add( "#0040FF" );
                DefaultPaletteColorNames.Add( "#0060FF" );
                DefaultPaletteColorNames.Add( "#0080FF" );
                DefaultPaletteColorNames.Add( "#00A0FF" );
                DefaultPaletteColorNames.Add( "#00C0FF" );
                DefaultPaletteColorNames.Add( "#00E0FF" );
                DefaultPaletteColorNames.Add( "#00FFFF" );
                DefaultPaletteColorNames.Add( "#0000FF" );
                DefaultPaletteColorNames.Add( "#2000FF" );
                DefaultPaletteColorNames.Add( "#4000FF" );
                DefaultPaletteColorNames.Add( "#6000FF" );
                DefaultPaletteColorNames.Add( "#8000FF" );
                DefaultPaletteColorNames.Add( "#A000FF" );
                DefaultPaletteColorNames.Add( "#C000FF" );
                DefaultPaletteColorNames.Add( "#E000FF" );
                DefaultPaletteColorNames.Add( "#FF0020" );
                DefaultPaletteColorNames.Add( "#FF0040" );
                DefaultPaletteColorNames.Add( "#FF0060" );
                DefaultPaletteColorNames.Add( "#FF0080" );
                DefaultPaletteColorNames.Add( "#FF00A0" );
                DefaultPaletteColorNames.Add( "#FF00C0" );
                DefaultPaletteColorNames.Add( "#FF00E0" );
                DefaultPaletteColorNames.Add( "#FF00FF" );
            }
        }

        /// <summary>
        /// Does the same fill-ins as Init, then forwards PostInit to every page in current list
        /// order. A null page list counts as zero pages.
        /// </summary>
        public void PostInit()
        {
            int count = 0;

            InitPageNoToExternalId();
            InitPieperSignals();
            InitDefaultPalette( false );

            if (this.PageContainerList != null)
            { count = PageContainerList.Count; }

            for( int i = 0; i < count; ++i )
            {
                this.PageContainerList[i].PostInit();
            }
        }
        #endregion Constructor

        #region Methods for Page handling

        /// <summary>
        /// For example, pageNo 3 gives "Seite 3". Both new and copied pages get their names from
        /// here.
        /// </summary>
        internal String BuildDefaultPageName( int pageNo )
        { return "Seite" + " " + pageNo; }
        
        internal PageContainer CreateTouchPage()
        {
            PageContainer newPage = null;

            // GetNextFreePageNo creates the list when it is null, so the Add below always has a
            // list to use. Once numbers 0–254 are all taken, it returns null: a message goes to
            // standard error and the caller gets null, with the list untouched.
            int? nextFreePageNo = GetNextFreePageNo();
            if( !nextFreePageNo.HasValue )
            {
                System.Console.Error.WriteLine("The maximum page count is reached.");
                return null;
            }
            else
            {
                newPage = new PageContainer( nextFreePageNo.Value, BuildDefaultPageName( nextFreePageNo.Value ) ).Init();
                this.PageContainerList.Add(newPage);
                newPage.PropertyChanged += Page_PropertyChanged;

                this.RaisePropertyChanged("PageContainerList");
                return newPage; 
            }
        }

        internal PageContainer CopyTouchPage(PageContainer srcPage)
        {
            PageContainer copyPage = null;

            int? freePageNo = GetNextFreePageNo();
            if (!freePageNo.HasValue)
            {
                System.Console.Error.WriteLine("The maximum page count is reached.");
                return null;
            }
            
            int pageNo = freePageNo.Value;
            // The deep clone keeps the source's values; only No and Name are reassigned here. This
            // means a copy never takes the number of an existing page.
            copyPage = ClassCopy.DeepClone<PageContainer>(srcPage);
            copyPage.No = pageNo;
            copyPage.Name = BuildDefaultPageName(pageNo);
            
            this.PageContainerList.Add(copyPage);
            copyPage.PropertyChanged += Page_PropertyChanged;

            this.RaisePropertyChanged("PageContainerList");
            return copyPage;
        }


        internal bool DeletePage(PageContainer page)
        {
            bool success = false;

            if (null != page)
            {
                // Returns false for null or for a page not in the list (List.Remove compares with
                // Equals). Only an actual removal raises PageContainerList.
                success = PageContainerList.Remove(page);

                if (success)
                { RaisePropertyChanged("PageContainerList"); }
            }
            return success;
        }

        /// <summary>
        /// Appends the page at the end and ignores null. A page whose UniqueId is already listed
        /// throws ArgumentException, so one page cannot appear twice. Unlike CreateTouchPage, this
        /// subscribes no PropertyChanged handler and raises no PageContainerList change.
        /// </summary>
        internal void RestorePageEntry(PageContainer page)
        {
            if( null == page )
            { return; }

            foreach( PageContainer p in PageContainerList )
            {
                if( page.UniqueId == p.UniqueId )
                { throw new ArgumentException("Page instance is already refernced in page list!"); }
            }

            this.PageContainerList.Add(page);
        }

        /// <summary>
        /// Returns false for a missing number or page, for 255 and above, or when another page
        /// already holds the number. The changing page itself is skipped, so keeping its own number
        /// returns true. Example: with pages 0 and 1, page 1 asking for 0 gets false, and asking
        /// for 1 gets true.
        /// </summary>
        internal bool IsPageNoAvailable(int? pageNo, PageContainer changingPage)
        {
            if (!pageNo.HasValue || null == changingPage)
            { return false; }

            if (pageNo >= 255)
            { return false; }

            foreach (PageContainer p in PageContainerList)
            {
                if (p.No == pageNo && p != changingPage)
                { return false; }
            }
            return true;
        }

        /// <summary>
        /// Linear search that returns the first page with that number. It returns null for numbers
        /// outside 0–254, for a null list, or when nothing matches.
        /// </summary>
        internal PageContainer GetPageByNo(int pageNo)
        {
            PageContainer page = null;

            if (pageNo < 0 || pageNo >= 255)
            { return null; }

            if( this.PageContainerList != null )
            {
                foreach (PageContainer p in this.PageContainerList)
                {
                    if (p.No == pageNo)
                    {
                        page = p;
                        break;
                    }
                }
            }
            return page;
        }

        /// <summary>
        /// Returns whatever sits at index 0, not necessarily page 0. The order is the list's
        /// current one, which GetNextFreePageNo changes by sorting.
        /// </summary>
        internal PageContainer GetFirstPage()
        {
            PageContainer page = null;

            if( this.PageContainerList != null && PageContainerList.Count > 0 )
            {
                page = this.PageContainerList[0];
            }
            return page;
        }


        /// <summary>
        /// Walks the sorted list with first holding the previous number, starting at -1; a jump of
        /// more than one marks a gap. Examples: 0,1,3 gives 2; 0,1,2 gives 3; 1,2 gives 0. This
        /// finds the lowest gap only if Sort orders pages by ascending No.
        /// </summary>
        internal int? GetNextFreePageNo()
        {
            int? freePageNo = null;
            if (this.PageContainerList != null)
            {
                int last = -1, first = -1;

                // Sorting reorders the shared list in place, which also changes what GetFirstPage
                // and PostInit see first.
                pageContainerList.Sort();
                foreach (PageContainer p in this.PageContainerList)
                {
                    last = p.No;
                    if (last - first > 1)
                    {
                        freePageNo = first + 1;
                        break;
                    }
                    else
                    { first = last; }
                }

                // When there is no gap, the result is one past the last number; for an empty list
                // that is -1 + 1 = 0.
                if (!freePageNo.HasValue)
                { freePageNo = last + 1; }
            }
            else
            {
                // A null list is replaced here by an empty one, which is why the create and copy
                // methods can call Add right afterwards.
                PageContainerList = new List<PageContainer>();
                freePageNo = 0;
            }
            
            // 255 and above are never handed out. When 0–254 are all taken, the result becomes
            // null and callers add no page.
            if(freePageNo >= 255 )
            { freePageNo = null; }  // null is allowed
            return freePageNo;
        }

        #endregion Methods for Page handling


        /* PROPERTY CHANGED EVENT MANAGERS */

        protected void Page_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
    }
}
