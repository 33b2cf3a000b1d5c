/*
 * Keeps the list of export rows that a view binds to, and writes the chosen ones to a JSON file.
 * The constructor seeds twenty fixed rows. GenList replaces them with configuration entries that
 * match a three-level path, and ClearList empties them. Export re-reads the configuration through
 * the shared CommonJsonModel and copies out the entries whose IP address matches a selected row.
 * All three methods change or read the one collection that ExportData hands out, so a view bound
 * to it sees every Clear and Add.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Norvilia.Services;
using Reactive.Bindings;


namespace Norvilia.Models
{
    public class ExportModel
    {
        /// <summary>
        /// The single collection instance for the model's whole life. It is never reassigned, only
        /// cleared and refilled, so a reference taken from ExportData stays valid after GenList or
        /// ClearList.
        /// </summary>
        private readonly ReactiveCollection<ExportInfo> _exportData;
        /// <summary>
        /// Read afresh by GenList and by Export on every call. Neither method caches the parsed
        /// configuration.
        /// </summary>
        private readonly CommonJsonModel _jsonModel;


        /// <summary>
        /// Seeds twenty rows so the list has content before any GenList call. All of them share the
        /// same IP address text and the first two path levels, and every one has an empty third
        /// path.
        /// </summary>
        public ExportModel(CommonJsonModel jsonModel)
        {
            _jsonModel = jsonModel;
            // The collection initializer calls Add for each row in order. Each ExportInfo's
            // callback has already run by the time the row is added.
            _exportData = new ReactiveCollection<ExportInfo>
            {
                new ExportInfo(s =>
                {
                    // Only this row and the next start selected. An Export called before any user
                    // change would therefore include only entries matching their IP address.
                    s.IsSelected.Value = true;
                    s.Name.Signal.Value = "G";
                    s.Name.Name.Value = "MMMMMMMMMMMMMMMM";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "MMMMMMMMMMMMMMMM";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = true;
                    s.Name.Signal.Value = "R";
                    s.Name.Name.Value = "WWWWWWWWWWWWWWWW";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "WWWWWWWWWWWWWWWW";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    // This row and every one after it start unselected.
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "G";
                    s.Name.Name.Value = "1A Mic - 2r";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "1A-Line2_Right";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "Y";
                    s.Name.Name.Value = "1A Mic - 2c";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "1A-Line2_Center";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "R";
                    s.Name.Name.Value = "1A Mic - 2l";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "1A-Line2_Left";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "G";
                    s.Name.Name.Value = "1A Mic - 1r";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "1A-Line1_Right";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "R";
                    s.Name.Name.Value = "1A Mic - 1l";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description06";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "G";
                    s.Name.Name.Value = "1A Mic - 2r";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description07";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "Y";
                    s.Name.Name.Value = "1A Mic - 2c";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description08";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "R";
                    s.Name.Name.Value = "1A Mic - 2l";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description09";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "G";
                    s.Name.Name.Value = "1A Mic - 1r";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description10";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "R";
                    s.Name.Name.Value = "1A Mic - 1l";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description11";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "G";
                    s.Name.Name.Value = "1A Mic - 2r";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description12";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "Y";
                    s.Name.Name.Value = "1A Mic - 2c";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description13";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "R";
                    s.Name.Name.Value = "1A Mic - 2l";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description14";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "G";
                    s.Name.Name.Value = "1A Mic - 1r";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description15";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "R";
                    s.Name.Name.Value = "1A Mic - 1l";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description16";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "G";
                    s.Name.Name.Value = "1A Mic - 2r";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description17";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "Y";
                    s.Name.Name.Value = "1A Mic - 2c";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description18";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),

                new ExportInfo(s =>
                {
                    s.IsSelected.Value = false;
                    s.Name.Signal.Value = "R";
                    s.Name.Name.Value = "1A Mic - 2l";
                    s.Name.IpAddress.Value = "192.168.111.XXX";
                    s.Description.Value = "Description19";
                    s.PathOne.Value = "Building B";
                    s.PathTwo.Value = "2F";
                    s.PathThree.Value = "";
                }),
            };
        }


        /// <summary>
        /// Returns the live collection, not a copy. Callers that bind to it or change it affect
        /// what Export later reads.
        /// </summary>
        public ReactiveCollection<ExportInfo> ExportData()
        {
            return _exportData;
        }

        /// <summary>
        /// Replaces the rows with the configuration entries whose three paths match, none selected.
        /// </summary>
        public void GenList(string pathOne, string pathTwo, string pathThree)
        {
            // Clearing happens before the configuration is read. If the read returns null, the
            // list is left empty rather than holding the previous rows.
            _exportData.Clear();

            // Each call reads the configuration again, so entries changed since the last call are
            // picked up.
            var jsonInfo = _jsonModel.ReadConfigFile(null);
            if (jsonInfo == null) return;

            // The rows keep the order of the configuration's Search list.
            foreach (var data in jsonInfo.Search)
            {
                // String != is an ordinal, case-sensitive comparison. An entry is kept only when
                // all three levels match exactly, so "2f" does not match "2F", and a null argument
                // matches only a null field. For example, GenList("Building B", "2F", "") keeps an
                // entry with PathOne "Building B", PathTwo "2F" and PathThree "", and skips one
                // whose PathThree is "Room 1".
                if (pathOne != data.PathOne)     continue;
                if (pathTwo != data.PathTwo)     continue;
                if (pathThree != data.PathThree) continue;
                _exportData.Add(new ExportInfo(s =>
                {
                    // Signal is not assigned here, so rows built by GenList keep the empty string
                    // from the property initializer.
                    s.IsSelected.Value = false;
                    s.Name.Name.Value = data.Name;
                    s.Name.IpAddress.Value = data.IpAddress;
                    s.Description.Value = data.Description;
                    s.PathOne.Value = data.PathOne;
                    s.PathTwo.Value = data.PathTwo;
                    s.PathThree.Value = data.PathThree;
                }));
            }
        }

        /// <summary>
        /// Empties the shared collection without reading the configuration. A later Export with an
        /// empty list writes a file whose Search list is empty.
        /// </summary>
        public void ClearList()
        {
            _exportData.Clear();
        }

        /// <summary>
        /// Writes the configuration entries of the selected rows (matched by IP address) to the
        /// file, in the config file's own JSON format, without the admin hash.
        /// </summary>
        public void Export(string fileName)
        {
            // If the configuration cannot be read as non-null, the method returns before
            // File.WriteAllText, so no file is created or overwritten.
            var jsonInfo = _jsonModel.ReadConfigFile(null);
            if (jsonInfo == null) return;

            // The version comes from the AsJsonInfo.KVersion constant, not from the file that was
            // read. Tree is written as an empty list, so only Search entries carry over.
            var exportInfo = new AsJsonInfo
            {
                Version = AsJsonInfo.KVersion,
                Search = new List<AsJsonInfoSearch>(),
                Tree = new List<AsJsonInfoTree>(),
            };
            // Rows are visited in list order, so the output groups entries by the order of the
            // selected rows.
            foreach (var row in _exportData)
            {
                if (!row.IsSelected.Value) continue;
                // Matching is by IP address alone, not by name or path. Every configuration entry
                // with that address is copied, even if several share it. Two selected rows with
                // the same address add the same entries twice; the seeded rows all share one
                // address. A selected row whose address matches nothing adds nothing.
                exportInfo.Search.AddRange(jsonInfo.Search.FindAll(s => s.IpAddress == row.Name.IpAddress.Value));
            }

            // WriteAllText creates the file or replaces an existing one. Exceptions from an
            // invalid path or a denied write are not caught here and reach the caller.
            File.WriteAllText(fileName, JsonConvert.SerializeObject(exportInfo, Formatting.Indented));
        }
    }
}
