/*
 * Credential part of a search entry: a nullable SameAsAdmin flag and a string stored under the
 * JSON key "Password".
 */
using Newtonsoft.Json;

// - - - - - - - - - - - - - - - - - - - -

namespace Norvilia.Services
{
  public class AsJsonInfoSearchCryptokey
  {
    public bool? SameAsAdmin { get; set; }
    [JsonProperty("Password")]
    public string Cryptokey { get; set; }

    public AsJsonInfoSearchCryptokey()
    {
    }
    public AsJsonInfoSearchCryptokey(AsJsonInfoSearchCryptokey src)
    {
      SameAsAdmin = src.SameAsAdmin;
      Cryptokey = src.Cryptokey;
    }

    public static AsJsonInfoSearchCryptokey Update(AsJsonInfoSearchCryptokey src, AsJsonInfoSearchCryptokey updateInfo)
    {
      var result = new AsJsonInfoSearchCryptokey(src);

      // false counts as a value here, so an update can turn the flag off; only null leaves src's
      // flag in place.
      if (updateInfo.SameAsAdmin.HasValue)
      {
        result.SameAsAdmin = updateInfo.SameAsAdmin;
      }
      if (updateInfo.Cryptokey != null)
      {
        result.Cryptokey = updateInfo.Cryptokey;
      }

      return result;
    }
  }
}
