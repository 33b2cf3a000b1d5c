/*
 * Wraps a JSON config store and a BCrypt hasher to set up and check an admin password for the
 * login screens. First-time setup hashes the chosen password and writes a fresh config holding
 * that hash with empty search and tree lists. Later logins read the config back and check the
 * typed password against the stored hash.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class LoginModel : IDisposable
    {
        private readonly CommonJsonModel _jsonModel;
        private readonly CommonBCryptModel _bcryptModel;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public ReactiveProperty<string> MessageForLoginMain { get; set; }


        public LoginModel(
            CommonJsonModel jsonModel,
            CommonBCryptModel bcryptModel
        ) {
            _jsonModel = jsonModel;
            _bcryptModel = bcryptModel;
            // Registered with the disposables so disposing the model also disposes this property.
            MessageForLoginMain = new ReactiveProperty<string>("").AddTo(_disposables);
        }

        public bool HasConfigFile() {
            return _jsonModel.HasConfigFile();
        }

        public bool HasConfigFileEx(Action callbackException = null) {
            return _jsonModel.HasConfigFileEx(callbackException);
        }

        public AsJsonInfo ReadConfigFile(Action callbackException = null) {
            return _jsonModel.ReadConfigFile(callbackException);
        }

        public void WriteConfigForLoginPageInit(string password) {
            string hash = _bcryptModel.GenHash(password);
            AsJsonInfo jsonInfo = new AsJsonInfo() {
                Version = AsJsonInfo.KVersion,
                Admin = hash,
                Search = new List<AsJsonInfoSearch>(),
                Tree = new List<AsJsonInfoTree>(),
            };
            _jsonModel.FirstWriteConfigFile(jsonInfo);
        }

        public bool CompareHashForLoginPageMain(string password, Action callbackJsonException) {
            AsJsonInfo jsonInfo = _jsonModel.ReadConfigFile(callbackJsonException);
            // A null read result counts as a failed login instead of throwing.
            if (jsonInfo == null) {
                return false;
            }
            return _bcryptModel.VerifyHash(password, jsonInfo.Admin);
        }

        /// <summary>
        /// Reuses config the caller already loaded instead of reading the file again, so
        /// readJsonInfo must not be null.
        /// </summary>
        public bool CompareHashForOptionPane(AsJsonInfo readJsonInfo, string password) {
            return _bcryptModel.VerifyHash(password, readJsonInfo.Admin);
        }

        /// <summary>
        /// Explicit implementation, so callers must cast to IDisposable to dispose.
        /// </summary>
        void IDisposable.Dispose() {
            _disposables.Dispose();
        }
    }
}
