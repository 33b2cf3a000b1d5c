/*
 * Holds one audio row's settings and progress state as ReactiveProperty values for binding. These
 * fall into live values, their CGI counterparts, and the stored values and flags for a two-pass
 * set. The constructor points This at the instance and then hands it to a caller-supplied
 * callback, so defaults can be overwritten before the object is used. The index properties hold
 * the int values of the nested enums.
 */
using System;
using Reactive.Bindings;

namespace Norvilia.Models
{
    /* ================================================== */
    //  List of Audio : Data Information
    /* ================================================== */
    public class SettingListAudioInfo
    {
        /// <summary>
        /// Assigned in the constructor to the instance itself, so This.X and X reach the same
        /// property.
        /// </summary>
        public SettingListAudioInfo This { get; set; }

        /// <summary>
        /// Each instance creates its own name object, so rows never share Signal, Name or
        /// IpAddress.
        /// </summary>
        public SettingListAudioInfoName Name { get; set; } = new SettingListAudioInfoName();

        public ReactiveProperty<double> OutputLevel         { get; set; } = new ReactiveProperty<double>(0);
        public ReactiveProperty<int>    Limiter             { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int>    MicGain             { get; set; } = new ReactiveProperty<int>(0);
        /// <summary>
        /// Index properties store enum values as int: capture range defaults to Narrow (2), noise
        /// reduction to Low (2), feedback reducer to Low (2) and noise gate to Off (3).
        /// </summary>
        public ReactiveProperty<int>    CaptureRangeIndex   { get; set; } = new ReactiveProperty<int>((int)EnumCaptureRange.KIndex_Narrow);
        public ReactiveProperty<int>    NoiseReductionIndex { get; set; } = new ReactiveProperty<int>((int)EnumNoiseReduction.KIndex_Low);
        public ReactiveProperty<int>    FeedbackReducerIndex { get; set; } = new ReactiveProperty<int>((int)EnumFeedbackReducer.KIndex_Low);
        public ReactiveProperty<int>    NoiseGateIndex      { get; set; } = new ReactiveProperty<int>((int)EnumNoiseGate.KIndex_Off);
        /// <summary>
        /// Equalizer bands start at -1, unlike the stored band values further down, which start at
        /// 0.
        /// </summary>
        public ReactiveProperty<int>    Equalizer60         { get; set; } = new ReactiveProperty<int>(-1);
        public ReactiveProperty<int>    Equalizer250        { get; set; } = new ReactiveProperty<int>(-1);
        public ReactiveProperty<int>    Equalizer1k         { get; set; } = new ReactiveProperty<int>(-1);
        public ReactiveProperty<int>    Equalizer4k         { get; set; } = new ReactiveProperty<int>(-1);
        public ReactiveProperty<int>    Equalizer12k        { get; set; } = new ReactiveProperty<int>(-1);
        public ReactiveProperty<string> Status              { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<int>    CountFinishRow      { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<bool>   SuccessMacAddress   { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool>   SuccessPath         { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool>   IsActive            { get; set; } = new ReactiveProperty<bool>(false);

        // for cgi setting
        public ReactiveProperty<double> OutputLevelForCgi   { get; set; } = new ReactiveProperty<double>(0.0);
        /// <summary>
        /// These are separate properties from OutputLevel and Limiter, and nothing in this class
        /// keeps the two groups equal.
        /// </summary>
        public ReactiveProperty<int>    LimiterForCgi       { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<bool>   MuteForCgi          { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool>   IsEnabled           { get; set; } = new ReactiveProperty<bool>(false);

        // for double setting
        public ReactiveProperty<bool>   IsSuccessCgiSetFirst    { get; set; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// Each pass has its own success flag and row counter, starting at false and 0; the Stored
        /// values for mic gain and the five bands also start at 0.
        /// </summary>
        public ReactiveProperty<int>    CountRowCgiSetFirst     { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<bool>   IsSuccessCgiSetSecond   { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<int>    CountRowCgiSetSecond    { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int>    MicGainStored           { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int>    Equalizer60HzStored     { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int>    Equalizer250HzStored    { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int>    Equalizer1kHzStored     { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int>    Equalizer4kHzStored     { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int>    Equalizer12kHzStored    { get; set; } = new ReactiveProperty<int>(0);

        // Enum
        public enum EnumCaptureRange
        {
            /// <summary>
            /// Members are numbered implicitly from 0 (Wide 0, Standard 1, Narrow 2); because the
            /// index properties hold these as int, reordering members changes what a stored index
            /// means.
            /// </summary>
            KIndex_Wide,
            KIndex_Standard,
            KIndex_Narrow
        };

        // Enum
        public enum EnumNoiseReduction
        {
            /// <summary>
            /// High 0, Middle 1, Low 2, the same order as EnumFeedbackReducer but a distinct type.
            /// </summary>
            KIndex_High,
            KIndex_Middle,
            KIndex_Low
        };

        // Enum
        public enum EnumFeedbackReducer
        {
            KIndex_High,
            KIndex_Middle,
            KIndex_Low
        };

        // Enum
        public enum EnumNoiseGate
        {
            /// <summary>
            /// Off is added as 3 after the three levels and is the default for NoiseGateIndex.
            /// </summary>
            KIndex_High,
            KIndex_Middle,
            KIndex_Low,
            KIndex_Off
        };

        /// <summary>
        /// The callback runs after every initializer and after This is set, so it sees a fully
        /// defaulted object; a null callback throws NullReferenceException, and any exception from
        /// it leaves the constructor.
        /// </summary>
        public SettingListAudioInfo(Action<SettingListAudioInfo> callback)
        {
            this.This = this;
            callback(this);
        }
    }
}
