/*
 * Signal, name and IP address strings for one name-list row, each starting empty; a separate type
 * from the audio row's name class although the members match.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    /* ================================================== */
    //  List of Name : Name info
    //  各リストのデータの中で他を参照しないもの
    //  AudioがNameからも参照するためメイン定義よりも前に置いている
    /* ================================================== */
    public class SettingListNameInfoName
    {
        public ReactiveProperty<string> Signal          { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> Name            { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> IpAddress       { get; set; } = new ReactiveProperty<string>("");
    }
}
