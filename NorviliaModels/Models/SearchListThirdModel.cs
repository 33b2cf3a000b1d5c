/*
 * Holds one ReactiveCollection of third-list rows, and SearchListThirdData returns that same
 * instance on every call, so all callers share and modify it.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class SearchListThirdModel
    {
        private readonly ReactiveCollection<SearchListThirdInfo> _searchThirdData;

        public SearchListThirdModel()
        {
            _searchThirdData = new ReactiveCollection<SearchListThirdInfo>();
        }

		public ReactiveCollection<SearchListThirdInfo> SearchListThirdData()
        {
            return _searchThirdData;
        }
    }
}
