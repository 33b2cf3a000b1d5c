/*
 * Holds the rows of the import's third page and carries out its last steps. GenList rebuilds the
 * rows from the devices chosen on the second page, and SetList checks each chosen row before
 * sending five settings per device through AsCgiManagerSet. The answers come back as callbacks
 * into ResponceForSet, which counts them down in _finishCount under _lockFinishImport and raises
 * IsFinishImport at zero. IsSuccess reads the per-row results afterwards, and UpdateConfigFile
 * merges the chosen rows into the config file. Every lookup into the second page goes by IP
 * address, so each selected row's address must still be listed there when Done or UpdateConfigFile
 * runs.
 */
using System.Collections.Generic;
using System.Net;
using Norvilia.Services;
using Reactive.Bindings;

namespace Norvilia.Models
{
    /// <summary>
    /// ImportListThirdModel
    /// </summary>
    public class ImportListThirdModel
    {
        /// <summary>
        /// _importThirdData
        /// </summary>
        private readonly ReactiveCollection<ImportListThirdInfo> _importThirdData;

        /// <summary>
        /// Gives the devices picked on the second page, their file entries through ImportEntry, and
        /// the password choice made for each of them, all found by IP address.
        /// </summary>
        private readonly ImportListSecondModel _importListSecondModel;
        private readonly CommonJsonModel _jsonModel;
        private readonly CommonPasswordModel _passwordModel;
        private readonly SearchCompletionJsonModel _completionModel;

        /// <summary>
        /// Handed to every AsCgiManagerSet that SetList creates, so all five sets for a device
        /// share the same limit.
        /// </summary>
        private const int KTimeout = 1000;
        /// <summary>
        /// Settings sent per device on Done: name, description and the three paths.
        /// </summary>
        private const int KNumSetType = 5;
        /// <summary>
        /// Status text for a set answered with RequestTimeout; every other non-OK code gets
        /// KMessage_ErrorResponse instead.
        /// </summary>
        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse = "Error response";
        /// <summary>
        /// Number of answers still awaited from the last SetList. It is set to the number of sent
        /// rows times KNumSetType and lowered once per answer, and it is only touched while
        /// _lockFinishImport is held.
        /// </summary>
        private int _finishCount;
        /// <summary>
        /// Guards _finishCount and the per-row failure update in ResponceForSet, so concurrent
        /// answers neither lose a decrement nor overwrite each other's status.
        /// </summary>
        private readonly object _lockFinishImport = new object();

        /// <summary>
        /// Rises when every setting sent by SetList has been answered.
        /// </summary>
        public ReactiveProperty<bool> IsFinishImport { get; set; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ImportListThirdModel(ImportListSecondModel importListSecondModel, CommonJsonModel jsonModel, CommonPasswordModel passwordModel,
            SearchCompletionJsonModel completionModel)
        {
            _completionModel = completionModel;
            _importListSecondModel = importListSecondModel;
            _jsonModel = jsonModel;
            _passwordModel = passwordModel;

            // The constructor seeds 25 rows, of which only the first two are selected. GenList
            // clears all of them before it adds rows from the second page.
            _importThirdData = new ReactiveCollection<ImportListThirdInfo>();

            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = true;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = true;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1C";
                s.Description.Value = @"2A-Mic-1C";
            }));
            // From this row on every seeded row starts unselected, so SetList, IsSuccess and
            // UpdateConfigFile skip it unless the user ticks it.
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1R";
                s.Description.Value = @"2A-Mic-1R";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-2L";
                s.Description.Value = @"2A-Mic-2L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                s.IsSelected.Value = false;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
        }

        /// <summary>
        /// ImportListThirdData
        /// </summary>
        /// <returns></returns>
        public ReactiveCollection<ImportListThirdInfo> ImportListThirdData()
        {
            // Returns the field itself, so bindings on the result see GenList's Clear and Add
            // without calling this method again.
            return _importThirdData;
        }

        /// <summary>
        /// Lists the devices selected on the second page, with the name, description and paths
        /// the file holds for them.
        /// </summary>
        public void GenList()
        {
            // Clearing first keeps rows from an earlier call, or from the constructor, from mixing
            // with the new list.
            _importThirdData.Clear();
            foreach (var second in _importListSecondModel.ImportListSecondData())
            {
                // Devices left unticked on the second page get no row at all on this page.
                if (!second.IsSelected.Value) continue;
                // The row copies the entry's strings once, so edits made on this page change only
                // the row's properties and not what ImportEntry returns.
                var data = _importListSecondModel.ImportEntry(second.IpAddress.Value);
                _importThirdData.Add(new ImportListThirdInfo(s =>
                {
                    // Each generated row starts ticked, so Done sends it unless the user unticks
                    // it first.
                    s.IsSelected.Value = true;
                    s.ModelName.Value = data.ModelName;
                    s.IpAddress.Value = data.IpAddress;
                    s.PathOne.Value = data.PathOne;
                    s.PathTwo.Value = data.PathTwo;
                    s.PathThree.Value = data.PathThree;
                    s.Name.Value = data.Name;
                    s.Description.Value = data.Description;
                }));
            }
        }

        /// <summary>
        /// Done: sets name, description and the three paths on every selected device, as the
        /// search's third step does, with the username from the file and the password from the
        /// second page. A row the search's rules refuse gets their reason as its status and is not
        /// sent. IsFinishImport rises after the last answer.
        /// </summary>
        public void SetList()
        {
            var selected = new List<ImportListThirdInfo>();
            foreach (var third in _importThirdData)
            {
                if (!third.IsSelected.Value) continue;
                // The reason returned by InvalidReason becomes the row's visible status. An empty
                // reason means the row passes, so a valid row's old status is cleared here before
                // anything is sent.
                third.Status.Value = _completionModel.InvalidReason(third.PathOne.Value, third.PathTwo.Value, third.PathThree.Value, third.Name.Value, third.Description.Value);
                // A refused row keeps IsSuccess false and never reaches the selected list, so it
                // sends nothing and adds nothing to the awaited count.
                third.IsSuccess.Value = third.Status.Value.Length == 0;
                if (third.IsSuccess.Value) selected.Add(third);
            }
            // The count is set before any request goes out, so an early answer cannot find it at
            // zero and finish too soon. For example, 3 valid rows give 3 × 5 = 15 awaited answers.
            lock (_lockFinishImport)
            {
                _finishCount = selected.Count * KNumSetType;
            }
            // With nothing to send no callback will ever arrive, so the finish is raised here
            // directly. This covers no ticked rows and all rows refused alike.
            if (selected.Count == 0)
            {
                IsFinishImport.Value = true;
                return;
            }

            foreach (var third in selected)
            {
                var ipAddress = third.IpAddress.Value;
                // One AsCgiManagerSet per device carries its address, KTimeout and the credentials
                // found by Username and Password, and is reused for all five settings.
                var cgiSet = new AsCgiManagerSet(ipAddress, KTimeout, Username(ipAddress), Password(ipAddress));
                // The order here is name, description, then paths one to three, matching the five
                // answers counted per row. Each answer reaches ResponceForSet through the callback
                // that TrySet binds to this row.
                TrySet(cgiSet, "MicName", third.Name.Value, third);
                TrySet(cgiSet, "MicDescription", third.Description.Value, third);
                TrySet(cgiSet, "MicPath1", third.PathOne.Value, third);
                TrySet(cgiSet, "MicPath2", third.PathTwo.Value, third);
                TrySet(cgiSet, "MicPath3", third.PathThree.Value, third);
            }
        }

        /// <summary>
        /// True when no selected row failed in the last Done.
        /// </summary>
        public bool IsSuccess()
        {
            // Unselected rows are ignored. A selected row refused by InvalidReason, or given a
            // non-OK answer, makes the result false. With no selected rows the loop finds nothing
            // and returns true.
            foreach (var third in _importThirdData)
            {
                if (third.IsSelected.Value && !third.IsSuccess.Value) return false;
            }
            return true;
        }

        /// <summary>
        /// Merges the selected devices into the config the way the search's completion does:
        /// entries with another MAC address are kept, the selected ones are written from the file
        /// with this page's name, description and paths and the second page's password (encrypted
        /// with the current admin key), sorted by MAC address.
        /// </summary>
        public void UpdateConfigFile()
        {
            // ReadConfigFile is called with null. When it yields nothing, the method returns
            // without writing.
            AsJsonInfo readJsonInfo = _jsonModel.ReadConfigFile(null);
            if (readJsonInfo == null) return;

            // The key and IV are derived once and reused to encrypt every row's own password in
            // the loop.
            _passwordModel.GenKeyFromPassword(out byte[] aesKey, out byte[] aesIv);
            var selectedList = new List<AsJsonInfoSearch>();
            foreach (var third in _importThirdData)
            {
                if (!third.IsSelected.Value) continue;
                // The entry starts from the file's data for this address; the cryptokey, paths,
                // name and description are then replaced with this page's values.
                var search = new AsJsonInfoSearch(_importListSecondModel.ImportEntry(third.IpAddress.Value));
                var second = SecondInfo(third.IpAddress.Value);

                search.Cryptokey = new AsJsonInfoSearchCryptokey();
                // When the second page's password box is ticked, the entry stores an empty
                // cryptokey and only the flag. This matches Password(), which uses the admin
                // cryptokey in that case.
                search.Cryptokey.SameAsAdmin = second.Password.IsSelected.Value;
                if (second.Password.IsSelected.Value)
                {
                    search.Cryptokey.Cryptokey = "";
                }
                else
                {
                    // Otherwise the plain password typed on the second page is stored in encrypted
                    // form, never as entered.
                    search.Cryptokey.Cryptokey = _passwordModel.Encrypt(second.Password.Password.Value, aesKey, aesIv);
                }
                search.PathOne = third.PathOne.Value;
                search.PathTwo = third.PathTwo.Value;
                search.PathThree = third.PathThree.Value;
                search.Name = third.Name.Value;
                search.Description = third.Description.Value;
                selectedList.Add(search);
            }

            // Every existing entry whose MAC address matches a selected one is dropped, so a
            // re-imported device replaces its old entry rather than appearing twice. For example,
            // a config holding A, B and C with B selected keeps A and C, appends the new B, and
            // sorts to A, B, C.
            var mergedList = readJsonInfo.Search.FindAll(c => !selectedList.Exists(s => s.MacAddress == c.MacAddress));
            mergedList.AddRange(selectedList);
            // string.CompareTo orders by the current culture's rules, not by raw character codes.
            mergedList.Sort((a, b) => a.MacAddress.CompareTo(b.MacAddress));
            // Only Search is filled on the new AsJsonInfo; the config read above is passed
            // alongside it.
            _jsonModel.WriteConfigFile(readJsonInfo, new AsJsonInfo { Search = mergedList });
        }

        /// <summary>
        /// Scans the second page in order and returns the first row whose address matches, or null
        /// when none does.
        /// </summary>
        private ImportListSecondInfo SecondInfo(string ipAddress)
        {
            foreach (var second in _importListSecondModel.ImportListSecondData())
            {
                if (second.IpAddress.Value == ipAddress) return second;
            }
            return null;
        }

        /// <summary>
        /// When the file entry marks its username as default, the password model's username is
        /// used; otherwise the entry's own username.
        /// </summary>
        private string Username(string ipAddress)
        {
            var data = _importListSecondModel.ImportEntry(ipAddress);
            return data.Username.IsDefault == true ? _passwordModel.Username() : data.Username.Username;
        }

        /// <summary>
        /// A ticked password box on the second page means the admin cryptokey is sent; otherwise
        /// the password typed for this device. The row must exist, since its Password is read
        /// without a check.
        /// </summary>
        private string Password(string ipAddress)
        {
            var second = SecondInfo(ipAddress);
            return second.Password.IsSelected.Value ? _passwordModel.Cryptokey() : second.Password.Password.Value;
        }

        /// <summary>
        /// Captures the row in the callback, so each answer updates the row it belongs to even
        /// though answers from many devices are pending at once.
        /// </summary>
        private void TrySet(AsCgiManagerSet cgiSet, string reqCmd, string setValue, ImportListThirdInfo third)
        {
            cgiSet.Set(reqCmd, setValue, (HttpStatusCode statusCode) =>
            {
                ResponceForSet(statusCode, third);
            });
        }

        /// <summary>
        /// Only the first failure per device sets its status; every answer counts toward the end.
        /// </summary>
        private void ResponceForSet(HttpStatusCode statusCode, ImportListThirdInfo third)
        {
            bool isFinish;
            lock (_lockFinishImport)
            {
                // OK answers never touch the row. The first non-OK answer maps RequestTimeout to
                // the not-accessible text and any other code to the error-response text, then
                // clears IsSuccess, which makes IsSuccess() report false afterwards.
                if (third.IsSuccess.Value && statusCode != HttpStatusCode.OK)
                {
                    third.Status.Value = statusCode == HttpStatusCode.RequestTimeout ?
                        KMessage_IpAddressIsnotAccessible : KMessage_ErrorResponse;
                    third.IsSuccess.Value = false;
                }

                // The guard keeps the count from going below zero. For example, with 2 sent rows
                // the count starts at 10, and only the tenth answer sees it reach zero and sets
                // isFinish.
                if (_finishCount > 0) { _finishCount--; }
                isFinish = _finishCount == 0;
            }
            // IsFinishImport is set after the lock is released, so code reacting to it never runs
            // while _lockFinishImport is held.
            if (isFinish)
            {
                IsFinishImport.Value = true;
            }
        }
    }
}
