// Stand-in for the invoicing host's invoice volume records: the volume application
// (Aisino.Framework.MainForm.UpDown.InvVolumeApp, only named by ClientProcess) and the volume
// face (Aisino.Framework.Plugin.Core.Network.InvVolumeFace, the fields ClientProcess reads).
using System;

namespace Aisino.Framework.MainForm.UpDown
{
    public class InvVolumeApp
    {
    }
}

namespace Aisino.Framework.Plugin.Core.Network
{
    public class InvVolumeFace
    {
        public string KPDMC;
        public string KPDDM;
        public string LXLMC;
        public string KPJH;
        public string QSHM;
        public string ZZHM;
        public int JqbszHZFW_NO_NB;
        public double SL;
        public string FPDM;
        public DateTime KPRQ;
    }
}
