/*
 * Forwards config file checks, reads and writes to one AsJsonService. The service gets a callback
 * that, when run, shows the message box and sets its text to the broken-config message. Optional
 * per-call callbacks pass through unchanged and default to null.
 */
using System;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class CommonJsonModel
    {
        readonly MainPageMessageBoxModel _messageBoxModel;
        readonly AsJsonService _jsonService;
        readonly string KMessage_BrokenConfigFile = "Config file is broken.";

        public CommonJsonModel(MainPageMessageBoxModel messageBoxModel)
        {
            _messageBoxModel = messageBoxModel;
            // The lambda captures the injected model, so that model must be non-null before the
            // service runs the callback.
            _jsonService = new AsJsonService((() =>
            {
                _messageBoxModel.IsVisibleMessageBox.Value = true;
                _messageBoxModel.Message.Value = KMessage_BrokenConfigFile;
                
            }));
        }
        
        public bool HasConfigFile()
        {
            return _jsonService.HasConfigFile();
        }
        
        public bool HasConfigFileEx(Action callbackException = null)
        {
            return _jsonService.HasConfigFileEx(callbackException);
        }

        public AsJsonInfo ReadConfigFile(Action callbackException = null)
        {
            return _jsonService.ReadConfigFile(callbackException);
        }

        public void FirstWriteConfigFile(AsJsonInfo writeData)
        {
            _jsonService.FirstWriteConfigFile(writeData);
        }

        /// <summary>
        /// Both the earlier read and the update are handed over, and AsJsonService decides how they
        /// combine.
        /// </summary>
        public void WriteConfigFile(AsJsonInfo readData, AsJsonInfo updateData)
        {
            _jsonService.WriteConfigFile(readData, updateData);
        }
    }
}
