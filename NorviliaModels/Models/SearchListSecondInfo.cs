/*
 * A row of the second search list, which adds credentials to model name, IP address and serial
 * number. The username and password wrappers blank their stored text whenever IsSelected is read
 * while true. The row's constructor wires four commands that receive WPF event arguments. Loaded
 * and TextChanged copy the text from the source control into the wrapper's Raw property, and
 * TextChanged also clears Status. StatusIsOK is read by SearchButtonSecondEnableModel to decide
 * whether the search button is enabled.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Controls;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Windows;

namespace Norvilia.Models
{
    public class SearchListSecondInfoUsername
    {
        /// <summary>
        /// Reading this property while it is true sets Username.Value to empty, so every binding or
        /// caller that reads it during selection wipes the typed name.
        /// </summary>
        public ReactiveProperty<bool> IsSelected
        {
            get
            {
                if (_isSelected.Value)
                {
                    Username.Value = "";
                }
                return _isSelected;
            }
            set
            {
                // Replaces the property object itself, so subscribers to the previous instance are
                // not notified by the new one.
                _isSelected = value;
            }
        }
        public ReactiveProperty<string> Username { get; set; } = new ReactiveProperty<string>("");
        // Raw is Username itself: the view writes the typed name to Raw, the config saver and
        // password polling read Username.
        public ReactiveProperty<string> Raw { get => Username; set => Username = value; }

        private ReactiveProperty<bool> _isSelected = new ReactiveProperty<bool>();
    }

    public class SearchListSecondInfoPassword
    {
        public ReactiveProperty<bool> IsSelected
        {
            // As with the username, any read while true sets Password.Value to empty.
            get
            {
                if (_isSelected.Value)
                {
                    Password.Value = "";
                }
                return _isSelected;
            }
            set
            {
                _isSelected = value;
            }
        }
        public ReactiveProperty<string> Password { get; set; } = new ReactiveProperty<string>("");
        /// <summary>
        /// Unlike the username wrapper, Raw is a separate property from Password, so the view
        /// handlers' writes land in Raw and leave Password unchanged.
        /// </summary>
        public ReactiveProperty<string> Raw { get; set; } = new ReactiveProperty<string>("");

        private ReactiveProperty<bool> _isSelected = new ReactiveProperty<bool>();
    }

    public class SearchListSecondInfo : IDisposable
    {
        /// <summary>
        /// Exposes the row object itself as a property, set once in the constructor.
        /// </summary>
        public SearchListSecondInfo This { get; set; }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        public ReactiveProperty<int> InternalID { get; set; } = new ReactiveProperty<int>(-1);

        public ReactiveProperty<bool> IsSelected { get; set; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<string> ModelName { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> SerialNumber { get; set; } = new ReactiveProperty<string>("");

        public SearchListSecondInfoUsername Username { get; set; } = new SearchListSecondInfoUsername();

        public SearchListSecondInfoPassword Password { get; set; } = new SearchListSecondInfoPassword();

        public ReactiveProperty<string> Status { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<bool> IsSuccess { get; set; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<bool> IsFinish { get; set; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Read together with IsSelected by SearchButtonSecondEnableModel, where any selected row
        /// with this false disables the search button.
        /// </summary>
        public ReactiveProperty<bool> StatusIsOK { get; set; } = new ReactiveProperty<bool>(false);

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public SearchListSecondInfo(Action<SearchListSecondInfo> callback)
        {
            // Assigned before the commands and the callback, so the callback already sees This
            // filled in.
            This = this;

            UsernameLoaded = new ReactiveCommand<RoutedEventArgs>().AddTo(_disposables);
            UsernameLoaded.Subscribe(e =>
            {
                OnUsernameLoaded(e);
            });

            UsernameTextChanged = new ReactiveCommand<TextChangedEventArgs>().AddTo(_disposables);
            UsernameTextChanged.Subscribe(e =>
            {
                OnUsernameTextChanged(e);
            });

            PasswordLoaded = new ReactiveCommand<RoutedEventArgs>().AddTo(_disposables);
            PasswordLoaded.Subscribe(e =>
            {
                OnPasswordLoaded(e);
            });

            PasswordTextChanged = new ReactiveCommand<TextChangedEventArgs>().AddTo(_disposables);
            PasswordTextChanged.Subscribe(e =>
            {
                OnPasswordTextChanged(e);
            });

            // Runs last, after all four commands are subscribed.
            callback(this);
        }
        public ReactiveCommand<RoutedEventArgs> UsernameLoaded { get; }
        public ReactiveCommand<TextChangedEventArgs> UsernameTextChanged { get; }
        public ReactiveCommand<RoutedEventArgs> PasswordLoaded { get; }
        public ReactiveCommand<TextChangedEventArgs> PasswordTextChanged { get; }

        private void OnUsernameLoaded(RoutedEventArgs e)
        {
            TextBox c = e.Source as TextBox;
            // Copies the control's initial text when it loads, so Raw matches the box before any
            // edit. Because Raw is Username itself here, this writes Username.Value.
            Username.Raw.Value = c.Text;
        }
        private void OnUsernameTextChanged(TextChangedEventArgs e)
        {
            TextBox c = e.Source as TextBox;
            Username.Raw.Value = c.Text;

            // Clears the status after an edit so a result for the old username is no longer shown.
            Status.Value = "";
        }

        private void OnPasswordLoaded(RoutedEventArgs e)
        {
            PasswordTextBox c = e.Source as PasswordTextBox;
            // Reads the control's Password property rather than Text, so the value comes from
            // PasswordTextBox.
            Password.Raw.Value = c.Password;
        }
        private void OnPasswordTextChanged(TextChangedEventArgs e)
        {
            PasswordTextBox c = e.Source as PasswordTextBox;
            Password.Raw.Value = c.Password;

            // Clears the status after an edit so a result for the old password is no longer shown.
            Status.Value = "";
        }
    }
}
