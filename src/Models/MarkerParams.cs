/*
 * Notifying model holding five numeric marker settings, each stored through SetProperty. Both
 * constructors set all five; they differ only in whether data format and scan mode come from the
 * caller.
 */
using System;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.Models
{
    /// <summary>
    /// Class that represents the parameters of a marker.
    /// </summary>
    [Serializable]
    public class MarkerParams : ViewModelBase
    {

        #region private members...

        private uint dataFormat;
        private uint dataSource;
        /// <summary>
        /// Stored as a byte, so marker numbers range from 0 to 255.
        /// </summary>
        private byte markerNo;
        private uint bitMaskCode;
        private uint scanMode;
        #endregion

        #region public properties

        public uint DataFormat
        {
            get
            {
                return this.dataFormat;
            }

            set
            {
                this.SetProperty(ref this.dataFormat, value, "DataFormat");

                // Also signals a BitMaskCode change without altering its value, so anything bound
                // to BitMaskCode re-reads it whenever DataFormat is set.
                RaisePropertyChanged("BitMaskCode");
            }
        }

        public uint DataSource
        {
            get
            {
                return this.dataSource;
            }

            set
            {
                this.SetProperty(ref this.dataSource, value, "DataSource");
            }
        }

        public byte MarkerNo
        {
            get
            {
                return this.markerNo;
            }

            set
            {
                this.SetProperty(ref this.markerNo, value, "MarkerNo");
            }
        }

        /// <summary>
        /// Stored exactly as given; nothing here checks it against DataFormat.
        /// </summary>
        public uint BitMaskCode
        {
            get
            {
                return this.bitMaskCode;
            }

            set
            {
                this.SetProperty(ref this.bitMaskCode, value, "BitMaskCode");
            }
        }
        public uint ScanMode
        {
            get
            {
                return this.scanMode;
            }

            set
            {
                this.SetProperty(ref this.scanMode, value, "ScanMode");
            }
        }
        #endregion

        #region constructor
        public MarkerParams() : base()
        {
            this.DataFormat = 0;
            this.DataSource = 0;
            this.MarkerNo = 0;
            this.BitMaskCode = 0;
            // The default scan mode is 2, while every other field starts at 0.
            this.ScanMode = 2;
        }

        /// <summary>
        /// Same as the default constructor, except that data format and scan mode come from the
        /// caller; the other three fields start at 0.
        /// </summary>
        public MarkerParams(uint dataFormat, uint scanMode) : base()
        {
            this.DataFormat = dataFormat;
            this.DataSource = 0;
            this.MarkerNo = 0;
            this.BitMaskCode = 0;
            this.ScanMode = scanMode;
        }
        #endregion

    }
}
