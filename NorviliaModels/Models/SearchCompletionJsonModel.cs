/*
 * Saves the device settings that the user selected in the three search steps into the config file
 * and checks the third step's rows. UpdateConfigFile reads the current file. It keeps the entries
 * whose MAC address is not on a selected row and builds fresh entries from the selected rows.
 * Network fields come from the first list, the username and encrypted key from the second, and the
 * paths, name and description from the third. The rows are matched across the three lists by
 * InternalID. The kept and fresh entries are merged, sorted by MAC address and written back, while
 * SetStatus and InvalidReason flag third-step rows whose text fails validation.
 */
using Norvilia.Services;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Norvilia.Models
{
	public class SearchCompletionJsonModel
	{
		#region Message Resource
		private readonly string KMessage_EmptyPathOne 		= "Path 1 is empty.";
		private readonly string KMessage_InputTwoOrEraseThree	= "Path 2 must not be empty if Path 3 is valid.";
		private readonly string KMessage_EmptyName			= "Name is empty.";
		private readonly string KMessage_ValidationFail		= "Invalid entry";
		#endregion

		private readonly SearchListFirstModel _searchListFirstModel;
		private readonly SearchListSecondModel _searchListSecondModel;
		private readonly SearchListThirdModel _searchListThirdModel;
		private readonly CommonJsonModel _jsonModel;
		private readonly CommonPasswordModel _passwordModel;

		public SearchCompletionJsonModel(SearchListFirstModel searchListFirstModel,
										SearchListSecondModel searchListSecondModel,
										SearchListThirdModel searchListThirdModel,
										CommonJsonModel jsonModel,
										CommonPasswordModel passwordModel)
		{
			_searchListFirstModel = searchListFirstModel;
			_searchListSecondModel = searchListSecondModel;
			_searchListThirdModel = searchListThirdModel;
			_jsonModel = jsonModel;
			_passwordModel = passwordModel;
		}

		/// <summary>
		/// Example: the file holds MACs A, B and C, and the selected rows are B and D. A and C are
		/// kept from the file, B and D are rebuilt from the grid, and A, B, C, D is written. A null
		/// read result means nothing is written.
		/// </summary>
		public void UpdateConfigFile()
		{
			AsJsonInfo readJsonInfo = _jsonModel.ReadConfigFile(null);
			if (readJsonInfo == null){		// Error occurred reading.
				return;
			}
			// Duplicate MACs in the file carry through as they are.
			List<string> configList = GetMacAddressInConfigFile(readJsonInfo);
			List<string> datagridList = GetMacAddressInDataGrid();
			List<string> macAddressList = OnlyMacAddressInConfigFile(configList, datagridList);
			List<AsJsonInfoSearch> searchListNotSelected = FindMacAddressInConfigFile(readJsonInfo.Search, macAddressList);
			
			List<AsJsonInfoSearch> searchListSelected = UpdateConfigFileMain(readJsonInfo);

			List<AsJsonInfoSearch> mergedList = new List<AsJsonInfoSearch>(searchListNotSelected);
			mergedList.AddRange(searchListSelected);
			mergedList.Sort(Compare);
			AsJsonInfo writeJsonInfo = new AsJsonInfo
			{
				Search = mergedList
			};

			_jsonModel.WriteConfigFile(readJsonInfo, writeJsonInfo);
		}

		// Judge the line in the DataGrid is good or not.
		public void SetStatus()
		{
			// Rows that are not selected are ignored. A failure is only recorded on a row whose
			// IsSuccess is still true, so an earlier failure keeps its message, and IsSuccess is
			// never set back to true here.
			var searchListThirdData = _searchListThirdModel.SearchListThirdData();
			foreach (var third in searchListThirdData)
			{
				if (!third.IsSelected.Value){
					continue;
				}
				string invalidReason = InvalidReason(third.PathOne.Value, third.PathTwo.Value, third.PathThree.Value, third.Name.Value, third.Description.Value);
				bool isOK = invalidReason.Length == 0;
				if (!isOK && third.IsSuccess.Value){
					third.IsSuccess.Value = false;
					third.Status.Value = invalidReason;
				}
			}
		}

		/// <summary>
		/// Why a row's paths, name and description are refused, or "" when they pass. The search's
		/// and the import's third steps check their rows with it.
		/// </summary>
		public string InvalidReason(string pathOne, string pathTwo, string pathThree, string name, string description)
		{
			// The checks run in order, and isOK stops later checks once one fails, so only the
			// first reason is returned. Example: pathOne "" and name "" give "Path 1 is empty.",
			// not "Name is empty.".
			bool isOK = true;
			string invalidReason = "";
			if (isOK && pathOne.Length == 0){
				isOK = false;
				invalidReason = KMessage_EmptyPathOne;
			}
			// Path 2 may be empty only when Path 3 is empty too.
			if (isOK && pathTwo.Length == 0 && pathThree.Length > 0){
				isOK = false;
				invalidReason = KMessage_InputTwoOrEraseThree;
			}
			if (isOK && name.Length == 0){
				isOK = false;
				invalidReason = KMessage_EmptyName;
			}
			if (isOK && !ValidationCheckRow(pathOne, pathTwo, pathThree, name, description)){
				isOK = false;
				invalidReason = KMessage_ValidationFail;
			}
			return invalidReason;
		}

		/// <summary>
		/// PathOne and name need 4 to 16 allowed characters, while the other three fields accept 0
		/// to 16, so they may be empty. Example: name "abc" passes the empty check above but fails
		/// here with "Invalid entry".
		/// </summary>
		private bool ValidationCheckRow(string pathOne, string pathTwo, string pathThree, string name, string description)
		{
			if (!ValidationCheck_GreaterEqual_4(pathOne))
				return false;
			if (!ValidationCheck_GreaterEqual_0(pathTwo))
				return false;
			if (!ValidationCheck_GreaterEqual_0(pathThree))
				return false;
			if (!ValidationCheck_GreaterEqual_4(name))
				return false;
			if (!ValidationCheck_GreaterEqual_0(description))
				return false;
			return true;
		}

		private bool ValidationCheck_GreaterEqual_0(string val)
		{
			// The allowed characters are ASCII letters, digits and ! " ' ( ) * + - . _ < >, where
			// \- is a literal hyphen. Spaces and any other characters fail, so "Cam-01" matches
			// but "Cam 01" does not.
			Regex isValid = new Regex("^([a-zA-Z0-9!\"'()*+\\-._<>]{0,16})$");

			return isValid.IsMatch(val);
		}

		private bool ValidationCheck_GreaterEqual_4(string val)
		{
			Regex isValid = new Regex("^([a-zA-Z0-9!\"'()*+\\-._<>]{4,16})$");

			return isValid.IsMatch(val);
		}

		/// <summary>
		/// Returns every MAC address in the file, in file order.
		/// </summary>
		private List<string> GetMacAddressInConfigFile(AsJsonInfo readJsonInfo)
		{
			List<string> configList = new List<string>();
			foreach (AsJsonInfoSearch search in readJsonInfo.Search){
				configList.Add(search.MacAddress);
			}

			return configList;
		}

		// In case there's no selected row, the return List<string>'s count is 0.
		private List<string> GetMacAddressInDataGrid()
		{
			var firstList = _searchListFirstModel.SearchListFirstData();
			var thirdList = _searchListThirdModel.SearchListThirdData();

			List<string> listSelected = new List<string>();
			foreach (SearchListThirdInfo third in thirdList){
				if (!third.IsSelected.Value){
					continue;
				}
				int index = third.InternalID.Value;
				SearchListFirstInfo first = FindSearchListFirstInfo(firstList, index);
				listSelected.Add(first.MacAddress.Value);
			}
			return listSelected;
		}

		/// <summary>
		/// This is a linear search that returns the first row with that InternalID, or null when
		/// none has it.
		/// </summary>
		private SearchListFirstInfo FindSearchListFirstInfo(ReactiveCollection<SearchListFirstInfo> firstList, int index)
		{
			SearchListFirstInfo ret = null;

			foreach (SearchListFirstInfo first in firstList){
				if (first.InternalID.Value != index){
					continue;
				}
				ret = first;
				break;
			}

			return ret;
		}

		// Get the ones which are not in DatagridList.
		private List<string> OnlyMacAddressInConfigFile(List<string> configList, List<string> datagridList)
		{
			List<string> macAddressList = new List<string>();
			foreach (string configOne in configList){
				bool isFound = false;
				foreach (string dataOne in datagridList){
					if (configOne != dataOne){
						continue;
					}
					isFound = true;
					break;
				}
				if (!isFound){
					macAddressList.Add(configOne);
				}
			}

			return macAddressList;
		}

		// Get the ones which are in readSearchList.
		private List<AsJsonInfoSearch> FindMacAddressInConfigFile(List<AsJsonInfoSearch> readSearchList, List<string> macAddressList)
		{
			List<AsJsonInfoSearch> searchList = new List<AsJsonInfoSearch>();
			foreach (AsJsonInfoSearch searchOne in readSearchList){
				foreach (string macAddressOne in macAddressList){
					if (searchOne.MacAddress != macAddressOne){
						continue;
					}
					searchList.Add(searchOne);
					break;
				}
			}
			return searchList;
		}

		private List<AsJsonInfoSearch> UpdateConfigFileMain(AsJsonInfo readJsonInfo)
		{
			var firstList = _searchListFirstModel.SearchListFirstData();
			var secondList = _searchListSecondModel.SearchListSecondData();
			var thirdList = _searchListThirdModel.SearchListThirdData();

			List<AsJsonInfoSearch> selectedSearchList = new List<AsJsonInfoSearch>();
			// One key and IV pair is derived once and used for every row's encrypted key.
			_passwordModel.GenKeyFromPassword(out byte[] aesKey, out byte[] aesIv);

			foreach (SearchListThirdInfo third in thirdList){
				if (!third.IsSelected.Value){
					continue;
				}
				AsJsonInfoSearch search = new AsJsonInfoSearch();
				int index = third.InternalID.Value;
				SearchListFirstInfo first = FindSearchListFirstInfo(firstList, index);
				SearchListSecondInfo second = FindSearchListSecondInfo(secondList, index);

				if (first == null || second == null){
					return null;	// This should never occur.
				}
				search.ModelName = first.ModelName.Value;
				search.MacAddress = first.MacAddress.Value;
				search.IpAddress = first.IpAddress.Value;
				search.SubnetMask = first.SubnetMask.Value;
				search.Gateway = first.Gateway.Value;

				search.Username = new AsJsonInfoSearchUsername();
				// A selected Username means the default is used, and an empty username is stored.
				search.Username.IsDefault = second.Username.IsSelected.Value;
				if (!second.Username.IsSelected.Value){
					search.Username.Username = second.Username.Username.Value;
				}else{
					search.Username.Username = "";
				}

				search.Cryptokey = new AsJsonInfoSearchCryptokey();
				// A selected Password means the key is the same as admin, so an empty key is
				// stored. Otherwise the raw password is encrypted.
				search.Cryptokey.SameAsAdmin = second.Password.IsSelected.Value;
				if (!second.Password.IsSelected.Value){
					search.Cryptokey.Cryptokey = _passwordModel.Encrypt(second.Password.Raw.Value, aesKey, aesIv);
				}else{
					search.Cryptokey.Cryptokey = "";
				}

				search.PathOne = third.PathOne.Value;
				search.PathTwo = third.PathTwo.Value;
				search.PathThree = third.PathThree.Value;
				search.Name = third.Name.Value;
				search.Description = third.Description.Value;

				selectedSearchList.Add(search);
			}

			return selectedSearchList;
		}

		private SearchListSecondInfo FindSearchListSecondInfo(ReactiveCollection<SearchListSecondInfo> secondList, int index)
		{
			SearchListSecondInfo ret = null;

			foreach (SearchListSecondInfo second in secondList){
				if (second.InternalID.Value != index){
					continue;
				}
				ret = second;
				break;
			}

			return ret;
		}

		/// <summary>
		/// This is a culture-sensitive string comparison of the MAC texts, used to order the
		/// written entries.
		/// </summary>
		private int Compare(AsJsonInfoSearch a, AsJsonInfoSearch b)
		{
			return a.MacAddress.CompareTo(b.MacAddress);
		}
	}

}
