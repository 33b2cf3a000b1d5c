/*
 * Carries the same editable strings as a name row, namely the name input, description and three
 * paths, plus IpAddress and Status. It has no flags, counters or callback constructor, and every
 * property starts empty.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    /* ================================================== */
    //  List of name store
    /* ================================================== */
    public class SettingListNameStoreInfo
    {
        public ReactiveProperty<string> IpAddress   { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> NameInput   { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> Description { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> PathOne     { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> PathTwo     { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> PathThree   { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> Status      { get; set; } = new ReactiveProperty<string>("");
    }
}
