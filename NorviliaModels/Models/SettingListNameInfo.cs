/*
 * Holds one row of the name list as ReactiveProperty values starting empty, false or 0. These
 * cover the editable name, description and three path strings, the row's status and result flags,
 * the CGI and two-step flags, and one skip flag per editable path or name field. As with the audio
 * row, the constructor points This at the instance and then passes it to a callback that may
 * overwrite the defaults.
 */
using System;
using Reactive.Bindings;

namespace Norvilia.Models
{
    /* ================================================== */
    //  List of Name : Data Information
    /* ================================================== */
    public class SettingListNameInfo
    {
        /// <summary>
        /// Set to the instance itself before the callback runs.
        /// </summary>
        public SettingListNameInfo This { get; set; }

        /// <summary>
        /// Each row gets a fresh SettingListNameInfoName, so name data is never shared between
        /// rows.
        /// </summary>
        public SettingListNameInfoName Name { get; set; } = new SettingListNameInfoName();

        public ReactiveProperty<string> NameInput           { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> Description         { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> PathOne             { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> PathTwo             { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> PathThree           { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<bool>   Delete              { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<string> Status              { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<int>    CountFinishRow      { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<bool>   SuccessMacAddress   { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool>   SuccessPath         { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool>   IsActive            { get; set; } = new ReactiveProperty<bool>(false);
        
        // for cgi setting
        public ReactiveProperty<bool>   MuteForCgi                  { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool>   IsEnabled                   { get; set; } = new ReactiveProperty<bool>(false);

        // for double setting
        public ReactiveProperty<bool>   IsSuccessInit               { get; set; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// Unlike the audio row's first and second passes, this row tracks an init result plus a
        /// single CGI set result with its row counter.
        /// </summary>
        public ReactiveProperty<bool>   IsSuccessCgiSet             { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<int>    CountRowCgiSet              { get; set; } = new ReactiveProperty<int>(0);

        // for skip TextChanged event
        public ReactiveProperty<bool>   SkipTextChanged_NameInput   { get; set; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// Skip flags exist for NameInput and the three paths only; Description has none.
        /// </summary>
        public ReactiveProperty<bool>   SkipTextChanged_PathOne     { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool>   SkipTextChanged_PathTwo     { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool>   SkipTextChanged_PathThree   { get; set; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// The callback is invoked after This is set and all initializers have run; a null callback
        /// throws NullReferenceException inside the constructor.
        /// </summary>
        public SettingListNameInfo(Action<SettingListNameInfo> callback)
        {
            This = this;
            callback(this);
        }
    }
}
