/*
 * Represents one row of the first calibration list as bindable ReactiveProperty values, each given
 * a default so none starts null. CalibrationListFirstModel keeps these rows in a shared
 * collection. CalibrationExecSignalOffModel reads IsSelected and writes IsSuccessExecSignalOff,
 * TestSignal, Status and ResultForPageTwo as replies arrive.
 */
using Reactive.Bindings;
using System;

namespace Norvilia.Models
{    
    public class CalibrationListFirstInfo
    {
        /// <summary>
        /// Refers back to the row itself, set in the constructor, so a binding on the row can reach
        /// the whole object through a property.
        /// </summary>
        public CalibrationListFirstInfo This { get; set; }
        /// <summary>
        /// Only rows with this set true get a request in CalibrationExecSignalOffModel.Exec.
        /// </summary>
        public ReactiveProperty<bool> IsSelected { get; set; } = new ReactiveProperty<bool>(false);
        public CalibrationListFirstInfoName Name { get; set; } = new CalibrationListFirstInfoName();
        public ReactiveProperty<string> Description { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<double> OutputLevel { get; set; } = new ReactiveProperty<double>(0.0);
        public ReactiveProperty<int> Limiter { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> GainSetting { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<bool> TestSignal { get; set; } = new ReactiveProperty<bool>(false);


        /// <summary>
        /// Holds the text of the last failure message set by a reply handler, such as an
        /// unreachable address.
        /// </summary>
        public ReactiveProperty<string> Status { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<int> CntFinishRowForCgi { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<bool> SuccessMacAddress { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> SuccessPath { get; set; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<bool> IsActive { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<double> OutputLevelForCgi { get; set; } = new ReactiveProperty<double>(0.0);
        public ReactiveProperty<int> LimiterForCgi { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<bool> MuteForCgi { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsEnabled { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsHitTestVisibleSignal { get; set; } = new ReactiveProperty<bool>(true);

        public ReactiveProperty<int> CntFinishRowForExec { get; set; } = new ReactiveProperty<int>(0);

        public ReactiveProperty<bool> SuccessCalMode { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> SuccessMute { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsSuccessExecCgiInq { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> CalibrateBusy { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> StoreMute { get; set; } = new ReactiveProperty<bool>(false);


        /// <summary>
        /// Set to "Failed" when a signal-off reply is not OK; IsSuccessExecSignalOff is cleared at
        /// the start of each run and set true on an OK reply.
        /// </summary>
        public ReactiveProperty<string> ResultForPageTwo { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<bool> IsSuccessExecSignalOff { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsSuccessExecAllMute { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsSuccessExecSetGain { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsSuccessExecSeq { get; set; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Property initializers run before this body, so the callback receives a fully defaulted
        /// row and can overwrite any value before the caller gets it; a null callback throws.
        /// </summary>
        public CalibrationListFirstInfo(Action<CalibrationListFirstInfo> callback)
        {
            This = this;
            callback(this);
        }

    }

}
