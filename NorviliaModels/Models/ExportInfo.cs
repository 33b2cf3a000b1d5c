/*
 * Two observable row types that a bound view can edit. ExportInfoName groups the text shown for
 * one row's name, and ExportInfo adds a selection flag, a description and three path levels. Each
 * row is filled in through a callback passed to its constructor.
 */
using System;
using Reactive.Bindings;


namespace Norvilia.Models
{
    public class ExportInfoName
    {
        public ReactiveProperty<string> Signal { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> Name { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");
    }

    public class ExportInfo
    {
        public ReactiveProperty<bool> IsSelected { get; set; } = new ReactiveProperty<bool>();  // このチェックボックスで書き出しの有無を決める

        public ExportInfoName Name { get; set; } = new ExportInfoName();

        public ReactiveProperty<string> Description { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> PathOne { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> PathTwo { get; set; } = new ReactiveProperty<string>("");

        public ReactiveProperty<string> PathThree { get; set; } = new ReactiveProperty<string>("");

        /// <summary>
        /// The callback runs synchronously, after every property initializer. It can therefore set
        /// .Value on properties that already exist, and the object is fully set up before the
        /// constructor returns. A null callback throws NullReferenceException.
        /// </summary>
        public ExportInfo(Action<ExportInfo> callback)
        {
            callback(this);
        }
    }
}
