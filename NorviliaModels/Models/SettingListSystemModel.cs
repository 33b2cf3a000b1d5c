/*
 * Defines the reactive row type for a system settings list, and a model that owns an initially
 * empty ReactiveCollection of those rows and returns the same instance on every call.
 */
using System;

using Reactive.Bindings;


namespace Norvilia.Models
{
    public class SettingListSystemInfoName
    {
        public ReactiveProperty<string> Signal { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> Name { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");
    }

    public class SettingListSystemInfo
    {
        /// <summary>
        /// Set to the instance itself before the callback runs, so the callback and any binding can
        /// reach the whole row through This.
        /// </summary>
        public SettingListSystemInfo This { get; set; }
        public SettingListSystemInfoName Name { get; set; } = new SettingListSystemInfoName();
        public ReactiveProperty<string> AudioDevName { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> MacAddress { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> SerialNumber { get; set; } = new ReactiveProperty<string>("");

        /// <summary>
        /// ApiControl stores these values as plain ints and starts at KIndex_Disable, which is 0.
        /// </summary>
        public enum EnumApiControl { KIndex_Disable = 0, KIndex_Enable = 1 }
        public ReactiveProperty<int> ApiControl { get; set; } = new ReactiveProperty<int>((int)EnumApiControl.KIndex_Disable);
        public ReactiveProperty<int> Schedule { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<string> Status { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<int> CountFinishRow { get; set; } = new ReactiveProperty<int>(0);

        public ReactiveProperty<bool> SuccessMacAddress { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> SuccessPath { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsActive { get; set; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<bool> MuteForCgi { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsEnabled { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsSuccessCgiSet { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<int> CountRowCgiSet { get; set; } = new ReactiveProperty<int>(0);

        /// <summary>
        /// Field initializers run first, then This is assigned, and only then is the callback
        /// invoked. A null callback throws NullReferenceException after This is already set.
        /// </summary>
        public SettingListSystemInfo(Action<SettingListSystemInfo> callback)
        {
            This = this;
            callback(this);
        }
    }

    public class SettingListSystemModel
    {
        private readonly ReactiveCollection<SettingListSystemInfo> _settingSystemData;

        public SettingListSystemModel()
        {
            // The empty initializer braces add nothing, so the list starts with zero rows and
            // grows only through callers of SettingListSystemData.
            _settingSystemData = new ReactiveCollection<SettingListSystemInfo>()
            {
            };
        }

        /// <summary>
        /// Returns the live collection, not a copy, so changes made through one caller are seen by
        /// every other holder.
        /// </summary>
        public ReactiveCollection<SettingListSystemInfo> SettingListSystemData()
        {
            return _settingSystemData;
        }
    }
}
