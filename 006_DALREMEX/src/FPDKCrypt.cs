/*
 * Drives a single CryptCtl device object through opening, client hello, client auth, PIN change
 * and signing, and keeps every input and output in static fields. All methods share that one ctl
 * instance, so ErrorCode and ErrorMsg report the last device call. Result, ClientAuthCode and
 * SignCode are assigned only on success, so they keep their earlier value when a later call fails.
 * Auth, PIN change and signing first reopen the device with UserPin, which closes any open
 * session. Auth and signing close the device after a successful call.
 */
using Cryp_Ctl;
using System;

namespace DALREMEX
{
    class FPDKCrypt
    {
        #region Attribut
        /// <summary>
        /// One instance serves every caller, and its ErrCode, ErrMsg and strResult are read right
        /// after each call, before another call can overwrite them.
        /// </summary>
        private static CryptCtl ctl = new CryptCtl();
        /// <summary>
        /// Assigned only in SetDeviceParam and passed to OpenDeviceEx.
        /// </summary>
        private static string userPassword = String.Empty;
        private static string _userPin = String.Empty;
        private static string serverPacket = String.Empty;
        private static string clientAuthCode = String.Empty;
        private static string signCode = String.Empty;
        private static string result = String.Empty;
        private static string serverRandom = String.Empty;
        #endregion

        public static string UserPin
        {
            get
            {
                return _userPin;
            }
            set
            {
                _userPin = value;
            }
        }
        /// <summary>
        /// Must be set before MakeClientAuthCode, which sends it to ClientAuth.
        /// </summary>
        public static string ServerPacket
        {
            get
            {
                return serverPacket;
            }
            set
            {
                serverPacket = value;
            }
        }
        public static string ClientAuthCode
        {
            get
            {
                return clientAuthCode;
            }
        }
        public static string SignCode
        {
            get
            {
                return signCode;
            }
        }
        public static string Result
        {
            get
            {
                return result;
            }
        }

        public static string ErrorMsg
        {
            get
            {
                return ctl.ErrMsg;
            }
        }
        public static int ErrorCode
        {
            get
            {
                return ctl.ErrCode;
            }
        }

        /// <summary>
        /// 将传入的userPin设为静态变量userPassword的值
        /// </summary>
        /// <param name="userPin"></param>
        private static void SetDeviceParam(string userPin)
        {
            Logger.Info("Enter SetDeviceParam", moduleName);
            // Closes an already open session so the open that follows starts fresh.
            if (ctl.IsDeviceOpened() != 0)
            {
                Logger.Info("Invoke ctl.CloseDevice", moduleName);
                ctl.CloseDevice();
            }

            userPassword = userPin;
        }
        public static int OpenDevice(string userPin)
        {
            Logger.Info("Enter OpenDevice", moduleName);
            SetDeviceParam(userPin);
            if (ctl.IsDeviceOpened() != 0)
            {
                Logger.Info("Invoke ctl.CloseDevice", moduleName);
                ctl.CloseDevice();
            }

            Logger.Info("Invoke ctl.OpenDeviceEx", moduleName);
            ctl.OpenDeviceEx(userPassword);
            Logger.Info(string.Format("ErrorCode: {0} ErrorMessage: {1}", ctl.ErrCode, ctl.ErrMsg), moduleName);
            // When the first open reports code 87, the open is tried exactly once more, and the
            // code from that second attempt is what the method returns.
            if (ctl.ErrCode == 87)
            {
                Logger.Info("Invoke ctl.OpenDeviceEx", moduleName);
                ctl.OpenDeviceEx(userPassword);
            }

            if (ctl.ErrCode != 0 && ctl.ErrCode != -1)
                return ctl.ErrCode;

            // Either way the device's ErrCode is returned, and callers treat any nonzero value, -1
            // included, as failure.
            return ctl.ErrCode;
        }
        public static int MakeClientHello()
        {
            Logger.Info("Enter MakeClientHello", moduleName);

            Logger.Info("Invoke ctl.ClientHello", moduleName);
            // Does not open the device itself and relies on a prior OpenDevice, as
            // AuthMaker.MakeHello provides.
            ctl.ClientHello(0);
            Logger.Info(string.Format("ErrorCode: {0} ErrorMessage{1}", ctl.ErrCode, ctl.ErrMsg), moduleName);
            if (ctl.ErrCode != 0)
                return ctl.ErrCode;

            result = ctl.strResult;
            return ctl.ErrCode;
        }
        public static int MakeClientAuthCode()
        {
            Logger.Info("Enter MakeClientAuthCode", moduleName);

            // Opens with UserPin rather than the PIN most recently given to OpenDevice.
            int ret = OpenDevice(_userPin);
            Logger.Info(string.Format("ErrorCode: {0} ErrorMessage: {1}", ctl.ErrCode, ctl.ErrMsg), moduleName);
            if (ret != 0)
                return ret;

            Logger.Info("Invoke ctl.ClientAuth", moduleName);
            ctl.ClientAuth(serverPacket);
            Logger.Info(string.Format("ErrorCode: {0} ErrorMessage: {1}", ctl.ErrCode, ctl.ErrMsg), moduleName);
            if (ctl.ErrCode != 0)
                return ctl.ErrCode;

            clientAuthCode = ctl.strResult;

            ctl.CloseDevice();

            return ctl.ErrCode;
        }
        /// <summary>
        /// Returns null when the device cannot be opened, so a caller can tell an open failure from
        /// an error code returned by ChangePinEx.
        /// </summary>
        public static int? ChangePin()
        {
            Logger.Info("Enter ChangePin", moduleName);

            int ret = OpenDevice(_userPin);
            if (ret != 0)
                return null;

            ctl.ChangePinEx();
            return ctl.ErrCode;

        }

        public static int SignData(string data, string signTime, int flag = 0)
        {
            Logger.Info("Enter SignData", moduleName);

            int ret = OpenDevice(_userPin);
            if (ret != 0)
                return ret;

            // The length passed is the string's character count. A null data throws a
            // NullReferenceException here, after the device has been opened.
            ctl.SignData(data, data.Length, "SHA1withRSA", signTime, flag);
            if (ctl.ErrCode != 0)
                return ctl.ErrCode;

            signCode = ctl.strResult;

            Logger.Info("signCode=" + signCode, moduleName);

            ctl.CloseDevice();

            return ctl.ErrCode;
        }

        static readonly string moduleName = "FPDKCrypt";
    }
}
