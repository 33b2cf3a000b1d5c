/*
 * Holds the three bindable text columns of a first-list row's Name, each starting as an empty
 * string rather than null.
 */
using Reactive.Bindings;
using System.Reactive.Disposables;

namespace Norvilia.Models
{
    public class CalibrationListFirstInfoName
    {
        public ReactiveProperty<string> Signal { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> Name { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");
    }
}
