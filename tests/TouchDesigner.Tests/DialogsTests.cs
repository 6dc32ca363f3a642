/*
 * Tests three helpers behind the designer's dialogs with xUnit: the set points editor, whose list
 * follows the item's SpActivePairsCode; font size list items, which convert between points and
 * pixels and compare against point values; and the version data read from assembly attributes.
 * Each test builds its own objects and shares no state.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using TouchDesigner.About;
using TouchDesigner.CustomControls.FontSymbolPicker;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using Xunit;

namespace TouchDesigner.Tests
{
    public class DialogsTests
    {
        [Fact]
        public void SetPointListFollowsTheChosenCountWhileTheDialogIsOpen()
        {
            // an item's constructor touches WPF's Size: the item is taken without it, with 8 set points as Init makes them
            TouchPageValueEditItem item = (TouchPageValueEditItem)RuntimeHelpers.GetUninitializedObject(typeof(TouchPageValueEditItem));
            // Eight set points with OrderNo 1 to 8 and zero for the other two values.
            item.SetPoints = Enumerable.Range(1, 8).Select(no => new SetPointParams(no, 0, 0)).ToList();
            SetPointsEditViewModel vm = new SetPointsEditViewModel { ModelItem = item };
            // PostInit runs only after ModelItem is set; until a count is chosen the list stays
            // empty.
            vm.PostInit();
            Assert.Empty(vm.ObservableSetPointList);

            // the dialog's choice is SpActivePairsCode: n keeps the first n + 1 of the 8 set points
            item.SpActivePairsCode = 3;

            // The list is read right after the assignment, with no second PostInit, so it follows
            // the item's change: code 3 gives OrderNo 1 to 4.
            Assert.Equal(new[] { 1, 2, 3, 4 }, vm.ObservableSetPointList.Select(sp => sp.OrderNo));
        }

        [Fact]
        public void FontSizesConvertBetweenPointsAndPixels()
        {
            // 12 pt times 96/72 gives 16 px, and 24 px times 72/96 gives 18 pt, both checked to 9
            // decimal places.
            Assert.Equal(16.0, new FontSizeListItem(12).SizeInPixels, 9);
            Assert.Equal(18.0, FontSizeListItem.PixelsToPoints(24), 9);
            Assert.Equal(10.5, FontSizeListItem.PixelsToPoints(new FontSizeListItem(10.5).SizeInPixels), 9);
        }

        [Fact]
        public void FontSizeItemOrdersAgainstPointsAndMatchesAfterARoundTrip()
        {
            IComparable item = new FontSizeListItem(10);

            // CompareTo takes a plain double that counts as a size in points.
            Assert.True(item.CompareTo(9.5) > 0);
            Assert.True(item.CompareTo(10.5) < 0);
            Assert.Equal(0, item.CompareTo(10.0));
            // 10 pt is 13.333... px, which does not come back to exactly 10.
            Assert.Equal(0, item.CompareTo(FontSizeListItem.PixelsToPoints(13.3333)));
        }

        [Fact]
        public void VersionInformationIsReadFromTheAssemblyAttributes()
        {
            // Reads the attributes of the application's own assembly.
            var info = new AssemblyVersionInformation(typeof(AssemblyVersionInformation).Assembly);

            Assert.Equal("TouchDesigner", info.Title);
            Assert.Equal("TouchDesigner", info.Product);
            Assert.Equal("TouchDesigner", info.Owner);
            Assert.Equal("1.0.0.0", info.Version);
            // With no description the test expects null, not an empty string.
            Assert.Null(info.Description);
        }
    }
}
