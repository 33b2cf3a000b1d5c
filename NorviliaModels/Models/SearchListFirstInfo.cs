/*
 * One row of the first search list, holding model name, MAC address, IP address, subnet mask,
 * gateway and status as bindable reactive properties. Each of three commands, one per editable
 * network field (IP address, subnet mask, gateway), clears Status, so a result shown for earlier
 * values disappears as soon as the user edits one of them. The constructor wires these commands
 * first and passes the finished instance to the caller's callback last.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    public class SearchListFirstInfo : IDisposable
    {
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        /// <summary>
        /// Starts at -1 until the owner assigns an ID.
        /// </summary>
        public ReactiveProperty<int> InternalID { get; set; } = new ReactiveProperty<int>(-1);

        public ReactiveProperty<bool> IsSelected { get; set; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<string> ModelName { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> MacAddress { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> SubnetMask { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> Gateway { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> Status { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<bool> IsSuccess { get; set; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Only the three text-changed commands are added here, so disposing the row ends their
        /// subscriptions but leaves the reactive properties untouched.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public SearchListFirstInfo(Action<SearchListFirstInfo> callback)
        {
            IpAddressTextChanged = new ReactiveCommand().AddTo(_disposables);
            IpAddressTextChanged.Subscribe(() =>
            {
                OnTextChanged();
            });

            SubnetMaskTextChanged = new ReactiveCommand().AddTo(_disposables);
            SubnetMaskTextChanged.Subscribe(() =>
            {
                OnTextChanged();
            });

            GatewayTextChanged = new ReactiveCommand().AddTo(_disposables);
            GatewayTextChanged.Subscribe(() =>
            {
                OnTextChanged();
            });

            // Runs after the subscriptions exist, so the callback receives a fully wired row.
            callback(this);
        }
        public ReactiveCommand IpAddressTextChanged { get; }
        public ReactiveCommand SubnetMaskTextChanged { get; }
        public ReactiveCommand GatewayTextChanged { get; }

        /// <summary>
        /// Edits to other fields, such as ModelName or MacAddress, have no command and keep the
        /// current Status.
        /// </summary>
        private void OnTextChanged()
        {
            Status.Value = "";
        }
    }
}
