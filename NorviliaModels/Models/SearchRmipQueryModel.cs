/*
 * Runs the device search. Search starts the UDP query, and the query's end callback sets
 * IsFinishRmipQuery. The caller is then expected to call FinishProc, which turns the replies into
 * first-list rows. Rows are sorted by MAC address, and repeated MACs collapse to one row.
 */
using Norvilia.Services;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Norvilia.Models
{
	public class SearchRmipQueryModel : IDisposable
	{
		private AsRmipUdpQuery _rmipQuery;
		public ReactiveProperty<bool> IsFinishRmipQuery { get; set; }

		private readonly SearchListFirstModel _searchListFirstModel;
		private readonly CompositeDisposable _disposables = new CompositeDisposable();

		public SearchRmipQueryModel(SearchListFirstModel searchListFirstModel)
		{
			_rmipQuery = new AsRmipUdpQuery(() => OnEndedRcvQueryThread());
			_searchListFirstModel = searchListFirstModel;

			IsFinishRmipQuery = new ReactiveProperty<bool>(false).AddTo(_disposables);

		}

		void IDisposable.Dispose(){
			_disposables.Dispose();
		}

		public void Search(){
			_rmipQuery.Exec();
		}

		public void FinishProc(){
			List<AsRmipUdpQuery.RcvInfo> rcvData = _rmipQuery.ConvertFromRcvList();
			SetSearchListFirstModel(rcvData);
		}

		private void OnEndedRcvQueryThread(){
			// Nothing in this class resets the flag to false, so it stays true after the first
			// completion.
			IsFinishRmipQuery.Value = true;
		}


		private void SetSearchListFirstModel(List<AsRmipUdpQuery.RcvInfo> rcvData){
			List<SearchListFirstInfo> firstList = new List<SearchListFirstInfo>();
			var cnt = 0;
			foreach (var src in rcvData){
				SearchListFirstInfo info = new SearchListFirstInfo((s)=>
				{
					// InternalID numbers the replies in arrival order before sorting, so the rows
					// shown can have gaps once duplicates are dropped.
					s.InternalID.Value 	= cnt;
					s.IsSelected.Value 	= true;
					s.ModelName.Value 	= src.modelName;
					s.MacAddress.Value 	= src.macAddress;
					s.IpAddress.Value 	= src.ipAddress;
					s.SubnetMask.Value = src.subnetMask;
					s.Gateway.Value 	= src.gateway;
					s.Status.Value 		= "";
				});
				firstList.Add(info);
				cnt++;
			}
			// Sorting puts equal MACs next to each other for the de-duplication loop below.
			// Example: replies B, A, B sort to A, B, B, and the list shows A and one B. List.Sort
			// is not stable, so which B survives is not fixed.
			firstList.Sort(Compare);

			var firstListUi = _searchListFirstModel.SearchListFirstData();
			firstListUi.Clear();
			string macAddressOld = null;
			foreach (var src in firstList){
				if (macAddressOld == null || macAddressOld != src.MacAddress.Value) {
					firstListUi.Add(src);
				}
				macAddressOld = src.MacAddress.Value;
			}
		}

		private int Compare(SearchListFirstInfo a, SearchListFirstInfo b){
			return a.MacAddress.Value.CompareTo(b.MacAddress.Value);
		}

		public SearchListFirstModel ModelSearchListFirst{
			get{ return _searchListFirstModel; }
		}
	}
}
