// - - - - - - - - - - - - - - - - - - - -

using Newtonsoft.Json;

// - - - - - - - - - - - - - - - - - - - -

namespace Norvilia.Services
{
  /// <summary>
  /// One search entry: network settings, two credential sub-objects, and three path levels that
  /// AsJsonService sorts and groups into the tree.
  /// </summary>
  public class AsJsonInfoSearch
  {
    public string ModelName { get; set; }
    public string MacAddress { get; set; }
    public string IpAddress { get; set; }
    public string SubnetMask { get; set; }
    public string Gateway { get; set; }

    public AsJsonInfoSearchUsername Username;
    /// <summary>
    /// The field is read and written under the JSON key "Password", so renaming the field leaves
    /// the file format unchanged.
    /// </summary>
    [JsonProperty("Password")]
    public AsJsonInfoSearchCryptokey Cryptokey;

    /// <summary>
    /// The tree builder reads PathTwo.Length and PathThree.Length, so these levels are expected as
    /// strings, with an empty string marking an unused level.
    /// </summary>
    public string PathOne { get; set; }
    public string PathTwo { get; set; }
    public string PathThree { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }

    public AsJsonInfoSearch()
    {
    }
    /// <summary>
    /// Username and Cryptokey are rebuilt through their own copy constructors, so the copy shares
    /// no credential object with src.
    /// </summary>
    public AsJsonInfoSearch(AsJsonInfoSearch src)
    {
      ModelName = src.ModelName;
      MacAddress = src.MacAddress;
      IpAddress = src.IpAddress;
      SubnetMask = src.SubnetMask;
      Gateway = src.Gateway;
      Username = src.Username != null ? new AsJsonInfoSearchUsername(src.Username) : null;
      Cryptokey = src.Cryptokey != null ? new AsJsonInfoSearchCryptokey(src.Cryptokey) : null;
      PathOne = src.PathOne;
      PathTwo = src.PathTwo;
      PathThree = src.PathThree;
      Name = src.Name;
      Description = src.Description;
    }

    /// <summary>
    /// A null field in updateInfo keeps src's value. Username and Cryptokey are replaced whole, not
    /// merged through their own Update methods: src Username {IsDefault=true, Username="x"} updated
    /// with {IsDefault=false, Username=null} yields a Username of null.
    /// </summary>
    public static AsJsonInfoSearch Update(AsJsonInfoSearch src, AsJsonInfoSearch updateInfo)
    {
      var result = new AsJsonInfoSearch(src);

      if (updateInfo.ModelName != null)
      {
        result.ModelName = updateInfo.ModelName;
      }
      if (updateInfo.MacAddress != null)
      {
        result.MacAddress = updateInfo.MacAddress;
      }
      if (updateInfo.IpAddress != null)
      {
        result.IpAddress = updateInfo.IpAddress;
      }
      if (updateInfo.SubnetMask != null)
      {
        result.SubnetMask = updateInfo.SubnetMask;
      }
      if (updateInfo.Gateway != null)
      {
        result.Gateway = updateInfo.Gateway;
      }

      if (updateInfo.Username != null)
      {
        result.Username = new AsJsonInfoSearchUsername(updateInfo.Username);
      }
      if (updateInfo.Cryptokey != null)
      {
        result.Cryptokey = new AsJsonInfoSearchCryptokey(updateInfo.Cryptokey);
      }

      if (updateInfo.PathOne != null)
      {
        result.PathOne = updateInfo.PathOne;
      }
      if (updateInfo.PathTwo != null)
      {
        result.PathTwo = updateInfo.PathTwo;
      }
      if (updateInfo.PathThree != null)
      {
        result.PathThree = updateInfo.PathThree;
      }
      if (updateInfo.Name != null)
      {
        result.Name = updateInfo.Name;
      }
      if (updateInfo.Description != null)
      {
        result.Description = updateInfo.Description;
      }

      return result;
    }
  }
}
