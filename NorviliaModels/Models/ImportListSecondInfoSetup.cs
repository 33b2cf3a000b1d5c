/*
 * Holds an import row's setup URL as one bindable string property.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class ImportListSecondInfoSetup
    {
        /// <summary>Url</summary>
        public ReactiveProperty<string> Url { get; set; } = new ReactiveProperty<string>("");
    }
}
