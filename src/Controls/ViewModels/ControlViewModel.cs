using System.Windows;

namespace TouchDesigner.Controls.ViewModels
{
    /// <summary>
    /// Base of the control view models shown on the layout canvas: the inner box is the part of
    /// the control that its merged background image covers, relative to the control's corner.
    /// </summary>
    public class ControlViewModel : ItemViewModelBase
    {
        int innerBoxOffsetLeft;
        int innerBoxOffsetTop;
        int innerBoxWidth;
        int innerBoxHeight;
        int posX;
        int posY;

        public int InnerBoxOffsetLeft
        {
            get { return innerBoxOffsetLeft; }
            set { SetProperty<int>(ref innerBoxOffsetLeft, value, "InnerBoxOffsetLeft"); }
        }

        public int InnerBoxOffsetTop
        {
            get { return innerBoxOffsetTop; }
            set { SetProperty<int>(ref innerBoxOffsetTop, value, "InnerBoxOffsetTop"); }
        }

        public int InnerBoxWidth
        {
            get { return innerBoxWidth; }
            set { SetProperty<int>(ref innerBoxWidth, value, "InnerBoxWidth"); }
        }

        public int InnerBoxHeight
        {
            get { return innerBoxHeight; }
            set { SetProperty<int>(ref innerBoxHeight, value, "InnerBoxHeight"); }
        }

        public int PosX
        {
            get { return posX; }
            set { SetProperty<int>(ref posX, value, "PosX"); }
        }

        public int PosY
        {
            get { return posY; }
            set { SetProperty<int>(ref posY, value, "PosY"); }
        }

        public ControlViewModel(Size containerSize) : base(containerSize)
        {
        }
    }
}
