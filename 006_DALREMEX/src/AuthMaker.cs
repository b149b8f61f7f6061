/*
 * Wraps FPDKCrypt's device calls into the two client steps of a hello and auth exchange. MakeHello
 * opens the device with a PIN and returns the client hello. MakeAuth hands the server's reply to
 * the device and returns the client auth code. Both share FPDKCrypt's single static device object,
 * so the error fields reflect whichever call ran last.
 */
using Cryp_Ctl;
using System;

namespace DALREMEX
{
    class AuthMaker
    {
        public static readonly string moduleName = "AuthMaker";
        /// <summary>
        /// On success the first item is 0, since MakeClientHello returns nonzero on any error. The
        /// second item is then the hello string. On failure the pair is the device error code and
        /// its message.
        /// </summary>
        public static Tuple<int, string> MakeHello(string userPin)
        {
            Logger.Info("Enter MakeHello", moduleName);
            Logger.Info("Invoke FPDKCrypt.OpenDevice", moduleName);
            var ret = FPDKCrypt.OpenDevice(userPin);
            if (ret != 0)
                return new Tuple<int, string>(FPDKCrypt.ErrorCode, FPDKCrypt.ErrorMsg);
            Logger.Info("Invoke FPDKCrypt.MakeClientHello", moduleName);
            ret = FPDKCrypt.MakeClientHello();
            if (ret != 0)
                return new Tuple<int, string>(FPDKCrypt.ErrorCode, FPDKCrypt.ErrorMsg);
            return new Tuple<int, string>(FPDKCrypt.ErrorCode, FPDKCrypt.Result);
        }

        /// <summary>
        /// MakeClientAuthCode reopens the device with FPDKCrypt.UserPin, not the PIN passed to
        /// MakeHello, so UserPin has to be set beforehand.
        /// </summary>
        public static string MakeAuth(string serverPacket)
        {
            Logger.Info("Enter MakeAuth", moduleName);
            FPDKCrypt.ServerPacket = serverPacket;
            Logger.Info("Invoke FPDKCrypt.MakeClientAuthCode", moduleName);
            int ret = FPDKCrypt.MakeClientAuthCode();
            // Failure yields an empty string, and the code is left in FPDKCrypt.ErrorCode.
            return ret == 0 ? FPDKCrypt.ClientAuthCode : String.Empty;
        }
    }
}
