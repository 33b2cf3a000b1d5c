/*
 * Holds the rows of a network settings list as reactive values, so a view bound to them sees each
 * change as it happens. SettingListNetworkModel owns one ReactiveCollection of
 * SettingListNetworkInfo rows and fills it with 23 fixed rows when constructed. Its
 * SettingListNetworkData method hands out that same collection instance, not a copy.
 * SettingNetworkGenListModel receives that model through its constructor and changes the
 * collection in place: GenList clears it, reads the configuration through CommonJsonModel and adds
 * one row per matching entry, while ClearList only empties it. After either call, the seeded rows
 * are gone for every holder of the collection.
 */
using System;
using Reactive.Bindings;
using Norvilia.Services;

namespace Norvilia.Models
{
    /// <summary>
    /// Display fields for a row's name column. All three start as empty strings rather than null,
    /// so a binding reads an empty string until a caller assigns a value.
    /// </summary>
    public class SettingListNetworkInfoName
    {
        public ReactiveProperty<string> Signal { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> Name { get; set; } = new ReactiveProperty<string>("");
        /// <summary>
        /// This address is separate from the row's own IpAddress property; GenList writes the same
        /// value into both, but nothing keeps them in step afterwards.
        /// </summary>
        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");
    }
    public class SettingListNetworkInfoSetup
    {
        /// <summary>
        /// Unlike the other string properties here, Url is created without an initial value, so it
        /// holds null until assigned. Each seeded row sets it, and GenList sets it for every row it
        /// adds.
        /// </summary>
        public ReactiveProperty<string> Url { get; set; } = new ReactiveProperty<string>();
    }
    /// <summary>
    /// One row of the network list: the name column, the setup link, the address settings, and the
    /// DNS and NTP settings, each with a flag for its automatic mode. Every property is created by
    /// its initializer, so none is null when the constructor's callback runs.
    /// </summary>
    public class SettingListNetworkInfo
    {
        /// <summary>
        /// Name and Setup are created inline, so a row never has null sub-objects unless a caller
        /// replaces them through the public setters.
        /// </summary>
        public SettingListNetworkInfoName Name { get; set; } = new SettingListNetworkInfoName();
        public SettingListNetworkInfoSetup Setup { get; set; } = new SettingListNetworkInfoSetup();
        /// <summary>
        /// The three boolean flags default to false. Rows added by GenList keep these defaults,
        /// because GenList never assigns them.
        /// </summary>
        public ReactiveProperty<bool> IsDHCP { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<string> IpAddress { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> SubnetMask { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> Gateway { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<bool> IsDnsAuto { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<string> PrimaryDNS { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<string> SecondaryDNS { get; set; } = new ReactiveProperty<string>("");
        public ReactiveProperty<bool> IsNtpAuto { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<string> NtpServer { get; set; } = new ReactiveProperty<string>("");

        /// <summary>
        /// Field initializers run before this body, so the callback receives a fully built object
        /// and only has to set .Value on properties that already exist. A null callback makes this
        /// constructor throw NullReferenceException.
        /// </summary>
        public SettingListNetworkInfo(Action<SettingListNetworkInfo> callback) => callback(this);
    }
    /// <summary>
    /// Owns the single list collection. It offers a way to reach the collection but none to replace
    /// it, so every change happens in place.
    /// </summary>
    public class SettingListNetworkModel
    {
        /// <summary>
        /// Because the field is readonly, the reference never changes, and every holder obtained
        /// through SettingListNetworkData keeps observing the same list even after it is cleared
        /// and refilled.
        /// </summary>
        private readonly ReactiveCollection<SettingListNetworkInfo> _settingNetworkData;

        /// <summary>
        /// Adds 23 rows in a fixed order, each built by passing a lambda that sets its values. All
        /// rows share the same address, mask, gateway, DNS and NTP strings; they differ only in
        /// signal letter, name, URL and the three automatic flags.
        /// </summary>
        public SettingListNetworkModel()
        {
            _settingNetworkData = new ReactiveCollection<SettingListNetworkInfo>();
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                // Signal letters repeat in the cycle G, R, Y. Row n gets G when n mod 3 is 1, R
                // when it is 2 and Y when it is 0; for example, row 23 gives 23 mod 3 = 2, so R.
                s.Name.Signal.Value = "G";
                s.Name.Name.Value = "MMMMMMMMMMMMMMMM";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                // The first two rows have DHCP, automatic DNS and automatic NTP all turned on. The
                // address, DNS and NTP strings are still assigned, so those values are present
                // even while the flags are true.
                s.IsDHCP.Value = true;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";
                
                s.IsDnsAuto.Value = true;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = true;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "R";
                s.Name.Name.Value = "WWWWWWWWWWWWWWWW";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.google.com/?hl=ja";

                s.IsDHCP.Value = true;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = true;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = true;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "Y";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.sony.jp/" ;

                // From the third row onward DHCP is off. The third row keeps automatic DNS and
                // automatic NTP on.
                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";
                
                s.IsDnsAuto.Value = true;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = true;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "G";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";
                
                // The fourth row turns automatic DNS off while NTP stays automatic.
                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = true;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "R";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                // From the fifth row to the last, all three flags are false and the name and URL
                // are the same. So each of these rows differs from its neighbours only by its
                // signal letter.
                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "Y";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "G";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "R";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "Y";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "G";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "R";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "Y";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "G";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "R";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "Y";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "G";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "R";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "Y";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "G";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "R";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "Y";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "G";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
            // This is the last of the 23 seeded rows. The first call to GenList or ClearList
            // discards all of them.
            _settingNetworkData.Add(new SettingListNetworkInfo(s =>
            {
                s.Name.Signal.Value = "R";
                s.Name.Name.Value = "1A Mic - 2r";
                s.Name.IpAddress.Value = "192.168.111.XXX";
                s.Setup.Url.Value = "https://www.yahoo.co.jp/";

                s.IsDHCP.Value = false;

                s.IpAddress.Value = "192.168.111.XXX";
                s.SubnetMask.Value = "255.255.255.0";
                s.Gateway.Value = "192.168.111.XXX";

                s.IsDnsAuto.Value = false;

                s.PrimaryDNS.Value = "192.168.111.XXX";
                s.SecondaryDNS.Value = "192.168.111.XXX";

                s.IsNtpAuto.Value = false;
                s.NtpServer.Value = "192.168.111.XXX";
            }));
        }

        /// <summary>
        /// Returns the live collection, not a copy. Adding, removing or clearing through the result
        /// changes what every other caller and every binding sees.
        /// </summary>
        public ReactiveCollection<SettingListNetworkInfo> SettingListNetworkData()
        {
            return _settingNetworkData;
        }
    }

    /// <summary>
    /// Rebuilds the network list from the configuration entries whose three paths match, with the
    /// address, mask and gateway as the program stored them; the page reads nothing from the
    /// devices.
    /// </summary>
    public class SettingNetworkGenListModel
    {
        /// <summary>
        /// This model is the one whose collection GenList and ClearList change. Both dependencies
        /// are stored without null checks, so a null argument surfaces only when a method uses it.
        /// </summary>
        private readonly SettingListNetworkModel _settingNetworkModel;
        /// <summary>
        /// Used only for ReadConfigFile, which supplies the Search entries that GenList filters.
        /// </summary>
        private readonly CommonJsonModel         _jsonModel;

        public SettingNetworkGenListModel
        (
            SettingListNetworkModel settingNetworkModel,
            CommonJsonModel         jsonModel
        )
        {
            _settingNetworkModel = settingNetworkModel;
            _jsonModel           = jsonModel;
        }

        /// <summary>
        /// An entry becomes a row only when all three of its paths equal the arguments, and rows
        /// are added in the order the entries appear in Search. For example, called with A, B, C:
        /// an entry with paths A, B, D is skipped, and an entry with paths A, B, C adds one row.
        /// Two matching entries with the same name both produce rows, because nothing removes
        /// duplicates.
        /// </summary>
        public void GenList(string pathOne, string pathTwo, string pathThree)
        {
            var settingNetworkData = _settingNetworkModel.SettingListNetworkData();
            // Clearing happens before the configuration is read. So if ReadConfigFile returns
            // null, the method returns with an empty list instead of keeping the old or seeded
            // rows.
            settingNetworkData.Clear();

            var JsonInfo = _jsonModel.ReadConfigFile(null);
            if (JsonInfo == null) return;

            // Each Search entry is checked on its own. If Search has no entries, the list stays
            // empty after the Clear above.
            foreach (var data in JsonInfo.Search)
            {
                // The checks run in order and the first mismatch skips the entry, so PathTwo is
                // compared only when PathOne matches, and PathThree only when both earlier paths
                // match.
                if (pathOne != data.PathOne)     continue;
                if (pathTwo != data.PathTwo)     continue;
                if (pathThree != data.PathThree) continue;
                // Each match becomes a new row whose constructor callback copies the entry's
                // values. Signal, the three flags, and the DNS and NTP strings keep their
                // initializer defaults of empty string or false.
                settingNetworkData.Add(new SettingListNetworkInfo(
                    d =>
                    {
                        d.Name.Name.Value      = data.Name;
                        // The entry's address fills both the name column's address and the row's
                        // own IpAddress below.
                        d.Name.IpAddress.Value = data.IpAddress;
                        d.Setup.Url.Value      = "http://" + data.IpAddress + "/";
                        d.IpAddress.Value      = data.IpAddress;
                        d.SubnetMask.Value     = data.SubnetMask;
                        // The mask and gateway are copied exactly as they are stored in the
                        // configuration entry, with no parsing or checking.
                        d.Gateway.Value        = data.Gateway;
                    }
                ));
            }
        }

        /// <summary>
        /// Empties the shared collection without reading the configuration.
        /// </summary>
        public void ClearList()
        {
            // This also removes any seeded rows, for every holder of the collection.
            _settingNetworkModel.SettingListNetworkData().Clear();
        }
    }
}
