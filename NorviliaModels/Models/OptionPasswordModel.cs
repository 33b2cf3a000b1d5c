/*
 * Changes the admin password in the stored config. It reads the config, builds a copy whose admin
 * entry is a bcrypt hash of the new password, and moves each per-search crypto key not flagged as
 * same-as-admin from a key derived from the current password to one derived from the new password.
 * It then writes the copy back.
 */
using Norvilia.Services;

namespace Norvilia.Models
{
    public class OptionPasswordModel
    {
        readonly CommonJsonModel _jsonModel;
        readonly CommonPasswordModel _passwordModel;
        readonly CommonBCryptModel _bcryptModel;

        public OptionPasswordModel(
            CommonJsonModel jsonModel,
            CommonPasswordModel passwordModel,
            CommonBCryptModel bcryptModel
        )
        {
            _jsonModel = jsonModel;
            _passwordModel = passwordModel;
            _bcryptModel = bcryptModel;
        }

        public void UpdateConfig(string currentPassword, string newPassword)
        {
            // If reading returns null, nothing is converted or written.
            var srcJsonInfo = _jsonModel.ReadConfigFile(null);
            if (srcJsonInfo == null)
            {
                return;
            }

            var newJsonInfo = Convert(srcJsonInfo, currentPassword, newPassword);
            _jsonModel.WriteConfigFile(srcJsonInfo, newJsonInfo);
        }

        AsJsonInfo Convert(AsJsonInfo srcJsonInfo, string currentPassword, string newPassword)
        {
            var dstJsonInfo = new AsJsonInfo(srcJsonInfo);
            dstJsonInfo.Admin = _bcryptModel.GenHash(newPassword);

            // Key and IV pairs are derived once, before the loop, so every search entry is
            // decrypted and encrypted with the same pair.
            byte[] currentKey = null, currentIV = null;
            _passwordModel.GenKeyFromPassword(currentPassword, out currentKey, out currentIV);
            byte[] newKey = null, newIV = null;
            _passwordModel.GenKeyFromPassword(newPassword, out newKey, out newIV);

            foreach (var srcSearch in srcJsonInfo.Search)
            {
                AsJsonInfoSearch dstSearch = null;
                // The copy's entry is found by MacAddress. If addresses repeat, the first match
                // wins, and a source entry with no match is skipped.
                foreach (var search in dstJsonInfo.Search)
                {
                    if (srcSearch.MacAddress == search.MacAddress)
                    {
                        dstSearch = search;
                        break;
                    }
                }
                if (dstSearch == null)
                {
                    continue;
                }

                // Entries flagged same-as-admin keep their stored value unchanged.
                if (srcSearch.Cryptokey.SameAsAdmin == false)
                {
                    var cryptokey = _passwordModel.Decrypt(srcSearch.Cryptokey.Cryptokey, currentKey, currentIV);
                    dstSearch.Cryptokey.Cryptokey = _passwordModel.Encrypt(cryptokey, newKey, newIV);
                }
            }

            return dstJsonInfo;
        }
    }
}
