/*
 * Keeps a bindable list of the set points of one value-edit model item, sized from that item's
 * SpActivePairsCode. Assigning ModelItem raises a change that this class handles itself to rebuild
 * the list. PostInit, called once ModelItem is set, subscribes to the model so that later
 * SpActivePairsCode changes rebuild it as well. The list object is created once and refilled in
 * place, so views stay bound to the same collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TouchDesigner.Models;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels
{
    class SetPointsEditViewModel : ViewModelBase
    {
        private TouchPageValueEditItem modelItem;

        public TouchPageValueEditItem ModelItem
        {
            get { return modelItem; }
            set { SetProperty(ref modelItem, value); }
        }

        private SetPointParams selectedSetPoint;
        ObservableCollection<SetPointParams> observableSetPointList;

        public SetPointsEditViewModel()
        {
            ObservableSetPointList = new ObservableCollection<SetPointParams>();
            this.PropertyChanged += Self_PropertyChanged;
        }

        public void PostInit()
        {
            if (ModelItem != null)
            {
                ModelItem.PropertyChanged += Model_PropertyChanged;
            }
        }

        /// <summary>
        /// Shows the first activeSetPointCode + 1 set points, capped by how many the model holds,
        /// and leaves the list empty for a code of zero or less. Example: code 2 with five set
        /// points adds indices 0, 1 and 2.
        /// </summary>
        internal void UpdateSetPointList(int activeSetPointCode)
        {
            ObservableSetPointList.Clear();
            if (activeSetPointCode > 0)
            {
                int count = Math.Min(activeSetPointCode + 1, modelItem.SetPoints.Count);
                for (int ix = 0; ix < count; ++ix)
                {
                    ObservableSetPointList.Add(modelItem.SetPoints[ix]);
                }
            }
        }

        internal void Self_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender == this)
            {
                if (e.PropertyName == "ModelItem")
                {
                    UpdateSetPointList(ModelItem.SpActivePairsCode);
                }
            }
        }

        internal void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to events whose sender is exactly a TouchPageValueEditItem, and only for
            // SpActivePairsCode, so other model changes leave the list as it is.
            if (sender.GetType() == typeof(TouchPageValueEditItem))
            {
                if (e.PropertyName.Equals("SpActivePairsCode"))
                {
                    UpdateSetPointList(ModelItem.SpActivePairsCode);
                }
            }
        }

        public ObservableCollection<SetPointParams> ObservableSetPointList
        {
            get { return observableSetPointList; }
            set { this.observableSetPointList = value; }
        }

        public SetPointParams SelectedSetPoint
        {
            get { return selectedSetPoint; }
            set { this.selectedSetPoint = value; }
        }
    }
}
