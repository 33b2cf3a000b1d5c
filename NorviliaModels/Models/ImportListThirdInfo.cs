/*
 * Holds one bindable row of the third import step: selection, model, address, three path strings,
 * name and description, a command to invoke, and the status and success flag of the last run. An
 * instance is made only through its constructor, which passes the new object to a callback that
 * fills the values.
 */
using Reactive.Bindings;
using System;

namespace Norvilia.Models
{
    public class ImportListThirdInfo
    {
        /// <summary>isSelected</summary>
        public ReactiveProperty<bool> IsSelected { get; set; } = new ReactiveProperty<bool>();
        /// <summary>Model Name</summary>
        public ReactiveProperty<string> ModelName { get; set; } = new ReactiveProperty<string>("");
        /// <summary>IpAddress</summary>
        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");
        /// <summary>Flash</summary>
        public ReactiveCommand Flash { get; } = new ReactiveCommand();
        /// <summary>PathOne</summary>
        public ReactiveProperty<string> PathOne { get; set; } = new ReactiveProperty<string>("");
        /// <summary>PathTwo</summary>
        public ReactiveProperty<string> PathTwo { get; set; } = new ReactiveProperty<string>("");
        /// <summary>PathThree</summary>
        public ReactiveProperty<string> PathThree { get; set; } = new ReactiveProperty<string>("");
        /// <summary>Name</summary>
        public ReactiveProperty<string> Name { get; set; } = new ReactiveProperty<string>("");
        /// <summary>Description</summary>
        public ReactiveProperty<string> Description { get; set; } = new ReactiveProperty<string>("");
        /// <summary>Status of the last Done: empty, or why the device refused</summary>
        public ReactiveProperty<string> Status { get; set; } = new ReactiveProperty<string>("");
        /// <summary>False once a setting of the last Done failed</summary>
        public ReactiveProperty<bool> IsSuccess { get; set; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// The callback runs after every property initializer, so it sees Status empty and
        /// IsSuccess false and can set any Value; a null callback throws NullReferenceException.
        /// </summary>
        public ImportListThirdInfo(Action<ImportListThirdInfo> callback)
        {
            callback(this);
        }
    }
}
