/*
 * Owns one ReactiveCollection created in the constructor; SettingListAudioData returns that same
 * instance on every call, so all callers see and change one shared list.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    /* ================================================== */
    //  List of Audio
    /* ================================================== */
    public class SettingListAudioModel
    {
        private readonly ReactiveCollection<SettingListAudioInfo> _settingAudioData;

        public SettingListAudioModel()
        {
            _settingAudioData = new ReactiveCollection<SettingListAudioInfo>();
        }

        public ReactiveCollection<SettingListAudioInfo> SettingListAudioData()
        {
            return _settingAudioData;
        }
    }
}
