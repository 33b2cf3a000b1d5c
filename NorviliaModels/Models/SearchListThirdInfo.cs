/*
 * One row of the third search list, holding model name, IP address, three path fields, a name, a
 * description and a status as bindable reactive properties. Each of four commands, for the three
 * paths and the name, clears Status, so an outcome shown for earlier values disappears once the
 * user edits those fields. Description has no such command, so editing it keeps the current
 * Status. The constructor wires the commands first and passes the finished row to the caller's
 * callback last.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    public class SearchListThirdInfo : IDisposable
    {
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        public ReactiveProperty<int> InternalID { get; set; } = new ReactiveProperty<int>(-1);

        public ReactiveProperty<bool> IsSelected { get; set; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<string> ModelName { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");

        /// <summary>
        /// No handler is attached within this class, and the command is not added to _disposables.
        /// </summary>
        public ReactiveCommand Flash { get; } = new ReactiveCommand();

        public ReactiveProperty<string> PathOne { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> PathTwo { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> PathThree { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> Name { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> Description { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> Status { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<bool> IsSuccess { get; set; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Only the four text-changed commands are added here, so disposing the row ends their
        /// subscriptions and nothing else.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public SearchListThirdInfo(Action<SearchListThirdInfo> callback)
        {
            PathOneTextChanged = new ReactiveCommand().AddTo(_disposables);
            PathOneTextChanged.Subscribe(() =>
            {
                OnTextChanged();
            });

            PathTwoTextChanged = new ReactiveCommand().AddTo(_disposables);
            PathTwoTextChanged.Subscribe(() =>
            {
                OnTextChanged();
            });

            PathThreeTextChanged = new ReactiveCommand().AddTo(_disposables);
            PathThreeTextChanged.Subscribe(() =>
            {
                OnTextChanged();
            });

            NameTextChanged = new ReactiveCommand().AddTo(_disposables);
            NameTextChanged.Subscribe(() =>
            {
                OnTextChanged();
            });

            // Called after every subscription exists, so the callback receives a fully wired row.
            callback(this);
        }

        public ReactiveCommand PathOneTextChanged { get; }
        public ReactiveCommand PathTwoTextChanged { get; }
        public ReactiveCommand PathThreeTextChanged { get; }
        public ReactiveCommand NameTextChanged { get; }

        /// <summary>
        /// Shared by all four text-changed commands, so an edit to any of those fields resets
        /// Status to empty.
        /// </summary>
        private void OnTextChanged()
        {
            Status.Value = "";
        }
    }
}
