using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using MethodicDescriptionLib.Publication;

namespace MethodicDescriptionLib.MethodicDescriptionFile.Read
{
    // A methodic package (.mca) as read by MethodicPackageReader.
    public class MethodicPackage
    {
        public PackageInfo PackageInfo { get; set; }
        public List<MethodicDescription> Methodics { get; set; }
        public List<BiomaterialDescription> Biomaterials { get; set; }
        public List<MethodicGroupDescription> MethodicGroups { get; set; }
        public List<EnumerableValueDescription> EnumerableValues { get; set; }
        public List<FilterFunctionDescription> FilterFunctions { get; set; }
        public List<MethodicCompatibilityDescription> MethodicCompatibilities { get; set; }
        public List<AnalisysTemplateDescription> AnalisysTemplates { get; set; }
        public List<MatrixAutoFillFunctionDescription> MatrixAutoFillFunctions { get; set; }
        public List<PackageFile> Files { get; set; }
    }

    // One file of a file section: Item is the packed file set it came from.
    public class PackageFile
    {
        public string Section { get; set; }
        public string Item { get; set; }
        public string Name { get; set; }
        public byte[] Content { get; set; }
    }

    // Reads a package strictly forward, in its section order: an optional PackageInfo, Methodics,
    // the seven description lists, then the five file sections. Methodics and the file sections
    // come either as a directory entry "Name\" followed by "Name\<item>" entries, or as one entry
    // "Name" that holds a zip of the items; a list or a single entry of size 0 means the section
    // is unchanged (empty). Each methodic gets the CRC of its entry as Version. A missing or
    // misplaced section throws InvalidDataException, an XML entry that
    // does not deserialize throws InvalidOperationException.
    public static class MethodicPackageReader
    {
        private static readonly string[] ArchivedFileSections = { "CalculationFunctionFiles", "MatrixAutoFillFiles", "FilterFunctionFiles" };

        public static MethodicPackage Read(Stream package)
        {
            var result = new MethodicPackage { Methodics = new List<MethodicDescription>(), Files = new List<PackageFile>() };
            using (var zip = new ZipInputStream(package) { IsStreamOwner = false })
            {
                ZipEntry entry = zip.GetNextEntry();
                if (entry != null && entry.Name == "PackageInfo")
                {
                    result.PackageInfo = Deserialize<PackageInfo>(zip);
                    entry = zip.GetNextEntry();
                }

                entry = ReadSection(zip, entry, "Methodics", (stream, item) =>
                {
                    var methodic = Deserialize<MethodicDescription>(stream);
                    methodic.Version = item.Crc;
                    result.Methodics.Add(methodic);
                });

                result.Biomaterials = ReadList<BiomaterialDescription>(zip, entry, "Biomaterials");
                result.MethodicGroups = ReadList<MethodicGroupDescription>(zip, zip.GetNextEntry(), "MethodicGroups");
                result.EnumerableValues = ReadList<EnumerableValueDescription>(zip, zip.GetNextEntry(), "EnumerableValues");
                result.FilterFunctions = ReadList<FilterFunctionDescription>(zip, zip.GetNextEntry(), "FilterFunctions");
                result.MethodicCompatibilities = ReadList<MethodicCompatibilityDescription>(zip, zip.GetNextEntry(), "MethodicCmptGroups");
                result.AnalisysTemplates = ReadList<AnalisysTemplateDescription>(zip, zip.GetNextEntry(), "AnalisysTemplates");
                result.MatrixAutoFillFunctions = ReadList<MatrixAutoFillFunctionDescription>(zip, zip.GetNextEntry(), "MatrixAutoFillFunctions");

                entry = zip.GetNextEntry();
                foreach (string section in new[] { "CalculationFunctionFiles", "PrintTemplateFiles", "AnalisysTemplateFiles", "MatrixAutoFillFiles", "FilterFunctionFiles" })
                {
                    bool archived = Array.IndexOf(ArchivedFileSections, section) >= 0;
                    entry = ReadSection(zip, entry, section, (stream, item) =>
                        ReadFileSet(stream, section, ItemName(item.Name), archived, result.Files));
                }
            }
            return result;
        }

        // Reads the items of one section through readItem and gives the entry that follows it.
        private static ZipEntry ReadSection(ZipInputStream zip, ZipEntry entry, string section, Action<Stream, ZipEntry> readItem)
        {
            if (entry == null || entry.Name != section && DirectoryOf(entry.Name) != section)
                throw FormatError(section);
            if (entry.IsDirectory)
            {
                while ((entry = zip.GetNextEntry()) != null && DirectoryOf(entry.Name) == section)
                {
                    readItem(zip, entry);
                }
                return entry;
            }
            if (entry.Size > 0)
            {
                using (var items = new ZipInputStream(zip) { IsStreamOwner = false })
                {
                    ZipEntry item;
                    while ((item = items.GetNextEntry()) != null)
                    {
                        readItem(items, item);
                    }
                }
            }
            return zip.GetNextEntry();
        }

        private static List<T> ReadList<T>(ZipInputStream zip, ZipEntry entry, string section)
        {
            if (entry == null || entry.Name != section)
                throw FormatError(section);
            return entry.Size == 0 ? new List<T>() : Deserialize<List<T>>(zip);
        }

        // An item is itself a zip whose first entry is a wrapper; the files follow it, or, for
        // archived sections, sit in a zip that is the second entry.
        private static void ReadFileSet(Stream stream, string section, string item, bool archived, List<PackageFile> files)
        {
            using (var itemZip = new ZipInputStream(stream) { IsStreamOwner = false })
            {
                itemZip.GetNextEntry();
                if (archived)
                {
                    itemZip.GetNextEntry();
                    using (var inner = new ZipInputStream(itemZip) { IsStreamOwner = false })
                    {
                        ReadFiles(inner, section, item, files);
                    }
                }
                else
                {
                    ReadFiles(itemZip, section, item, files);
                }
            }
        }

        private static void ReadFiles(ZipInputStream zip, string section, string item, List<PackageFile> files)
        {
            ZipEntry entry;
            while ((entry = zip.GetNextEntry()) != null)
            {
                using (var content = new MemoryStream())
                {
                    zip.CopyTo(content);
                    files.Add(new PackageFile { Section = section, Item = item, Name = entry.Name, Content = content.ToArray() });
                }
            }
        }

        // The entries are not in the order and form a package must have.
        private static InvalidDataException FormatError(string section)
        {
            return new InvalidDataException(string.Format("Invalid methodic package structure: section \"{0}\" expected.", section));
        }

        private static T Deserialize<T>(Stream stream)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        // Entry names use '\' (as the packages are written) or '/'.
        private static string DirectoryOf(string name)
        {
            int separator = name.LastIndexOfAny(new[] { '\\', '/' });
            return separator < 0 ? string.Empty : name.Substring(0, separator);
        }

        private static string ItemName(string name)
        {
            return name.Substring(name.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
    }
}
