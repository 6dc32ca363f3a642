/*
 * Holds the absolute position and size of a visual being dragged, plus its position relative to a
 * containing group. The group-relative values are computed once in the constructor from a group
 * origin; later changes through OffsetAbsolutePosition or the setters change only the values they
 * touch, without recomputing the others.
 */
namespace TouchDesigner.Helper
{
    /// <summary>
    /// Encapsulate context for visual object.
    /// </summary>
    public class DragObjectVisualInfo
    {
        private double absolutePosX;
        private double absolutePosY;
        private double absoluteDimX;
        private double absoluteDimY;
        private double groupRelativePosX;
        private double groupRelativePosY;



        public double AbsolutePosX
        {
            get { return this.absolutePosX; }
            set
            {
                this.absolutePosX = value;
            }
        }

        public double AbsolutePosY
        {
            get { return this.absolutePosY; }
            set
            {
                this.absolutePosY = value;
            }
        }

        public double AbsoluteDimX
        {
            get { return this.absoluteDimX; }
            set
            {
                this.absoluteDimX = value;
            }
        }

        public double AbsoluteDimY
        {
            get { return this.absoluteDimY; }
            set
            {
                this.absoluteDimY = value;
            }
        }

        public double GroupRelativePosX
        {
            get { return this.groupRelativePosX; }
            set
            {
                this.groupRelativePosX = value;
            }
        }

        public double GroupRelativePosY
        {
            get { return this.groupRelativePosY; }
            set
            {
                this.groupRelativePosY = value;
            }
        }

        public DragObjectVisualInfo(double absolutePosX, double absolutePosY, double absoluteDimX, double absoluteDimY, double absoluteGrouPosX, double absoluteGrouPosY)
        {
            this.AbsolutePosX = absolutePosX;
            this.AbsolutePosY = absolutePosY;
            this.AbsoluteDimX = absoluteDimX;
            this.AbsoluteDimY = absoluteDimY;

            // Relative position is absolute minus group origin: an item at x 120 inside a group
            // starting at x 100 gets GroupRelativePosX 20.
            this.GroupRelativePosX =  this.AbsolutePosX-absoluteGrouPosX;
            this.GroupRelativePosY = this.AbsolutePosY - absoluteGrouPosY;
        }

        public DragObjectVisualInfo(double absolutePosX, double absolutePosY, double absoluteDimX, double absoluteDimY)
        {
            this.AbsolutePosX = absolutePosX;
            this.AbsolutePosY = absolutePosY;
            this.AbsoluteDimX = absoluteDimX;
            this.AbsoluteDimY = absoluteDimY;

            // Without a group origin the relative position is zero.
            this.GroupRelativePosX = 0;
            this.GroupRelativePosY =0;
        }

        public void OffsetAbsolutePosition(double x, double y)
        {
            // Shifts by a delta, so (10, -5) moves 120,40 to 130,35; the group-relative values
            // stay as they were.
            this.AbsolutePosX += x;
            this.AbsolutePosY += y;
        }
    }
}
