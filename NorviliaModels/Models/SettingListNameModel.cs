/*
 * Owns one ReactiveCollection of name rows created once; SettingListNameData hands out that same
 * instance every time, so all callers share it.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    /* ================================================== */
    //  List of Name
    /* ================================================== */
    public class SettingListNameModel
    {
        private readonly ReactiveCollection<SettingListNameInfo> _settingNameData;

        public SettingListNameModel()
        {
            _settingNameData = new ReactiveCollection<SettingListNameInfo>();
        }

        public ReactiveCollection<SettingListNameInfo> SettingListNameData()
        {
            return _settingNameData;
        }
    }
}
