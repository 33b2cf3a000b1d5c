/*
 * Holds one monitored device's state as reactive properties: its identity and signal letter,
 * displayed levels and switches, and working values filled from CGI responses before they are
 * copied to the displayed ones. The constructor hands the finished object to a callback.
 */
using Reactive.Bindings;
using System;

namespace Norvilia.Models
{
    public class MonitorInfoName
    {
        public ReactiveProperty<string> Signal { get; set; } = new ReactiveProperty<string>("", ReactivePropertyMode.Default);
        public ReactiveProperty<string> Name { get; set; } = new ReactiveProperty<string>("", ReactivePropertyMode.Default);
        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("", ReactivePropertyMode.Default);
    }
    public class MonitorInfo
    {
        /// <summary>
        /// Points back to the object itself and is set in the constructor.
        /// </summary>
        public MonitorInfo This { get; set; }
        public MonitorInfoName Name { get; set; } = new MonitorInfoName();
        public ReactiveProperty<string> Description { get; set; } = new ReactiveProperty<string>("", ReactivePropertyMode.Default);
        public ReactiveProperty<double> OutputLevel { get; set; } = new ReactiveProperty<double>(0, ReactivePropertyMode.Default);
        public ReactiveProperty<int> Limiter { get; set; } = new ReactiveProperty<int>(0, ReactivePropertyMode.Default);
        public ReactiveProperty<int> MicGain { get; set; } = new ReactiveProperty<int>(0, ReactivePropertyMode.Default);
        public ReactiveProperty<bool> Mute { get; set; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default);
        public ReactiveProperty<bool> Led { get; set; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default);

        /// <summary>
        /// Responses still outstanding for this row. The query models set it and count it down.
        /// </summary>
        public ReactiveProperty<int> CountFinishRow { get; set; } = new ReactiveProperty<int>(0, ReactivePropertyMode.Default);
        public ReactiveProperty<bool> SuccessMacAddress { get; set; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default);
        public ReactiveProperty<bool> SuccessPath { get; set; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default);
        public ReactiveProperty<bool> IsActive { get; set; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default);
        /// <summary>
        /// OutputLevelForCgi and LimiterForCgi hold the latest device answers. FinishRow copies
        /// them to OutputLevel and Limiter only when the row is enabled.
        /// </summary>
        public ReactiveProperty<double> OutputLevelForCgi { get; set; } = new ReactiveProperty<double>(0, ReactivePropertyMode.Default);
        public ReactiveProperty<int> LimiterForCgi { get; set; } = new ReactiveProperty<int>(0, ReactivePropertyMode.Default);
        public ReactiveProperty<bool> MuteForCgi { get; set; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default);
        public ReactiveProperty<bool> IsEnabled { get; set; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default);


        public ReactiveProperty<bool> IsFocusedMicGain { get; set; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default);
        public ReactiveProperty<int> MicGainStored { get; set; } = new ReactiveProperty<int>(0, ReactivePropertyMode.Default);
        /// <summary>
        /// This property and IsHitTestVisibleLed start as true, unlike the other flags, which start
        /// as false.
        /// </summary>
        public ReactiveProperty<bool> IsHitTestVisibleMute { get; set; } = new ReactiveProperty<bool>(true, ReactivePropertyMode.Default);
        public ReactiveProperty<bool> IsHitTestVisibleLed { get; set; } = new ReactiveProperty<bool>(true, ReactivePropertyMode.Default);

        /// <summary>
        /// Property initializers run before the constructor body, so the callback receives an
        /// object whose properties are all constructed. A null callback throws
        /// NullReferenceException after This has been set.
        /// </summary>
        public MonitorInfo(Action<MonitorInfo> callback)
        {
            This = this;
            callback(this);
        }
    }
}
