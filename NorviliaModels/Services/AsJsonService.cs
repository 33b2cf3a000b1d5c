/*
 * Loads and saves the configuration as indented JSON in a fixed folder under the user profile,
 * using Json.NET. Read failures are reported through a per-call callback or, when none is given,
 * the one passed to the constructor. WriteConfigFile stamps the current version, rebuilds the tree
 * from the update's search list, merges the update over the previously read data with
 * AsJsonInfo.Update, and overwrites the file. The tree builder sorts entries by PathOne, PathTwo
 * and PathThree, then walks the sorted array once, turning runs of equal values into nodes three
 * levels deep.
 */
using System;
using System.Collections.Generic;
using System.IO;

// - - - - - - - - - - - - - - - - - - - -

using Newtonsoft.Json;

// - - - - - - - - - - - - - - - - - - - -

namespace Norvilia.Services
{
  public class AsJsonService
  {
    /// <summary>
    /// CallbackOnRead invokes this without a null check, so a read failure with no per-call
    /// callback needs it to be set.
    /// </summary>
    private Action _callbackDefault;

    /// <summary>
    /// The lock is per instance and covers only opening, reading and writing the stream; JSON
    /// conversion happens outside it.
    /// </summary>
    protected readonly object _lockStreamReaderWriter = new object();
    private readonly string KConfigDirPart = "AppData\\Local\\Sony\\MasManager\\Config";
    private readonly string KConfigFname = "MasManager.config";

    /// <summary>
    /// Pairs an entry with its position in the caller's list, so the sort can reorder entries while
    /// SearchInfoIdx still records where each one came from.
    /// </summary>
    public class SearchPlusInfo
    {
      public AsJsonInfoSearch search;
      public int index;
    }

    public AsJsonService(Action callbackDefault)
    {
      _callbackDefault = callbackDefault;
    }

    #region Public Interface

    /// <summary>
    /// Checks only that the file exists; it does not check the contents.
    /// </summary>
    public bool HasConfigFile()
    {
      var config = ConfigFilename();
      if (!File.Exists(config))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns true only when the file exists, parses, and has a Version not above KVersion. A
    /// parse failure also fires the read callback through ReadConfigFile.
    /// </summary>
    public bool HasConfigFileEx(Action callbackException = null)
    {
      var config = ConfigFilename();
      if (!File.Exists(config))
      {
        return false;
      }

      var info = ReadConfigFile(callbackException);
      if (info == null)
      {
        return false;
      }

      // String comparison, not numeric: "1.10" compares below "1.9". A missing Version compares
      // as older.
      if (string.Compare(info.Version, AsJsonInfo.KVersion) > 0)
      {
        // Once the file is deleted, HasConfigFile also reports false.
        File.Delete(config);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns null both when the file is missing and when the JSON does not parse, and fires the
    /// callback in both cases.
    /// </summary>
    public AsJsonInfo ReadConfigFile(Action callbackException = null)
    {
      var config = ConfigFilename();
      if (!File.Exists(config))
      {
        CallbackOnRead(callbackException);
        return null;
      }

      string dataJson = null;
      lock (_lockStreamReaderWriter)
      {
        var rd = new StreamReader(config);

        dataJson = rd.ReadToEnd();

        rd.Close();
      }

      AsJsonInfo info = null;
      try
      {
        // Only conversion errors are caught here; an exception from opening or reading the file
        // above goes to the caller.
        info = JsonConvert.DeserializeObject<AsJsonInfo>(dataJson);
      }
      catch (Exception)
      {
        CallbackOnRead(callbackException);
      }

      return info;
    }

    /// <summary>
    /// Creates the folder first, then writes writeData as given, with no version stamp and no tree
    /// rebuild. Any existing file is overwritten.
    /// </summary>
    public void FirstWriteConfigFile(AsJsonInfo writeData)
    {
      CreateConfigDir();

      string data = JsonConvert.SerializeObject(writeData, Formatting.Indented);
      lock (_lockStreamReaderWriter)
      {
        var wt = new StreamWriter(ConfigFilename());

        wt.WriteLine(data);

        wt.Close();
      }
    }

    /// <summary>
    /// Mutates updateData by setting its Version and Tree, so the caller sees both changes.
    /// readData must be non-null because the AsJsonInfo copy constructor reads it. The folder is
    /// not created here.
    /// </summary>
    public void WriteConfigFile(AsJsonInfo readData, AsJsonInfo updateData)
    {
      updateData.Version = AsJsonInfo.KVersion;
      List<AsJsonInfoTree> tree = null;
      if (updateData.Search != null)
      {
        tree = GenTreeList(updateData.Search);
      }
      // When Search is null, Tree is null as well, so Update keeps readData's Search and Tree
      // together.
      updateData.Tree = tree;

      string data = JsonConvert.SerializeObject(AsJsonInfo.Update(readData, updateData), Formatting.Indented);
      lock (_lockStreamReaderWriter)
      {
        var wt = new StreamWriter(ConfigFilename());

        wt.WriteLine(data);

        wt.Close();
      }
    }

    #endregion

    #region Private Data

    /*
     *      Folder 
     *          String GetFolderPath(Environment.SpecialFolder.UserProfile) 
     * + "\AppData\Local\Sony\MasManager\Config => ConfigDir()
     *          "MasManager.config" => ConfigFilename()
     */

    public string ConfigDir()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\" + KConfigDirPart;
    }

    private string ConfigFilename()
    {
      return ConfigDir() + "\\" + KConfigFname;
    }

    private void CreateConfigDir()
    {
      // Creates any missing parent folders, and does nothing if the folder already exists.
      Directory.CreateDirectory(ConfigDir());
    }

    #endregion

    #region treeList

    /// <summary>
    /// Each entry gets its position before sorting. For example, entries [X, Y, Z] get indices 0, 1
    /// and 2, and these numbers end up in the nodes' SearchInfoIdx.
    /// </summary>
    private List<AsJsonInfoTree> GenTreeList(List<AsJsonInfoSearch> searchList)
    {
      /* Preprocessing */
      
      var plusList = new List<SearchPlusInfo>();
      int i = 0;
      foreach (var search in searchList)
      {
        var plus = new SearchPlusInfo { search = search, index = i };
        plusList.Add(plus);
        i++;
      }

      return GenTreeListMain(plusList);
    }

    private List<AsJsonInfoTree> GenTreeListMain(List<SearchPlusInfo> plusList)
    {
      var workAry = plusList.ToArray();
      // Array.Sort is not stable, so entries with identical paths may come out in any order. The
      // order of numbers within a SearchInfoIdx is therefore not guaranteed.
      Array.Sort(workAry, CmpByPath);
      var treeList = new List<AsJsonInfoTree>();
      int index = 0;
      // Each call consumes one whole PathOne run and moves index to the next run, so the loop ends
      // after one call per distinct PathOne.
      while(index < workAry.Length)
      {
        AddTreeListFromPathOne(workAry, ref index, treeList);
      }

      return treeList;
    }

    /// <summary>
    /// Null compares below any string and the empty string below any non-empty one. Within a
    /// PathOne run, entries with an empty PathTwo therefore come first, and the builders below rely
    /// on this.
    /// </summary>
    private static int CmpByPath(SearchPlusInfo a, SearchPlusInfo b)
    {
      int ret = string.Compare(a.search.PathOne, b.search.PathOne);
      if (ret != 0)
      {
        return ret;
      }

      ret = string.Compare(a.search.PathTwo, b.search.PathTwo);
      if (ret != 0)
      {
        return ret;
      }

      ret = string.Compare(a.search.PathThree, b.search.PathThree);
      return ret;
    }

    /// <summary>
    /// Builds one top-level node for the run [index, nextPathOne). For example, sorted entries
    /// A|""|"" (index 0), A|B|"" (1) and A|B|C (2) give node A with SearchInfoIdx [0], child B with
    /// [1], and grandchild C with [2].
    /// </summary>
    private void AddTreeListFromPathOne(SearchPlusInfo[] workAry, ref int index, List<AsJsonInfoTree> treeList)
    {
      int originIndex = index;
      int currIndex = index;
      int nextPathOne = AddTreeListFromPathOne_GetNext(workAry, currIndex);
      // This stays null when the run has no entry with an empty PathTwo, so the node's
      // SearchInfoIdx is null rather than an empty list.
      List<int> searchInfoIdx = null;
      /* PathOne only */
      if (workAry[currIndex].search.PathTwo.Length == 0)
      {
        // The entries with an empty PathTwo sit at the front of the run; the helper collects them
        // and returns the position of the first entry that has a PathTwo.
        int tmp = currIndex;
        AddTreeListFromPathOne_EmptyPathTwo(workAry, ref tmp, nextPathOne, out searchInfoIdx);
        currIndex = tmp;
      }
      /* Others */
      if (currIndex < nextPathOne)
      {
        AddTreeListFromPathOne_Main(workAry, originIndex, currIndex, nextPathOne, searchInfoIdx, treeList);
      }
      /* PathTwo, PathThree Empty */
      else
      {
        // Reached only when every entry in the run has an empty PathTwo, so the node is a leaf.
        var tree = new AsJsonInfoTree
        {
          Name = workAry[originIndex].search.PathOne,
          SearchInfoIdx = searchInfoIdx,
          Child = null
        };
        treeList.Add(tree);
      }

      index = nextPathOne;
    }

    /// <summary>
    /// This linear scan relies on the sort having placed equal PathOne values next to each other.
    /// </summary>
    private int AddTreeListFromPathOne_GetNext(SearchPlusInfo[] workAry, int start)
    {
      string compare = workAry[start].search.PathOne;
      for (int i = start + 1; i < workAry.Length; i++)
      {
        if (workAry[i].search.PathOne != compare)
        {
          return i;
        }
      }

      return workAry.Length;
    }

    /// <summary>
    /// index starts at nextPathOne, meaning the whole run was consumed; it is moved back only if an
    /// entry with a PathTwo is found.
    /// </summary>
    private void AddTreeListFromPathOne_EmptyPathTwo(SearchPlusInfo[] workAry, ref int index, int nextPathOne, out List<int> searchInfoIdx)
    {
      int originIndex = index;
      index = nextPathOne;
      searchInfoIdx = new List<int>();
      for (int i = originIndex; i < nextPathOne; i++)
      {
        /* Others */
        if (workAry[i].search.PathTwo.Length > 0)
        {
          index = i;
          return;
        }

        searchInfoIdx.Add(workAry[i].index);
      }
    }

    /// <summary>
    /// Children are built from [start, nextPathOne), the part of the run that has a PathTwo.
    /// </summary>
    private void AddTreeListFromPathOne_Main(SearchPlusInfo[] workAry, int origin, int start, int nextPathOne, List<int> searchInfoIdx, List<AsJsonInfoTree> treeList)
    {
      var tree = new AsJsonInfoTree
      {
        Name = workAry[origin].search.PathOne,
        SearchInfoIdx = searchInfoIdx,
        Child = new List<AsJsonInfoTree>()
      };
      treeList.Add(tree);

      int index = start;
      while (index < nextPathOne)
      {
        AddTreeListFromPathTwo(workAry, ref index, nextPathOne, tree.Child);
      }
    }

    /// <summary>
    /// Same pattern one level down, with nextPathOne as the bound so that a PathTwo run never
    /// crosses into another PathOne run.
    /// </summary>
    private void AddTreeListFromPathTwo(SearchPlusInfo[] workAry, ref int index, int nextPathOne, List<AsJsonInfoTree> treeList)
    {
      int originIndex = index;
      int currIndex = index;
      int nextPathTwo = AddTreeListFromPathTwo_GetNext(workAry, currIndex, nextPathOne);
      List<int> searchInfoIdx = null;
      /* PathTwo only */
      if (workAry[currIndex].search.PathThree.Length == 0)
      {
        // The entries with an empty PathThree come first in this PathTwo run; their indices go on
        // the PathTwo node itself.
        int tmp = currIndex;
        AddTreeListFromPathTwo_EmptyPathThree(workAry, ref tmp, nextPathTwo, out searchInfoIdx);
        currIndex = tmp;
      }
      /* Others */
      if (currIndex < nextPathTwo)
      {
        AddTreeListFromPathTwo_Main(workAry, originIndex, currIndex, nextPathTwo, searchInfoIdx, treeList);
      }
      /* PathThree Empty */
      else
      {
        // Every entry in this PathTwo run has an empty PathThree, so the node has no children.
        var tree = new AsJsonInfoTree
        {
          Name = workAry[originIndex].search.PathTwo,
          SearchInfoIdx = searchInfoIdx,
          Child = null
        };
        treeList.Add(tree);
      }

      index = nextPathTwo;
    }

    private int AddTreeListFromPathTwo_GetNext(SearchPlusInfo[] workAry, int start, int nextPathOne)
    {
      string compare = workAry[start].search.PathTwo;
      for (int i = start + 1; i < nextPathOne; i++)
      {
        if (workAry[i].search.PathTwo != compare)
        {
          return i;
        }
      }

      return nextPathOne;
    }

    private void AddTreeListFromPathTwo_EmptyPathThree(SearchPlusInfo[] workAry, ref int index, int nextPathTwo, out List<int> searchInfoIdx)
    {
      int originIndex = index;
      index = nextPathTwo;
      searchInfoIdx = new List<int>();
      for (int i = originIndex; i < nextPathTwo; i++)
      {
        /* Others */
        if (workAry[i].search.PathThree.Length > 0)
        {
          index = i;
          return;
        }

        searchInfoIdx.Add(workAry[i].index);
      }
    }

    /// <summary>
    /// By the time this runs, the entries with an empty PathThree have been skipped, so every child
    /// gets a non-empty PathThree name.
    /// </summary>
    private void AddTreeListFromPathTwo_Main(SearchPlusInfo[] workAry, int origin, int start, int nextPathTwo, List<int> searchInfoIdx, List<AsJsonInfoTree> treeList)
    {
      var tree = new AsJsonInfoTree
      {
        Name = workAry[origin].search.PathTwo,
        SearchInfoIdx = searchInfoIdx,
        Child = new List<AsJsonInfoTree>()
      };
      treeList.Add(tree);

      int index = start;
      while (index < nextPathTwo)
      {
        AddTreeListFromPathThree(workAry, ref index, nextPathTwo, tree.Child);
      }
    }

    /// <summary>
    /// At the third level, each run of equal PathThree values becomes exactly one leaf.
    /// </summary>
    private void AddTreeListFromPathThree(SearchPlusInfo[] workAry, ref int index, int nextPathTwo, List<AsJsonInfoTree> treeList)
    {
      int currIndex = index;
      int nextPathThree = AddTreeListFromPathThree_GetNext(workAry, currIndex, nextPathTwo);
      AddTreeListFromPathThree_Main(workAry, currIndex, nextPathThree, treeList);

      index = nextPathThree;
    }

    private int AddTreeListFromPathThree_GetNext(SearchPlusInfo[] workAry, int start, int nextPathTwo)
    {
      string compare = workAry[start].search.PathThree;
      for (int i = start + 1; i < nextPathTwo; i++)
      {
        if (workAry[i].search.PathThree != compare)
        {
          return i;
        }
      }

      return nextPathTwo;
    }

    /// <summary>
    /// The leaf lists the original positions of all entries in [start, nextPathThree); for example,
    /// two entries A|B|C at positions 4 and 7 give leaf C with [4, 7] in sorted order.
    /// </summary>
    private void AddTreeListFromPathThree_Main(SearchPlusInfo[] workAry, int start, int nextPathThree, List<AsJsonInfoTree> treeList)
    {
      var searchInfoIdx = new List<int>();
      for (int i = start; i < nextPathThree; i++)
      {
        searchInfoIdx.Add(workAry[i].index);
      }
      var tree = new AsJsonInfoTree
      {
        Name = workAry[start].search.PathThree,
        SearchInfoIdx = searchInfoIdx,
        Child = null
      };
      treeList.Add(tree);
    }

    #endregion

    /// <summary>
    /// Exactly one callback runs: the per-call one if given, otherwise the default.
    /// </summary>
    private void CallbackOnRead(Action callbackException)
    {
      if (callbackException != null)
      {
        callbackException.Invoke();
        return;
      }

      _callbackDefault.Invoke();
    }
  }
}
