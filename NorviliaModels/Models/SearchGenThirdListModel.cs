/*
 * Rebuilds the third step's list from the rows selected in the second step. It clears any paths,
 * name and description typed earlier and starts each row selected, with empty fields. InternalID
 * is carried over so that the rows can be matched back to the first and second lists when the
 * config file is written.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
	public class SearchGenThirdListModel
	{
		private readonly SearchListSecondModel _searchListSecondModel;
		private readonly SearchListThirdModel _searchListThirdModel;

		public SearchGenThirdListModel(SearchListSecondModel searchListSecondModel,
											SearchListThirdModel searchListThirdModel)
		{
			_searchListSecondModel = searchListSecondModel;
			_searchListThirdModel = searchListThirdModel;
		}


		public void SetSearchListThirdModel(){
			var second = _searchListSecondModel.SearchListSecondData();
			var third = _searchListThirdModel.SearchListThirdData();
			third.Clear();

			foreach (var src in second){
				if (!src.IsSelected.Value){
					continue;
				}
				SearchListThirdInfo info = new SearchListThirdInfo((d) =>
				{
					d.InternalID.Value   = src.InternalID.Value;
					d.IsSelected.Value = true;
					d.ModelName.Value = src.ModelName.Value;
					d.IpAddress.Value = src.IpAddress.Value;
					d.PathOne.Value = "";
					d.PathTwo.Value = "";
					d.PathThree.Value = "";
					d.Name.Value = "";
					d.Description.Value = "";
				});
				third.Add(info);
			}
		}

		public SearchListThirdModel ModelSearchListThird{
			get{ return _searchListThirdModel; }
		}
	}

}
