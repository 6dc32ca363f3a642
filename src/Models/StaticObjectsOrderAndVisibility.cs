/*
 * Describes one referenced object by id, order number, name, image path and visibility, with a
 * flag for whether its order number is fixed. The reference can be an integer id or a string id.
 * When the string form is used, RefId is set to -1, which is also what the parameterless
 * constructor stores. Setting ShowRefObject to true also sets Visibility to Visible, while setting
 * it to false leaves Visibility untouched.
 */
using System.Windows;

namespace TouchDesigner.Models
{
    public class StaticObjectsOrderAndVisibility : ViewModelCore.ViewModelBase
    {
        private int refId;
        private string refIdString;
        private int orderNum;
        private bool orderNumFixed;
        private bool showRefObject;
        private string name;
        private string imageFilePath;
        private Visibility visibility;

        public int RefId
        {
            get => refId;
            set => SetProperty(ref refId, value);
        }

        public string RefIdString
        {
            get => refIdString;
            set => SetProperty(ref refIdString, value);
        }
        public int OrderNum
        {
            get => orderNum;
            set => SetProperty(ref orderNum, value);
        }

        public bool OrderNumFixed
        {
            get => orderNumFixed;
            set => SetProperty(ref orderNumFixed, value);
        }

        public bool ShowRefObject
        {
            get => showRefObject;
            set
            {
                SetProperty(ref showRefObject, value);
                // The property is read back after storing, so the check sees the new flag;
                // constructors passing show = true therefore create a Visible object, and with
                // false Visibility keeps whatever value it already had.
                if (ShowRefObject)
                {
                    Visibility = Visibility.Visible;
                }
            }
        }

        public string ImageFilePath
        {
            get => imageFilePath;
            set => SetProperty(ref imageFilePath, value);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public Visibility Visibility
        {
            get => visibility;
            set => SetProperty(ref visibility, value);
        }

        public StaticObjectsOrderAndVisibility()
        {
            // -1 is the same value the string-id constructor stores, so both constructors use it
            // for the case where no integer id is given.
            RefId = -1;
        }

        public StaticObjectsOrderAndVisibility(int refId, int orderNum, bool show, string name, string imageFilePath)
        {
            RefId = refId;
            OrderNum = orderNum;
            ShowRefObject = show;
            Name = name;
            ImageFilePath = imageFilePath;
        }

        public StaticObjectsOrderAndVisibility(string refId, int orderNum, bool show, string name, string imageFilePath)
        {
            RefId = -1;
            RefIdString = refId;
            OrderNum = orderNum;
            ShowRefObject = show;
            Name = name;
            ImageFilePath = imageFilePath;
        }

    }
}
