/*
 * Owns a single ReactiveCollection of stored name entries created in the constructor;
 * SettingListNameStoreData returns that same collection on every call, so callers share one list.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    /* ================================================== */
    //  List of name store
    /* ================================================== */
    public class SettingListNameStoreModel
    {
        private readonly ReactiveCollection<SettingListNameStoreInfo> _settingNameStoreData;

        public SettingListNameStoreModel()
        {
            _settingNameStoreData = new ReactiveCollection<SettingListNameStoreInfo>();
        }

        public ReactiveCollection<SettingListNameStoreInfo> SettingListNameStoreData()
        {
            return _settingNameStoreData;
        }
    }
}
