/*
 * Holds one ReactiveCollection of first-list rows, and SearchListFirstData returns that same
 * instance on every call, so all callers share and modify it.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class SearchListFirstModel
    {
        private readonly ReactiveCollection<SearchListFirstInfo> _searchFirstData;

        public SearchListFirstModel()
        {
            _searchFirstData = new ReactiveCollection<SearchListFirstInfo>();
        }

		public ReactiveCollection<SearchListFirstInfo> SearchListFirstData()
        {
            return _searchFirstData;
        }
    }
}
