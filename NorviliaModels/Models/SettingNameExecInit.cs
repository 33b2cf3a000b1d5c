/*
 * Prepares the rows for a run: it snapshots each row into the store list, marks every row
 * initialized, then validates each one and withdraws the rows that fail. SetStore must run before
 * SetStatus and RestoreStatus, which index the store list by the row's position. Failing rows get
 * IsSuccessInit false and a message in their stored status. When no row passes, those stored
 * statuses are copied onto the rows at once.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Norvilia.Models
{
    public class SettingNameExecInit
    {
        #region フィールド
        private readonly SettingListNameModel _settingListNameModel;
        private readonly SettingListNameStoreModel _settingListNameStoreModel;
        private readonly string KMessage_EmptyPathOne = "Path 1 is empty.";
        private readonly string KMessage_InputTwoOrEraseThree = "Path 2 must not be empty if Path 3 is valid.";
        private readonly string KMessage_EmptyName = "Name is empty.";
        private readonly string KMessage_ValidationFail = "Invalid entry";
        #endregion

        #region コンストラクタ
        public SettingNameExecInit(SettingListNameModel settingListNameModel, SettingListNameStoreModel settingListNameStoreModel)
        {
            _settingListNameModel = settingListNameModel;
            _settingListNameStoreModel = settingListNameStoreModel;
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Order matters: SetStatus reads the store list and the IsSuccessInit flags that SetStore
        /// has just rebuilt.
        /// </summary>
        public void Exec()
        {
            SetStore();
            SetStatus();
            if (CountEnableInfo() == 0)
            {
                RestoreStatus();
            }
        }
        #endregion

        #region メソッド
        private void SetStore()
        {
            var settingNameDataList = _settingListNameModel.SettingListNameData();
            var settingNameStoreDataList = _settingListNameStoreModel.SettingListNameStoreData();
            // The store list is rebuilt from scratch, one entry per row in the same order, each
            // with an empty status.
            settingNameStoreDataList.Clear();

            foreach (var settingNameInfo in settingNameDataList)
            {
                // Every row starts as passing; SetStatus clears this for failing rows.
                settingNameInfo.IsSuccessInit.Value = true;

                SettingListNameStoreInfo settingNameStoreInfo = new SettingListNameStoreInfo();
                settingNameStoreInfo.IpAddress.Value = settingNameInfo.Name.IpAddress.Value;
                settingNameStoreInfo.NameInput.Value = settingNameInfo.NameInput.Value;
                settingNameStoreInfo.Description.Value = settingNameInfo.Description.Value;
                settingNameStoreInfo.PathOne.Value = settingNameInfo.PathOne.Value;
                settingNameStoreInfo.PathTwo.Value = settingNameInfo.PathTwo.Value;
                settingNameStoreInfo.PathThree.Value = settingNameInfo.PathThree.Value;
                settingNameStoreInfo.Status.Value = "";

                settingNameStoreDataList.Add(settingNameStoreInfo);
            }
        }
        #endregion

        #region メソッド
        private void SetStatus()
        {
            var settingNameDataList = _settingListNameModel.SettingListNameData();
            var settingNameStoreDataList = _settingListNameStoreModel.SettingListNameStoreData();
            SettingListNameStoreInfo[] settingNameStoreData = new SettingListNameStoreInfo[settingNameStoreDataList.Count];
            settingNameStoreDataList.CopyTo(settingNameStoreData, 0);

            int count = 0;
            // Checks run in order and stop at the first failure, so the message names the first
            // rule broken. A disabled row fails without a message of its own. Example: PathOne
            // abcd, PathTwo empty and PathThree xyz1 fail on the Path 2 rule before the name is
            // looked at.
            foreach (var settingNameInfo in settingNameDataList)
            {
                bool resultFlg = true;
                string message = "";

                if (resultFlg)
                {
                    if (!settingNameInfo.IsEnabled.Value)
                    {
                        resultFlg = false;
                    }
                }
                if (resultFlg)
                {
                    if (settingNameInfo.PathOne.Value.Length == 0)
                    {
                        resultFlg = false;
                        message = KMessage_EmptyPathOne;
                    }
                }
                if (resultFlg)
                {
                    if (settingNameInfo.PathTwo.Value.Length == 0)
                    {
                        if (settingNameInfo.PathThree.Value.Length > 0)
                        {
                            resultFlg = false;
                            message = KMessage_InputTwoOrEraseThree;
                        }
                    }
                }
                
                if (resultFlg)
                {
                    if (settingNameInfo.NameInput.Value.Length == 0)
                    {
                        resultFlg = false;
                        message = KMessage_EmptyName;
                    }
                }
                if (resultFlg)
                {
                    if (!ValidationCheckRow(settingNameInfo))
                    {
                        resultFlg = false;
                        message = KMessage_ValidationFail;
                    }
                }
                if (!resultFlg)
                {
                    // After SetStore the flag is set on every row, so each failing row records its
                    // message here.
                    if (settingNameInfo.IsSuccessInit.Value)
                    {
                        settingNameInfo.IsSuccessInit.Value = false;
                        settingNameStoreData[count].Status.Value = message;
                    }
                }
                count++;
            }
        }

        /// <summary>
        /// Name and Path 1 need 4 to 16 allowed characters; Description, Path 2 and Path 3 may be
        /// empty or hold up to 16. Example: the name ab fails, while Mic_01 passes.
        /// </summary>
        private bool ValidationCheckRow(SettingListNameInfo settingNameInfo)
        {
            if (!ValidationCheck_GreaterEqual_4(settingNameInfo.NameInput.Value))
            {
                return false;
            }
            if (!ValidationCheck_GreaterEqual_0(settingNameInfo.Description.Value))
            {
                return false;
            }
            if (!ValidationCheck_GreaterEqual_4(settingNameInfo.PathOne.Value))
            {
                return false;
            }
            if (!ValidationCheck_GreaterEqual_0(settingNameInfo.PathTwo.Value))
            {
                return false;
            }
            if (!ValidationCheck_GreaterEqual_0(settingNameInfo.PathThree.Value))
            {
                return false;
            }
            return true;
        }

        private bool ValidationCheck_GreaterEqual_0(string val)
        {
            // Allowed are ASCII letters, digits and the marks ! " ' ( ) * + - . _ < >. The anchors
            // make the whole string match, so a space or any other character fails.
            Regex r = new Regex("^([a-zA-Z0-9!\"'()*+\\-._<>]{0,16})$");
            return r.IsMatch(val);
        }

        private bool ValidationCheck_GreaterEqual_4(string val)
        {
            Regex r = new Regex("^([a-zA-Z0-9!\"'()*+\\-._<>]{4,16})$");
            return r.IsMatch(val);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Number of rows still marked initialized after validation.
        /// </summary>
        private int CountEnableInfo()
        {
            var settingNameDataList = _settingListNameModel.SettingListNameData();
            int count = 0;
            foreach (var settingNameInfo in settingNameDataList)
            {
                if (settingNameInfo.IsSuccessInit.Value)
                {
                    count++;
                }
            }
            return count;
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Used only when no row passed. It copies each stored status onto the row at the same
        /// position so the validation messages appear.
        /// </summary>
        private void RestoreStatus()
        {
            var settingNameDataList = _settingListNameModel.SettingListNameData();

            var settingNameStoreDataList = _settingListNameStoreModel.SettingListNameStoreData();
            SettingListNameStoreInfo[] settingNameStoreData = new SettingListNameStoreInfo[settingNameStoreDataList.Count];
            settingNameStoreDataList.CopyTo(settingNameStoreData, 0);

            int count = 0;
            foreach (var settingNameInfo in settingNameDataList)
            {
                settingNameInfo.Status.Value = settingNameStoreData[count].Status.Value;
                count++;
            }
        }
        #endregion
    }
}
