using System.Collections.Generic;

namespace MethodicDescriptionLib.Publication
{
    // The optional first entry of a package: which device model each methodic is for.
    public class PackageInfo
    {
        public PackageInfo()
        {
            Methodics = new List<PackageMethodicInfo>();
        }

        public List<PackageMethodicInfo> Methodics { get; set; }
    }

    public class PackageMethodicInfo
    {
        public long Id { get; set; }
        public string DeviceModelName { get; set; }
    }
}
