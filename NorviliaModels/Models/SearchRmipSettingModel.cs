/*
 * Pushes edited IP address, subnet mask and gateway values to devices and reports the per-device
 * result. StoreInitialList has to run before editing, because IsSameList compares each row with
 * the snapshot entry at the same position. The list must keep its order and length afterwards.
 * Setting refuses to send when selected rows share an IP address; otherwise only the selected rows
 * whose values changed are sent. The end callback writes each row's status from the reply that
 * matches its MAC, then raises IsFinishRmipSetting, and IsSuccess then tells whether every changed
 * row was accepted.
 */
using Norvilia.Models;
using Norvilia.Services;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;

namespace Norvilia.Models
{
	public class SearchRmipSettingModel : IDisposable
	{
		#region Message Resource
		private readonly string KMessage_ACK			= "Changed successfully.";
		private readonly string KMessage_NAK			= "Error response";
		private readonly string KMessage_Timeout		= "IP address is not accessible.";
		private readonly string KMessage_SameIpAddress	= "Duplicate IP address.";
		#endregion

		private readonly AsRmipUdpSetting _rmipSetting;
		private InitialListInfo[] _initialList;
		public ReactiveProperty<bool> IsFinishRmipSetting { get; set; }

		private readonly SearchListFirstModel _searchListFirstModel;
		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		public SearchRmipSettingModel(SearchListFirstModel searchListFirstModel){
			_rmipSetting = new AsRmipUdpSetting(() => OnEndedRcvSettingThread());
			_searchListFirstModel = searchListFirstModel;

			IsFinishRmipSetting = new ReactiveProperty<bool>(false).AddTo(_disposables);

		}

		void IDisposable.Dispose(){
			_disposables.Dispose();
		}

		/// <summary>
		/// The snapshot is positional, indexed the same as the live list.
		/// </summary>
		public void StoreInitialList(){
			var src = _searchListFirstModel.SearchListFirstData();
			_initialList = new InitialListInfo[src.Count];
			int cnt = 0;
			foreach (var first in src){
				_initialList[cnt] = new InitialListInfo();
				_initialList[cnt].modelName = first.ModelName.Value;
				_initialList[cnt].macAddress = first.MacAddress.Value;
				_initialList[cnt].ipAddress = first.IpAddress.Value;
				_initialList[cnt].subnetMask = first.SubnetMask.Value;
				_initialList[cnt].gateway = first.Gateway.Value;
				cnt++;
			}
		}

		/// <summary>
		/// Returns false with nothing sent when validation finds duplicate IPs. sndList is filled
		/// only by SetSndList.
		/// </summary>
		public bool Setting(){
			List<AsRmipUdpSetting.SndInfo> sndList = new List<AsRmipUdpSetting.SndInfo>();
			if (!ValidationCheck(sndList)){
				return false;
			}

			SetSndList(sndList);
			_rmipSetting.Exec(sndList);
			return true;
		}

		/// <summary>
		/// Unchanged and unselected rows are skipped, so the result is true when nothing was
		/// changed. Example: two changed rows, one ACK and one timeout, give false.
		/// </summary>
		public bool IsSuccess(){
			ObservableCollection<SearchListFirstInfo> firstCollection = _searchListFirstModel.SearchListFirstData();
			SearchListFirstInfo[] searchAry = new SearchListFirstInfo[firstCollection.Count];
			firstCollection.CopyTo(searchAry, 0);
			bool isSuccess = true;
			for ( var cnt = 0; cnt < searchAry.Length  ; cnt++){
				if (!searchAry[cnt].IsSelected.Value || IsSameList(searchAry, cnt)){
					continue;
				}
				if (!searchAry[cnt].IsSuccess.Value){
					isSuccess = false;
					break;
				}
			}
			return isSuccess;
		}

		private void SetSndList(List<AsRmipUdpSetting.SndInfo> sndList){
			ObservableCollection<SearchListFirstInfo> firstCollection = _searchListFirstModel.SearchListFirstData();
			SearchListFirstInfo[] searchAry = new SearchListFirstInfo[firstCollection.Count];
			firstCollection.CopyTo(searchAry, 0);
			for ( var cnt = 0; cnt < searchAry.Length  ; cnt++){
				// Rows whose IP, mask and gateway match the snapshot are not sent to the device.
				if (!searchAry[cnt].IsSelected.Value || IsSameList(searchAry, cnt)){
					continue;
				}
				AsRmipUdpSetting.SndInfo snd = new AsRmipUdpSetting.SndInfo();
				snd.modelName = searchAry[cnt].ModelName.Value;
				snd.macAddress = searchAry[cnt].MacAddress.Value;
				snd.ipAddress = searchAry[cnt].IpAddress.Value;
				snd.subnetMask = searchAry[cnt].SubnetMask.Value;
				snd.gateway = searchAry[cnt].Gateway.Value;
				sndList.Add(snd);
			}
		}

		private void OnEndedRcvSettingThread(){
			List<AsRmipUdpSetting.RcvInfo> rcvData = _rmipSetting.ConvertFromRcvList();
			// Statuses are written before the flag is raised, so anything reacting to the flag
			// sees the updated rows.
			UpdateStatus(rcvData);
			IsFinishRmipSetting.Value = true;
		}

		private void UpdateStatus(List<AsRmipUdpSetting.RcvInfo> rcvData){
			ObservableCollection<SearchListFirstInfo> firstCollection = _searchListFirstModel.SearchListFirstData();
			SearchListFirstInfo[] searchAry = new SearchListFirstInfo[firstCollection.Count];
			firstCollection.CopyTo(searchAry, 0);

			for ( var cnt = 0; cnt < searchAry.Length  ; cnt++){
				if (!searchAry[cnt].IsSelected.Value || IsSameList(searchAry, cnt)){
					continue;
				}
				// A device with no reply keeps the RcvType_Unknown default (a timeout).
				AsRmipUdpSetting.RcvType rcvType = AsRmipUdpSetting.RcvType.RcvType_Unknown;
				foreach (var src in rcvData){
					if (searchAry[cnt].MacAddress.Value != src.macAddress){
						continue;
					}
					rcvType = src.rcvType;
					break;
				}

				// Reply types other than Unknown, Ack and Nak leave the row's status and IsSuccess
				// as they were.
				if (rcvType == AsRmipUdpSetting.RcvType.RcvType_Unknown){
					searchAry[cnt].Status.Value = KMessage_Timeout;
					searchAry[cnt].IsSuccess.Value = false;
				}else{
					if (rcvType == AsRmipUdpSetting.RcvType.RcvType_Ack){
						searchAry[cnt].Status.Value = KMessage_ACK;
						searchAry[cnt].IsSuccess.Value = true;
					}else if (rcvType == AsRmipUdpSetting.RcvType.RcvType_Nak){
						searchAry[cnt].Status.Value = KMessage_NAK;
						searchAry[cnt].IsSuccess.Value = false;
					}
				}
			}
		}

		public class InitialListInfo{
			public string modelName;
			public string macAddress;
			public string ipAddress;
			public string subnetMask;
			public string gateway;
		}

		/// <summary>
		/// Only IP, mask and gateway are compared, and model name and MAC are ignored. The row at
		/// this index must be the same device as the snapshot at this index.
		/// </summary>
		private bool IsSameList(SearchListFirstInfo[] searchAry , int index){
			bool isSame = true;
			if (isSame && _initialList[index].ipAddress != searchAry[index].IpAddress.Value){
				isSame = false;
			}
			if (isSame && _initialList[index].subnetMask != searchAry[index].SubnetMask.Value){
				isSame = false;
			}
			if (isSame && _initialList[index].gateway != searchAry[index].Gateway.Value){
				isSame = false;
			}
			return isSame;
		}

		/* ------------------------------------
		 * Validation check.
		 * -----------------------------------*/
		private bool ValidationCheck(List<AsRmipUdpSetting.SndInfo> sndList){
			var src = _searchListFirstModel.SearchListFirstData();
			int cntSelected = 0;
			foreach (var entry in src) {
				if (entry.IsSelected.Value){
					cntSelected++;
				}
			}
			// With no selected row there is nothing to compare, so validation passes.
			if (cntSelected == 0){
				return true;
			}
			SearchListFirstInfo[] selectedAry = new SearchListFirstInfo[cntSelected];
			cntSelected = 0;
			foreach (var entry in src) {
				if (entry.IsSelected.Value){
					selectedAry[cntSelected] = entry;
					cntSelected++;
				}
			}
			var sortedAry = SetSrcArySorted(selectedAry);
			return ValidationCheckMain(sortedAry);
		}

		private SearchListFirstInfo[] SetSrcArySorted(SearchListFirstInfo[] srcAry)
		{
			SearchListFirstInfo[] sortedAry = new SearchListFirstInfo[srcAry.Length];
			for (int cnt = 0; cnt < srcAry.Length; cnt++)
			{
				sortedAry[cnt] = srcAry[cnt];
			}
			Array.Sort(sortedAry, Compare);
			return sortedAry;
		}

		private int Compare(SearchListFirstInfo a, SearchListFirstInfo b)
		{
			return a.IpAddress.Value.CompareTo(b.IpAddress.Value);
		}

		/// <summary>
		/// Each row is compared with the first row of the current run of equal addresses. Example:
		/// IPs .5, .5, .7 mark the first two rows "Duplicate IP address." and return false, while
		/// .7 starts a new run. Statuses of rows that are not duplicates are left untouched.
		/// </summary>
		private bool ValidationCheckMain(SearchListFirstInfo[] srcArySorted){
			int indexOne = 0;
			string ipAddressOne = srcArySorted[indexOne].IpAddress.Value;
			bool retStatus = true;
			for ( var cntSrc = 1 ; cntSrc < srcArySorted.Length ; cntSrc++){
				if (!srcArySorted[cntSrc].IsSelected.Value){
					continue;
				}
				if (ipAddressOne == srcArySorted[cntSrc].IpAddress.Value){
					srcArySorted[indexOne].Status.Value = KMessage_SameIpAddress;
					srcArySorted[cntSrc].Status.Value = KMessage_SameIpAddress;
					retStatus = false;
				}else{
					indexOne = cntSrc;
					ipAddressOne = srcArySorted[indexOne].IpAddress.Value;
				}
			}
			return retStatus;
		}
	}

}
