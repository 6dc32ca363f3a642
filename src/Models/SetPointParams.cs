/*
 * Holds one numbered pair of integers, a source value and an output value, as a serializable model
 * derived from ViewModelBase whose properties store through SetProperty without any checks.
 */
using System;

namespace TouchDesigner.Models
{
    [Serializable]
    public class SetPointParams : ViewModelCore.ViewModelBase
    {
        private int orderNo;
        private int srcValue;
        private int outValue;

        public int OrderNo
        {
            get => orderNo;
            set => SetProperty(ref orderNo, value);
        }

        public int SrcValue
        {
            get => srcValue;
            set => SetProperty(ref srcValue, value);
        }

        public int OutValue
        {
            get => outValue;
            set => SetProperty(ref outValue, value);
        }

        public SetPointParams()
        {
            
        }

        public SetPointParams(int orderNo, int srcValue, int outValue)
        {
            // The three-argument constructor writes the fields directly instead of the properties,
            // so no SetProperty call happens while the object is being built.
            this.orderNo = orderNo;
            this.srcValue = srcValue;
            this.outValue = outValue;
        }
    }
}
