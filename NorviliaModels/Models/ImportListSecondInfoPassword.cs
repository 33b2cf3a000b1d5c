/*
 * Holds an import row's password and its selection flag, where reading IsSelected can itself empty
 * the password.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class ImportListSecondInfoPassword
    {
        /// <summary>isSelected</summary>
        private ReactiveProperty<bool> _isSelected = new ReactiveProperty<bool>();
        /// <summary>isSelected</summary>
        public ReactiveProperty<bool> IsSelected
        {
            get
            {
                // Each read while the flag is true empties Password before returning, so a
                // password assigned while selected is lost on the next read.
                if (_isSelected.Value == true)
                {
                    Password.Value = "";
                }
                return _isSelected;
            }
            set => _isSelected = value;
        }
        /// <summary>Password</summary>
        public ReactiveProperty<string> Password { get; set; } = new ReactiveProperty<string>("");
    }
}
