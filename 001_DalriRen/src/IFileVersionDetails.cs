/*
 * Declares the contract shared by file version records and adds a name match that accepts null and
 * ignores case, usable on any implementation.
 */
using System;
using TorvoVan;

namespace DalriRen {
    public static class IFileVersionExtension {

        public static bool Matches(this IFileVersionDetails self, IFileVersionDetails compareTo) {
            // An extension method can be called on a null reference, so this check returns false
            // instead of throwing.
            if (self == null) {
                return false;
            }
            if (compareTo == null) {
                return false;
            }
            else {
                // Compares names with the current culture and ignores case, so "Setup.exe" matches
                // "SETUP.EXE".
                return self.Name.Equals(compareTo.Name, StringComparison.CurrentCultureIgnoreCase);
            }
        }
    }

    public interface  IFileVersionDetails
    {
        VersionNumber VersionNumber { get; set; }
        string DestinationFolder { get; set; }
        string FileName { get; set; }
        string Name { get; }
        object Clone();
    }
}
