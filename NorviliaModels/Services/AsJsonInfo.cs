/*
 * Top-level configuration record serialized with Json.NET: a fixed Name, the Version and Admin
 * strings, the search entries and the tree that groups them.
 */
using System.Collections.Generic;

// - - - - - - - - - - - - - - - - - - - -

using Newtonsoft.Json;

// - - - - - - - - - - - - - - - - - - - -

namespace Norvilia.Services
{
  public class AsJsonInfo
  {
    public string Name { get; } = KName;
    public string Version { get; set; }
    public string Admin { get; set; }

    public List<AsJsonInfoSearch> Search;
    public List<AsJsonInfoTree> Tree;

    public static readonly string KName = "Microphone Array System Manager";
    public static readonly string KVersion = "1.0";

    public AsJsonInfo()
    {
    }
    /// <summary>
    /// The lists are new List instances holding the same element objects, so editing an entry
    /// through the copy also edits it in src.
    /// </summary>
    public AsJsonInfo(AsJsonInfo src)
    {
      Version = src.Version;
      Admin = src.Admin;

      Search = src.Search != null ? new List<AsJsonInfoSearch>(src.Search) : null;
      Tree = src.Tree != null ? new List<AsJsonInfoTree>(src.Tree) : null;
    }

    /// <summary>
    /// A null field in updateInfo keeps src's value, and a non-null list replaces the old one
    /// whole, so an update with 2 search entries over a source with 5 leaves 2.
    /// </summary>
    public static AsJsonInfo Update(AsJsonInfo src, AsJsonInfo updateInfo)
    {
      var result = new AsJsonInfo(src);

      if (updateInfo.Version != null)
      {
        result.Version = updateInfo.Version;
      }
      if (updateInfo.Admin != null)
      {
        result.Admin = updateInfo.Admin;
      }

      if (updateInfo.Search != null)
      {
        result.Search = new List<AsJsonInfoSearch>(updateInfo.Search);
      }
      if (updateInfo.Tree != null)
      {
        result.Tree = new List<AsJsonInfoTree>(updateInfo.Tree);
      }

      return result;
    }
  }
}
