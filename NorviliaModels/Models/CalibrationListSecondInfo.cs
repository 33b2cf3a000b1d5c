/*
 * Represents one row of the second calibration list as bindable ReactiveProperty values, each
 * given a default so none starts null. It mirrors the first-list row but has a single Result text
 * in place of the first list's selection and per-step success flags.
 */
using Reactive.Bindings;
using System;

namespace Norvilia.Models
{
    public class CalibrationListSecondInfo
    {
        public CalibrationListSecondInfo This { get; set; }
        public CalibrationListSecondInfoName Name { get; set; } = new CalibrationListSecondInfoName();
        public ReactiveProperty<string> Description { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<double> OutputLevel { get; set; } = new ReactiveProperty<double>(0.0);
        public ReactiveProperty<int> Limiter { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> GainSetting { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<string> Result { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<int> CountFinishRow { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<bool> SuccessMacAddress { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> SuccessPath { get; set; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<bool> IsActive { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<double> OutputLevelForCgi { get; set; } = new ReactiveProperty<double>(0.0);
        public ReactiveProperty<int> LimiterForCgi { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<bool> MuteForCgi { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsEnabled { get; set; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<bool> IsFocusedMicGain { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<int> MicGainStored { get; set; } = new ReactiveProperty<int>(0);


        /// <summary>
        /// Initializers run before this body, so the callback gets a fully defaulted row and may
        /// overwrite values before the caller sees it; This points back to the row for bindings.
        /// </summary>
        public CalibrationListSecondInfo(Action<CalibrationListSecondInfo> callback)
        {
            This = this;
            callback(this);
        }

    }

}
