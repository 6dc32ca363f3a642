using System;
using TouchDesigner.About;
using TouchDesigner.CustomControls.FontSymbolPicker;
using Xunit;

namespace TouchDesigner.Tests
{
    public class DialogsTests
    {
        [Fact]
        public void FontSizesConvertBetweenPointsAndPixels()
        {
            Assert.Equal(16.0, new FontSizeListItem(12).SizeInPixels, 9);
            Assert.Equal(18.0, FontSizeListItem.PixelsToPoints(24), 9);
            Assert.Equal(10.5, FontSizeListItem.PixelsToPoints(new FontSizeListItem(10.5).SizeInPixels), 9);
        }

        [Fact]
        public void FontSizeItemOrdersAgainstPointsAndMatchesAfterARoundTrip()
        {
            IComparable item = new FontSizeListItem(10);

            Assert.True(item.CompareTo(9.5) > 0);
            Assert.True(item.CompareTo(10.5) < 0);
            Assert.Equal(0, item.CompareTo(10.0));
            // 10 pt is 13.333... px, which does not come back to exactly 10.
            Assert.Equal(0, item.CompareTo(FontSizeListItem.PixelsToPoints(13.3333)));
        }

        [Fact]
        public void VersionInformationIsReadFromTheAssemblyAttributes()
        {
            var info = new AssemblyVersionInformation(typeof(AssemblyVersionInformation).Assembly);

            Assert.Equal("TouchDesigner", info.Title);
            Assert.Equal("TouchDesigner", info.Product);
            Assert.Equal("TouchDesigner", info.Owner);
            Assert.Equal("1.0.0.0", info.Version);
            Assert.Null(info.Description);
        }
    }
}
