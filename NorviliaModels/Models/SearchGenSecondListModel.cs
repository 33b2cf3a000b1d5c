/*
 * Rebuilds the second step's list from the rows selected in the first step. It clears the old
 * list, so any username or password entered earlier in this step is lost. Each new row starts
 * selected, with the default username and same-as-admin password, empty text and a status that is
 * not OK.
 */
using Reactive.Bindings;
using Norvilia.Services;

namespace Norvilia.Models
{
	public class SearchGenSecondListModel
	{
		private readonly SearchListFirstModel _searchListFirstModel;
		private readonly SearchListSecondModel _searchListSecondModel;

		public SearchGenSecondListModel (SearchListFirstModel searchListFirstModel,
										SearchListSecondModel searchListSecondModel)
		{
			_searchListFirstModel = searchListFirstModel;
			_searchListSecondModel = searchListSecondModel;
		}


		public void SetSearchListSecondModel(){
			var first = _searchListFirstModel.SearchListFirstData();
			var second = _searchListSecondModel.SearchListSecondData();
			second.Clear();

			foreach (var src in first){
				if (!src.IsSelected.Value){
					continue;
				}
				SearchListSecondInfo info = new SearchListSecondInfo((d)=>{
					// Copying InternalID lets the later steps find the matching first-list row.
					d.InternalID.Value					= src.InternalID.Value;
					d.IsSelected.Value 				= true;
					d.ModelName.Value 				= src.ModelName.Value;
					d.IpAddress.Value 				= src.IpAddress.Value;
					d.Username.IsSelected.Value		= true;
					d.Username.Username.Value			= "";
					d.Password.IsSelected.Value		= true;
					d.Password.Password.Value			= "";
					d.Status.Value					= "";
					d.StatusIsOK.Value 				= false;
				});
				second.Add(info);
			}
		}

		public SearchListSecondModel ModelSearchListSecond{
			get{ return _searchListSecondModel; }
		}
	}

}
