/*
 * Tracks whether the delete button should be enabled: it is true when at least one row in the name
 * settings list has its Delete flag set. The value is recomputed only when SetEnableDeleteButton
 * is called, so callers must invoke it after a flag changes.
 */
using System;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    public class SettingNameDelButtonEnableModel : IDisposable
    {
        public ReactiveProperty<bool> IsEnableButton            { get; set; }
        private readonly System.Reactive.Disposables.CompositeDisposable _disposables =
                                     new System.Reactive.Disposables.CompositeDisposable();
        private readonly SettingListNameModel _settingListNameModel;

        public SettingNameDelButtonEnableModel(SettingListNameModel settingListNameModel)
        {

            _settingListNameModel = settingListNameModel;
            // Starts false. DistinctUntilChanged suppresses repeat notifications of the same
            // value, and RaiseLatestValueOnSubscribe sends new subscribers the current value.
            IsEnableButton = new ReactiveProperty<bool>
                (
                     false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe
                ).AddTo(_disposables);
        }

        /// <summary>
        /// Explicit interface implementation, so disposing requires an IDisposable reference. It
        /// disposes the property through the composite.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        public void SetEnableDeleteButton()
        {
            IsEnableButton.Value = IsEnableDeleteButton();
        }

        private bool IsEnableDeleteButton()
        {
            var settingNameInfoList = _settingListNameModel.SettingListNameData();
            bool isEnable = false;
            foreach (var settingInfo in settingNameInfoList)
            {
                if (settingInfo.Delete.Value == true)
                {
                    isEnable = true;
                    break;
                }
            }
            return isEnable;
        }
    }
}
