/*
 * Decides whether the search button for the second list should be enabled, using the rows of a
 * shared SearchListSecondModel, and publishes the answer through IsEnableButton. Nothing here
 * watches the collection or its rows, so callers must invoke SetEnableSearchButton after any
 * change to selection or status for the property to stay current.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    public class SearchButtonSecondEnableModel : IDisposable
    {
        private readonly SearchListSecondModel _searchListSecondModel;

        public ReactiveProperty<bool> IsEnableButton { get; set; }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public SearchButtonSecondEnableModel(SearchListSecondModel searchListSecondModel)
        {
            _searchListSecondModel = searchListSecondModel;
            // Starts false, so the button stays disabled until the first recalculation, and it is
            // disposed together with this model.
            IsEnableButton = new ReactiveProperty<bool>().AddTo(_disposables);
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        public void SetEnableSearchButton()
        {
            IsEnableButton.Value = IsEnableSearchButton();
        }

        /// <summary>
        /// True only when at least one row is selected and every selected row has StatusIsOK set.
        /// An empty list or no selection gives false. For example, rows (selected, OK) and
        /// (selected, not OK) give false, while (selected, OK) and (unselected, not OK) give true.
        /// </summary>
        private bool IsEnableSearchButton()
        {
            var list = _searchListSecondModel.SearchListSecondData();

            bool existsCheck = false;

            foreach (SearchListSecondInfo searchListSecondInfo in list)
            {
                if (searchListSecondInfo.IsSelected.Value)
                {
                    existsCheck = true;
                    break;
                }
            }

            if (!existsCheck)
            {
                return existsCheck;
            }

            bool isEnableButton = true;

            foreach (SearchListSecondInfo searchListSecondInfo in list)
            {
                if (searchListSecondInfo.IsSelected.Value && !searchListSecondInfo.StatusIsOK.Value)
                {
                    isEnableButton = false;
                    break;
                }
            }

            return isEnableButton;
        }
    }
}
