/*
 * Supplies the rows of the second import step and fills them from an exported configuration file.
 * ImportListSecondInfo is one bindable row, filled by a callback that its constructor runs.
 * ImportListSecondModel owns a single collection of such rows, starts it with fixed rows and hands
 * out that same collection. ReadImportFile deserializes the JSON file and checks every device
 * entry. It then keeps the entries for ImportEntry, derives the AES key and IV once, and rebuilds
 * the rows in place with decrypted passwords. A refused file only sets the shared message box and
 * changes nothing else.
 */
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Norvilia.Services;

namespace Norvilia.Models
{
    /// <summary>
    /// One device row; every field is a ReactiveProperty or an object of them, so callers change a
    /// row by setting Value in place rather than replacing properties.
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
        /// Runs the callback after all property initializers, so it can set each Value directly; a
        /// null callback throws NullReferenceException and no row is made.
        /// </summary>
        public ImportListSecondInfo(Action<ImportListSecondInfo> callback)
        {
            callback(this);
        }
    }

    /// <summary>
    /// Holds the second import step's rows: fixed sample rows until a chosen file is read, then
    /// that file's devices.
    /// </summary>
    public class ImportListSecondModel
    {
        /// <summary>
        /// Created once and never replaced: ImportListSecondData returns this instance and
        /// ReadImportFile clears and refills it, so holders of the returned collection see the new
        /// rows.
        /// </summary>
        private readonly ReactiveCollection<ImportListSecondInfo> _importSecondData;
        /// <summary>
        /// Source of the AES key and IV and of Decrypt for the passwords stored in the file.
        /// </summary>
        private readonly CommonPasswordModel _passwordModel;
        /// <summary>
        /// Shared message box; ReadImportFile sets its text before making it visible.
        /// </summary>
        private readonly MainPageMessageBoxModel _messageBoxModel;
        private readonly string KMessage_NotConfigFile = "The file is not an exported configuration.";
        /// <summary>
        /// The device entries of the file read last, as it holds them.
        /// </summary>
        private List<AsJsonInfoSearch> _importEntries = new List<AsJsonInfoSearch>();
        /// <summary>
        /// Until a file is read the rows are the fixed ones below, with only the first two
        /// selected, and _importEntries stays empty, so ImportEntry returns null for every address.
        /// </summary>
        public ImportListSecondModel(CommonPasswordModel passwordModel, MainPageMessageBoxModel messageBoxModel)
        {
            _passwordModel = passwordModel;
            _messageBoxModel = messageBoxModel;
            // Password.IsSelected is set through its getter, which clears Password only when the
            // flag already reads true; here it starts false, so nothing is cleared.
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
        /// Returns the live collection, not a copy; a later successful read replaces its contents
        /// but not the object.
        /// </summary>
        public ReactiveCollection<ImportListSecondInfo> ImportListSecondData()
        {
            return _importSecondData;
        }

        /// <summary>
        /// Reads a file in the config file's format (as Export writes it) and lists its devices,
        /// all selected, with the device password decrypted by the current admin key ("" when it
        /// does not decrypt). A file that is not such a config is refused with a message and leaves
        /// the rows as they are.
        /// </summary>
        public bool ReadImportFile(string fileName)
        {
            // Stays null if reading or parsing fails, which sends those cases into the same
            // refusal as a file of the wrong shape.
            AsJsonInfo info = null;
            try
            {
                // Any exception here, such as a missing file, denied access or malformed JSON, is
                // swallowed by the empty catch below.
                info = JsonConvert.DeserializeObject<AsJsonInfo>(File.ReadAllText(fileName));
            }
            catch (Exception)
            {
            }
            // Refuses the file when any entry is null or lacks MacAddress, Username or Cryptokey;
            // ModelName and IpAddress are not checked and may be null. An empty Search list
            // passes, since Exists finds nothing, and then leaves the rows empty.
            if (info == null || info.Search == null ||
                info.Search.Exists(d => d == null || d.MacAddress == null || d.Username == null || d.Cryptokey == null))
            {
                _messageBoxModel.Message.Value = KMessage_NotConfigFile;
                _messageBoxModel.IsVisibleMessageBox.Value = true;
                // Returns before touching _importEntries or the rows, so the previous file's
                // entries and rows stay in force.
                return false;
            }

            // Keeps the deserialized list itself for ImportEntry, set before the rows are rebuilt.
            _importEntries = info.Search;
            // Derived once here and reused for every entry's Decrypt in the loop below.
            _passwordModel.GenKeyFromPassword(out byte[] aesKey, out byte[] aesIv);
            // Each entry then becomes one row, in file order, all selected.
            _importSecondData.Clear();
            foreach (var data in info.Search)
            {
                _importSecondData.Add(new ImportListSecondInfo(s =>
                {
                    s.IsSelected.Value = true;
                    s.ModelName.Value = data.ModelName;
                    s.IpAddress.Value = data.IpAddress;
                    // SameAsAdmin is compared with == true, so false and null both mean a separate
                    // password: for null the flag is false and the stored key is decrypted.
                    s.Password.IsSelected.Value = data.Cryptokey.SameAsAdmin == true;
                    if (data.Cryptokey.SameAsAdmin != true)
                    {
                        // A null Decrypt result becomes an empty string. When SameAsAdmin is true
                        // the password is left empty, and the IsSelected getter would clear it on
                        // every read anyway.
                        s.Password.Password.Value = _passwordModel.Decrypt(data.Cryptokey.Cryptokey, aesKey, aesIv) ?? "";
                    }
                    // File rows start with a blank status, unlike the fixed rows' texts.
                    s.Status.Value = "";
                    s.Setup.Url.Value = "http://" + data.IpAddress + "/";
                }));
            }
            return true;
        }

        /// <summary>
        /// The file's entry for a device, found by IP address as the rows carry it; null if none.
        /// </summary>
        public AsJsonInfoSearch ImportEntry(string ipAddress)
        {
            // Uses string equality against the file's entries and returns the first match, so
            // duplicate addresses resolve to the earlier entry. A row whose IpAddress was edited
            // after reading may find nothing. Before any file is read the list is empty and the
            // result is null.
            return _importEntries.Find(d => d.IpAddress == ipAddress);
        }
    }
}
