// Stand-in for the SenseLock USB licence dongle driver: no dongle is ever connected here, so the licence check fails as on a machine without the key.
using System;
using System.Collections.Generic;

namespace SenseLock
{
    public class SenseLockDevice
    {
        private bool opened;

        private SenseLockDevice()
        {
        }

        // The dongles found on the USB bus: none here.
        public static IList<SenseLockDevice> GetConnectedDevices()
        {
            return new List<SenseLockDevice>();
        }

        public bool Opened
        {
            get { return opened; }
        }

        // No hardware answers, so the dongle cannot be opened.
        public bool Open(bool exclusive)
        {
            opened = false;
            return opened;
        }

        // No PIN is accepted without the hardware.
        public bool Authorize(bool isDeveloper, byte[] pin)
        {
            return false;
        }

        public byte[] ExecuteFunction(ushort functionId, byte[] input)
        {
            throw new InvalidOperationException(string.Format("The licence dongle is not open: function {0:X4} cannot run.", functionId));
        }

        public void Close()
        {
            opened = false;
        }
    }
}
