/*
 * Holds one ReactiveCollection of second-list rows, and SearchListSecondData returns that same
 * instance on every call, shared by callers such as SearchButtonSecondEnableModel.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class SearchListSecondModel
    {
        private readonly ReactiveCollection<SearchListSecondInfo> _searchSecondData;

        public SearchListSecondModel()
        {
            _searchSecondData = new ReactiveCollection<SearchListSecondInfo>();
        }

		public ReactiveCollection<SearchListSecondInfo> SearchListSecondData()
        {
            return _searchSecondData;
        }
    }
}
