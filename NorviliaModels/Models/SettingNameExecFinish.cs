/*
 * Puts the values saved in the store list back into the editable rows. Each row is paired with the
 * first stored entry whose IP address equals the row's name IP address; rows without such an entry
 * are left untouched. For a pair, the skip flags are raised for the fields that differ. Then name,
 * description, the three paths and the status are copied from the store.
 */
using System.Collections.ObjectModel;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class SettingNameExecFinish
    {
         #region フィールド
        private readonly SettingListNameModel _settingListNameModel;
        private readonly SettingListNameStoreModel _settingListNameStoreModel;
        #endregion

        #region コンストラクタ
        public SettingNameExecFinish(SettingListNameModel settingListNameModel, SettingListNameStoreModel settingListNameStoreModel)
        {
            _settingListNameModel = settingListNameModel;
            _settingListNameStoreModel = settingListNameStoreModel;
        }
        #endregion

        #region メソッド
        public void Exec()
        {
            var settingNameDataList = _settingListNameModel.SettingListNameData();
            var settingNameStoreDataList = _settingListNameStoreModel.SettingListNameStoreData();
            foreach (var settingNameInfo in settingNameDataList)
            {
                ExecMain(settingNameInfo, settingNameStoreDataList);
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Stops at the first store entry with a matching IP address, so later entries with the
        /// same address are ignored.
        /// </summary>
        private void ExecMain(SettingListNameInfo settingNameInfo, ObservableCollection<SettingListNameStoreInfo> settingNameStoreList)
        {
            foreach (var settingNameStoreInfo in settingNameStoreList)
            {
                if (settingNameStoreInfo.IpAddress.Value != settingNameInfo.Name.IpAddress.Value)
                {
                    continue;
                }
                SetSkipTextChanged(settingNameInfo, settingNameStoreInfo);
                RestoreProc(settingNameInfo, settingNameStoreInfo);
                return;
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Only fields whose values actually differ get their flag, and this runs before
        /// RestoreProc writes the values. Description has no flag and is never marked.
        /// </summary>
        private void SetSkipTextChanged(SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            if(settingNameInfo.NameInput.Value != settingNameStoreInfo.NameInput.Value)
            {
                settingNameInfo.SkipTextChanged_NameInput.Value = true;
            }
            if (settingNameInfo.PathOne.Value != settingNameStoreInfo.PathOne.Value)
            {
                settingNameInfo.SkipTextChanged_PathOne.Value = true;
            }
            if (settingNameInfo.PathTwo.Value != settingNameStoreInfo.PathTwo.Value)
            {
                settingNameInfo.SkipTextChanged_PathTwo.Value = true;
            }
            if (settingNameInfo.PathThree.Value != settingNameStoreInfo.PathThree.Value)
            {
                settingNameInfo.SkipTextChanged_PathThree.Value = true;
            }
        }
        #endregion

        #region メソッド
        private void RestoreProc(SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            settingNameInfo.NameInput.Value = settingNameStoreInfo.NameInput.Value;
            settingNameInfo.Description.Value = settingNameStoreInfo.Description.Value;
            settingNameInfo.PathOne.Value = settingNameStoreInfo.PathOne.Value;
            settingNameInfo.PathTwo.Value = settingNameStoreInfo.PathTwo.Value;
            settingNameInfo.PathThree.Value = settingNameStoreInfo.PathThree.Value;

            // The status is copied too, so messages recorded in the store during a run show on the
            // row.
            settingNameInfo.Status.Value = settingNameStoreInfo.Status.Value;
        }
        #endregion
    }
}
