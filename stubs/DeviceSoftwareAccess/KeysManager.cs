// Stand-in for the device-software access library: it names the dongle functions and holds no key or PIN.
namespace DeviceSoftwareAccess
{
    public static class KeysManager
    {
        private static readonly DongleAccessData data = new DongleAccessData();

        public static DongleAccessData userDATA
        {
            get { return data; }
        }
    }

    public class DongleAccessData
    {
        // The user PIN comes with a licensed dongle; none exists here.
        public byte[] NewUserPin
        {
            get { return new byte[0]; }
        }

        // Dongle function that encrypts the database password.
        public ushort a002
        {
            get { return 0xA002; }
        }

        // Dongle function that decrypts it.
        public ushort a003
        {
            get { return 0xA003; }
        }
    }
}
