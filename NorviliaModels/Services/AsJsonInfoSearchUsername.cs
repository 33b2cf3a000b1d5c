/*
 * Username part of a search entry, pairing a nullable IsDefault flag with a name string. Update
 * copies src and then takes IsDefault only when it has a value and Username only when it is
 * non-null, so an update can never clear either one.
 */
namespace Norvilia.Services
{
  public class AsJsonInfoSearchUsername
  {
    public bool? IsDefault { get; set; }
    public string Username { get; set; }

    public AsJsonInfoSearchUsername()
    {
    }
    public AsJsonInfoSearchUsername(AsJsonInfoSearchUsername src)
    {
      IsDefault = src.IsDefault;
      Username = src.Username;
    }

    public static AsJsonInfoSearchUsername Update(AsJsonInfoSearchUsername src, AsJsonInfoSearchUsername updateInfo)
    {
      var result = new AsJsonInfoSearchUsername(src);

      if (updateInfo.IsDefault.HasValue)
      {
        result.IsDefault = updateInfo.IsDefault;
      }
      if (updateInfo.Username != null)
      {
        result.Username = updateInfo.Username;
      }

      return result;
    }
  }
}
