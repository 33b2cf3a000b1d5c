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
        /// コンストラクタ
        /// </summary>
        public ImportListThirdModel()
        {
            // Built once per model and never replaced, so every caller gets this same instance.
            // Rows keep the order they are added here, because ReactiveCollection keeps insertion
            // order, so this sequence is the order the screen lists them in.
            _importThirdData = new ReactiveCollection<ImportListThirdInfo>();

            // The table holds 25 rows. Only the first two start with IsSelected true and every
            // later row starts false, so a new model reports two selected rows out of 25.
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                // Values go through each reactive property's Value setter, which raises change
                // notifications for anything bound to that property.
                s.IsSelected.Value = true;
                s.ModelName.Value = @"MAS-A100";
                // Every row has the same address text, whose last part is letters rather than
                // digits, so IPAddress.Parse rejects it. Any code that needs a real address from a
                // row cannot read it from this field as it stands.
                s.IpAddress.Value = @"192.168.111.XXX";
                // All rows share the location path Building B, then 2F, with PathThree assigned
                // the same value on each row, so every row lands in the same place in the location
                // path.
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                // Name and Description hold the same text on every row, so changing one in this
                // table without the other makes that row differ from all the rest.
                s.Name.Value = @"2A-Mic-1L";
                s.Description.Value = @"2A-Mic-1L";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                // This row differs from the first only in Name and Description. Each selected row
                // can be told apart only by those two fields.
                s.IsSelected.Value = true;
                s.ModelName.Value = @"MAS-A100";
                s.IpAddress.Value = @"192.168.111.XXX";
                s.PathOne.Value = @"Building B";
                s.PathTwo.Value = @"2F";
                s.PathThree.Value = "";
                s.Name.Value = @"2A-Mic-1C";
                s.Description.Value = @"2A-Mic-1C";
            }));
            _importThirdData.Add(new ImportListThirdInfo(s =>
            {
                // From this row on, rows start unselected, so code that imports only selected rows
                // takes just the first two unless the user changes the selection.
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
                // This is the last row with a name of its own. Rows one to four are 2A-Mic-1L,
                // 2A-Mic-1C, 2A-Mic-1R and 2A-Mic-2L.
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
                // This row and all 20 after it repeat the first row's name and description,
                // 2A-Mic-1L, so 22 of the 25 rows share one name. Name does not identify a row,
                // and any lookup or de-duplication keyed on it collapses these rows together.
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
            // Hands back the field itself, not a copy, so adding, removing or editing rows through
            // the result changes what every other caller of this method sees.
            return _importThirdData;
        }
    }
}
