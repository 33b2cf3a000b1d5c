/*
 * Fills second-page and third-page rows from the saved configuration file. Each method reads the
 * configuration and, for every row, finds its first-list row by InternalID. It then finds the
 * first configuration search entry with the same MAC address and copies that entry's values into
 * the row. Rows without a matching entry keep their values, and a missing configuration leaves
 * every row untouched.
 */
using Norvilia.Services;

namespace Norvilia.Models
{
    public class SearchOverwriteCellModel
    {
        readonly SearchListFirstModel _searchListFirstModel;
        readonly SearchListSecondModel _searchListSecondModel;
        readonly SearchListThirdModel _searchListThirdModel;
        readonly CommonJsonModel _jsonModel;
        readonly CommonPasswordModel _passwordModel;

        public SearchOverwriteCellModel(
            SearchListFirstModel searchListFirstModel,
            SearchListSecondModel searchListSecondModel,
            SearchListThirdModel searchListThirdModel,
            CommonJsonModel jsonModel,
            CommonPasswordModel passwordModel
        )
        {
            _searchListFirstModel = searchListFirstModel;
            _searchListSecondModel = searchListSecondModel;
            _searchListThirdModel = searchListThirdModel;
            _jsonModel = jsonModel;
            _passwordModel = passwordModel;
        }

        public void OverwriteCellForSecondPage()
        {
            var firstList = _searchListFirstModel.SearchListFirstData();
            var secondList = _searchListSecondModel.SearchListSecondData();

            // A null result from ReadConfigFile means there is no saved configuration, so nothing
            // is overwritten.
            var jsonInfo = _jsonModel.ReadConfigFile(null);
            if (jsonInfo == null) { return; }

            // The key and IV are derived once and reused to decrypt every row's stored password.
            _passwordModel.GenKeyFromPassword(out var key, out var iv);
            
            foreach (var secondInfo in secondList)
            {
                var internalID = secondInfo.InternalID.Value;
                var firstInfo = FindSearchListFirstInfo(firstList, internalID);
                AsJsonInfoSearch jsonInfoSearch = null;

                // The first entry with an equal MAC address wins; later duplicates are ignored.
                foreach (var info in jsonInfo.Search)
                {
                    if (firstInfo.MacAddress.Value == info.MacAddress)
                    {
                        jsonInfoSearch = info;
                        break;
                    }
                }

                if (jsonInfoSearch != null)
                {
                    // The selection flags are nullable in the configuration and overwrite the row
                    // only when present. The username and the decrypted password are always
                    // copied.
                    if (jsonInfoSearch.Username.IsDefault != null) { secondInfo.Username.IsSelected.Value = jsonInfoSearch.Username.IsDefault.Value; }
                    secondInfo.Username.Username.Value = jsonInfoSearch.Username.Username;

                    if (jsonInfoSearch.Cryptokey.SameAsAdmin != null) { secondInfo.Password.IsSelected.Value = jsonInfoSearch.Cryptokey.SameAsAdmin.Value; }
                    secondInfo.Password.Password.Value = _passwordModel.Decrypt(jsonInfoSearch.Cryptokey.Cryptokey, key, iv);
                }
            }
        }

        public void OverwriteCellForThirdPage()
        {
            var firstList = _searchListFirstModel.SearchListFirstData();
            var thirdList = _searchListThirdModel.SearchListThirdData();

            var jsonInfo = _jsonModel.ReadConfigFile(null);
            if (jsonInfo == null) { return; }

            foreach (var thirdInfo in thirdList)
            {
                var internalID = thirdInfo.InternalID.Value;
                var firstInfo = FindSearchListFirstInfo(firstList, internalID);
                AsJsonInfoSearch jsonInfoSearch = null;

                foreach (var info in jsonInfo.Search)
                {
                    if (firstInfo.MacAddress.Value == info.MacAddress)
                    {
                        jsonInfoSearch = info;
                        break;
                    }
                }

                if (jsonInfoSearch != null)
                {
                    // Unlike the second page, all five values are copied exactly as stored, with
                    // no decryption.
                    thirdInfo.PathOne.Value = jsonInfoSearch.PathOne;
                    thirdInfo.PathTwo.Value = jsonInfoSearch.PathTwo;
                    thirdInfo.PathThree.Value = jsonInfoSearch.PathThree;
                    thirdInfo.Name.Value = jsonInfoSearch.Name;
                    thirdInfo.Description.Value = jsonInfoSearch.Description;
                }
            }
        }

        /// <summary>
        /// Returns the first row whose InternalID equals index, or null when none does.
        /// </summary>
        private SearchListFirstInfo FindSearchListFirstInfo(Reactive.Bindings.ReactiveCollection<SearchListFirstInfo> firstList, int index)
        {
            SearchListFirstInfo info = null;

            foreach (var i in firstList)
            {
                if (i.InternalID.Value == index)
                {
                    info = i;
                    break;
                }
            }

            return info;
        }
    }
}
