using Reactive.Bindings;
using System;

namespace Norvilia.Models
{
    /// <summary>
    /// One ceiling microphone row: selection, model, address, password cell, status text and setup
    /// link.
    /// </summary>
    public class ImportListSecondInfo
    {
        /// <summary>isSelected</summary>
        public ReactiveProperty<bool> IsSelected { get; set; } = new ReactiveProperty<bool>();
        /// <summary>Model Name</summary>
        public ReactiveProperty<string> ModelName { get; set; } = new ReactiveProperty<string>("");
        /// <summary>IpAddress</summary>
        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");
        /// <summary>Password</summary>
        public ImportListSecondInfoPassword Password { get; set; } = new ImportListSecondInfoPassword();
        /// <summary>Status</summary>
        public ReactiveProperty<string> Status { get; set; } = new ReactiveProperty<string>("");
        /// <summary>Connection Setup</summary>
        public ImportListSecondInfoSetup Setup { get; set; } = new ImportListSecondInfoSetup();
        /// <summary>
        /// The callback runs after every property initializer, so it can set Values directly; a
        /// null callback throws NullReferenceException and the object is never returned.
        /// </summary>
        public ImportListSecondInfo(Action<ImportListSecondInfo> callback)
        {
            // Runs synchronously inside the constructor, so callers see the object fully populated
            // by the callback once construction returns.
            callback(this);
        }
    }

    /// <summary>
    /// Supplies the fixed sample rows for the second import step.
    /// </summary>
    public class ImportListSecondModel
    {
        /// <summary>
        /// Readonly field, so the same collection instance is handed out for the model's lifetime;
        /// callers that add or remove items change what every other caller sees.
        /// </summary>
        private readonly ReactiveCollection<ImportListSecondInfo> _importSecondData;
        public ImportListSecondModel()
        {
            // Twenty-seven rows. Only the first two start selected, and rows 1 to 4 each carry a
            // distinct status so each status display can be seen. Every row whose
            // Password.IsSelected is set to true will have its password blanked the first time
            // that getter runs, so passwords put into those rows never survive a read. Addresses
            // are given as literal text with a placeholder final part, not as parsed addresses.
            // Setup links are plain strings and are not checked, so anything that opens them must
            // cope with any text. Rows are built through the callback constructor so each property
            // is assigned after its default empty value exists. Rows 5 to 27 repeat the same
            // values, giving the list enough entries to need scrolling.
            _importSecondData = new ReactiveCollection<ImportListSecondInfo>()
            {
                new ImportListSecondInfo(s => { s.IsSelected.Value = true; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = false; s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = true; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "OK"; s.Setup.Url.Value = "https://www.google.com/?hl=ja"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = false; s.Status.Value = "Password is incorrect"; s.Setup.Url.Value = "https://www.vendor.example/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "IP address is not accessible."; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = false; s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = false; s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
                new ImportListSecondInfo(s => { s.IsSelected.Value = false; s.ModelName.Value = "MAS-A100"; s.IpAddress.Value = "192.168.111.XXX"; s.Password.IsSelected.Value = true;  s.Status.Value = "uninitialized"; s.Setup.Url.Value = "https://www.yahoo.co.jp/"; }),
            };
        }
        /// <summary>
        /// Returns the shared collection itself rather than a copy, so edits through the result
        /// change this model's data.
        /// </summary>
        public ReactiveCollection<ImportListSecondInfo> ImportListSecondData()
        {
            return _importSecondData;
        }
    }
}
