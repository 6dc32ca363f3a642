/*
 * Models a dim button on a touch page with step sizes for a click, a slow phase and a fast phase,
 * the number of slow steps, two timings in milliseconds and a glow flag. It allows two per-state
 * background images. Init fills the defaults on the fields directly: one step per click, slow
 * steps of 1 for ten steps, fast steps of 5, 700 ms before the first step and 300 ms between
 * repeated steps.
 */
using System;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageDimButtonItem : TouchPageControlItem
    {
        private byte dimStepSlowMumSteps;
        private int timeFirstStepMs;
        private int timeRepNextStepsMs;
        private int dimStepOnClicked;
        private int dimStepSlow;
        private int dimStepFast;
        private byte useGlowEffect;

        public override ViewModels.ControlItemType ControlModelType => ViewModels.ControlItemType.ControlItemDimButton;

        public override int GetControlStateBgImagesMaxCount()
        {
            // Two per-state background images at most, unlike the other controls here that allow
            // none.
            return 2;
        }

        public override bool HasSubControlWithImages()
        {
            return false;
        }

        public byte DimStepSlowMumSteps { get => dimStepSlowMumSteps; set => SetProperty(ref dimStepSlowMumSteps, value); }
        public int TimeFirstStepMs { get => timeFirstStepMs; set => SetProperty(ref timeFirstStepMs, value); }
        public int TimeRepNextStepsMs { get => timeRepNextStepsMs; set => SetProperty(ref timeRepNextStepsMs, value); }
        public int DimStepOnClicked { get => dimStepOnClicked; set => SetProperty(ref dimStepOnClicked, value); }
        public int DimStepSlow { get => dimStepSlow; set => SetProperty(ref dimStepSlow, value); }
        public int DimStepFast { get => dimStepFast; set => SetProperty(ref dimStepFast, value); }
        public byte UseGlowEffect { get => useGlowEffect; set => SetProperty(ref useGlowEffect, value); }

        public TouchPageDimButtonItem()
        {
            DimX = 100;
            DimY = 100;
        }

        public TouchPageDimButtonItem(uint dataFormat, uint scanMode) : base(dataFormat, scanMode)
        {
            DimX = 100;
            DimY = 100;
        }

        public override TouchPageItem Init()
        {
            base.Init();

            // The fields are written directly, so no SetProperty call is made for these defaults
            // during Init.
            dimStepOnClicked = 1;
            dimStepFast = 5;
            dimStepSlow = 1;
            dimStepSlowMumSteps = 10;
            useGlowEffect = 0;
            timeFirstStepMs = 700;
            timeRepNextStepsMs = 300;
            return this;
        }
    }
}
