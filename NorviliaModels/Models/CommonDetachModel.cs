/*
 * Keeps lists of pending cleanup entries, each pairing a target with the action that releases it.
 * The layer-zero list holds a layer-one list and always runs that one before its own. Each Detach
 * runs DetachProc on the entries whose Target is non-null, then empties its list. A second call
 * therefore does nothing until new entries are added.
 */
using System.Collections.Generic;

namespace Norvilia.Models
{
    public abstract class CommonDetachModelInfo
    {
        public object Target { set; get; }
        /// <summary>
        /// Receives the entry's own Target, and the loops below only call it when Target is
        /// non-null.
        /// </summary>
        public abstract void DetachProc(object target);
    }
    
	public class CommonLayerZeroDetachModel
    {
        CommonLayerOneDetachModel _layerOneDetachModel;
        public List<CommonDetachModelInfo> DetachList { set; get; }

        public CommonLayerZeroDetachModel(CommonLayerOneDetachModel layerOneDetachModel)
        {
            _layerOneDetachModel = layerOneDetachModel;
            DetachList = new List<CommonDetachModelInfo>();
        }
    
        public void Detach()
		{
            _layerOneDetachModel.Detach();
			DetachMain();
		}

        void DetachMain()
        {
            // If a DetachProc throws, Clear is skipped and the entries stay listed; DetachProc
            // must not add to or remove from this list during the loop, or the enumerator throws.
            foreach (CommonDetachModelInfo info in DetachList)
            {
                if (info.Target != null)
                {
                    info.DetachProc(info.Target);
                }
            }

            DetachList.Clear();
        }
    }

    public class CommonLayerOneDetachModel
    {
        public List<CommonDetachModelInfo> DetachList { set; get; }

        public CommonLayerOneDetachModel()
        {
            DetachList = new List<CommonDetachModelInfo>();
        }
    
        public void Detach()
        {
            foreach (CommonDetachModelInfo info in DetachList)
            {
                if (info.Target != null)
                {
                    info.DetachProc(info.Target);
                }
            }

            DetachList.Clear();
        }
    }
    
    public class CommonDialogDetachModel
    {
        public List<CommonDetachModelInfo> DetachList { set; get; }

        public CommonDialogDetachModel()
        {
            DetachList = new List<CommonDetachModelInfo>();
        }
    
        public void Detach()
        {
            foreach (CommonDetachModelInfo info in DetachList)
            {
                if (info.Target != null)
                {
                    info.DetachProc(info.Target);
                }
            }

            DetachList.Clear();
        }
    }
}
