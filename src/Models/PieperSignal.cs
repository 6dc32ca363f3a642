/*
 * Holds four byte-sized timing values for a signal. Each setter checks its value against a range
 * before storing it through SetProperty. PulseTimeOn accepts 1 to 250 and the other three accept 0
 * to 250. An out-of-range value throws ArgumentException with a hint built from those bounds, and
 * the old value stays in place. The four-argument constructor goes through the setters, so it
 * rejects the same values, while the parameterless constructor leaves every field at zero.
 */
using System;

namespace TouchDesigner.Models
{
    public class PieperSignal : ViewModelCore.ViewModelBase
    {
        private byte pulseCount;
        private byte pulseTimeOn;
        private byte pulseTimeOff;
        private byte pauseTime;

        public byte PulseCount
        {
            get => pulseCount;
            set
            {
                // Only 251 to 255 can fail here, since a byte is never negative; for example 251
                // throws while 250 is stored.
                if (value < 0 || value > 250)
                {
                    throw new ArgumentException(Validation.ValidationHelper.BuildMinMaxViolationHint((byte)0, (byte)250));
                }

                SetProperty(ref pulseCount, value);
            }
        }


        public byte PulseTimeOn
        {
            get => pulseTimeOn;
            set
            {
                // Zero is rejected here too, so PulseTimeOn is the only one of the four values
                // that must be at least 1.
                if (value < 1 || value > 250)
                {
                    throw new ArgumentException(Validation.ValidationHelper.BuildMinMaxViolationHint((byte)1, (byte)250));
                }

                SetProperty(ref pulseTimeOn, value);
            }
        }

        public byte PulseTimeOff
        {
            get => pulseTimeOff;
            set
            {
                if (value < 0 || value > 250)
                {
                    throw new ArgumentException(Validation.ValidationHelper.BuildMinMaxViolationHint((byte)0, (byte)250));
                }

                SetProperty(ref pulseTimeOff, value);
            }
        }

        public byte PauseTime
        {
            get => pauseTime;
            set
            {
                if (value < 0 || value > 250)
                {
                    throw new ArgumentException(Validation.ValidationHelper.BuildMinMaxViolationHint((byte)0, (byte)250));
                }

                SetProperty(ref pauseTime, value);
            }
        }
        public PieperSignal()
        {

        }

        public PieperSignal(byte pulseCount, byte pulseTimeOn, byte pulseTimeOff, byte pauseTime)
        {
            PulseCount = pulseCount;
            PulseTimeOn = pulseTimeOn;
            PulseTimeOff = pulseTimeOff;
            PauseTime = pauseTime;
        }
    }
}
