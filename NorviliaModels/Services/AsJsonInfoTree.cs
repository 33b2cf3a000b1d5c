/*
 * One node of the grouping tree that AsJsonService builds from search entries: a name, the
 * positions of the entries that sit directly on this node, and child nodes. The copy constructor
 * and Update put both lists into new List instances but reuse the same child node objects.
 */
using System.Collections.Generic;

// - - - - - - - - - - - - - - - - - - - -

using Newtonsoft.Json;

// - - - - - - - - - - - - - - - - - - - -

namespace Norvilia.Services
{
  public class AsJsonInfoTree
  {
    public string Name { get; set; }
    /// <summary>
    /// Positions in the Search list that was passed to WriteConfigFile, taken before sorting.
    /// </summary>
    public List<int> SearchInfoIdx { get; set; }
    public List<AsJsonInfoTree> Child { get; set; }

    public AsJsonInfoTree()
    {
    }
    public AsJsonInfoTree(AsJsonInfoTree src)
    {
      Name = src.Name;
      SearchInfoIdx = src.SearchInfoIdx != null ? new List<int>(src.SearchInfoIdx) : null;
      Child = src.Child != null ? new List<AsJsonInfoTree>(src.Child) : null;
    }

    public static AsJsonInfoTree Update(AsJsonInfoTree src, AsJsonInfoTree updateInfo)
    {
      var result = new AsJsonInfoTree(src);

      if (updateInfo.Name != null)
      {
        result.Name = updateInfo.Name;
      }
      if (updateInfo.SearchInfoIdx != null)
      {
        result.SearchInfoIdx = new List<int>(updateInfo.SearchInfoIdx);
      }
      if (updateInfo.Child != null)
      {
        result.Child = new List<AsJsonInfoTree>(updateInfo.Child);
      }

      return result;
    }
  }
}
