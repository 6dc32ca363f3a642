/*
 * Base of every page item. It keeps the name, position, size and colors as change-notifying
 * properties, plus a runtime id taken from GetHashCode. Subclasses provide Init for newly created
 * objects, along with ImagesUsed and CopyExternalItemImages. During field-based serialization,
 * OnSerializing copies UniqueId into SrcUniqueId. After deserialization, OnDeserialized assigns a
 * new id when none came back and then calls PostInit.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.Models
{

    [Serializable]
    public abstract class TouchPageItem : ObservableObject
    {

        /// <summary>
        /// Field-based formatters serialize this field but not uniqueId. After such a round trip,
        /// SrcUniqueId holds the old id and UniqueId a fresh hash. XmlIgnore on its property keeps
        /// it out of XML.
        /// </summary>
        private int srcUniqueId = 0;
        [NonSerializedAttribute]
        private int uniqueId = 0; // use hash of pointer ( only unique in runtime )
        [NonSerializedAttribute]
        private Controls.ViewModels.ItemViewModelBase wrapperModel = null;
        private byte compileTimeObjectNo = 0; // all control objects for one server and page
        private string name;
        protected int posX = 0;
        protected int posY = 0;
        protected int dimX = 0;
        protected int dimY = 0;
        private string bgColorName;
        private string fgColorName;

        /// <summary>
        /// Called if no xml deserializing is done but an object is newly created
        /// </summary>
        public abstract TouchPageItem Init();

        public int UniqueId
        {
            get { return uniqueId; }
            set { SetProperty(ref uniqueId, value); }
        }
        [XmlIgnore]
        public Controls.ViewModels.ItemViewModelBase WrapperModel
        {
            get { return wrapperModel; }
            set { wrapperModel = value; }
        }
        [XmlIgnore]
        public int SrcUniqueId
        {
            get { return srcUniqueId; }
            set { srcUniqueId = value; }
        }

        /// <summary>
        /// Only valid and set at compile time, nothing is saved to xml
        /// </summary>
        [XmlIgnore]
        public byte CompileTimeObjectNo
        {
            get { return compileTimeObjectNo; }
            set { SetProperty(ref compileTimeObjectNo, value); }
        }

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }
        public int PosX
        {
            get { return posX; }
            set { SetProperty(ref posX, value); }
        }
        public int PosY
        {
            get { return posY; }
            set { SetProperty(ref posY, value); }
        }
        public int DimX
        {
            get { return dimX; }
            set { SetProperty(ref dimX, value); }
        }
        public int DimY
        {
            get { return dimY; }
            set { SetProperty(ref dimY, value); }
        }
        /// <summary>
        /// Writes the field without SetProperty, so the size changes without raising a change
        /// event. SilentDimY works the same way.
        /// </summary>
        public int SilentDimX
        {
            set { dimX = value; }
        }
        public int SilentDimY
        {
            set { dimY = value; }
        }
        public string BgColorName
        {
            get { return bgColorName; }
            set
            {
                // A null assignment is ignored and keeps the previous color, so this setter cannot
                // clear it. FgColorName behaves the same way.
                if (value != null)
                {
                    SetProperty(ref bgColorName, value);
                }
            }
        }
        public string FgColorName
        {
            get { return fgColorName; }
            set
            {
                if (value != null)
                {
                    SetProperty(ref fgColorName, value);
                }
            }
        }


        public abstract bool ImagesUsed();
        internal abstract void CopyExternalItemImages(string imageSrcPath, string dstPath);

        public TouchPageItem()
        {
            // Runs before any subclass constructor, so subclasses start from the name Object at
            // position 0,0 and can then override these values.
            UniqueId = GetHashCode();
            Name = "Object";
            PosX = 0;
            PosY = 0;
            bgColorName = "#00000000"; //< not visible
        }

        /// <summary>
        /// Called at the end of OnDeserialized. It returns this unchanged unless a subclass
        /// overrides it.
        /// </summary>
        public virtual TouchPageItem PostInit()
        {
            return this;
        }

        [OnSerializing()]
        public void OnSerializing(StreamingContext context)
        {
            SrcUniqueId = UniqueId;
        }

        [OnDeserialized()]
        public void OnDeserialized(StreamingContext context)
        {
            // A value of 0 means the id was not restored, as happens with the non-serialized
            // uniqueId field.
            if (UniqueId == 0)
            {
                UniqueId = GetHashCode();
            }
            PostInit();
        }
    }
}
