/*
 * Tests the TorvoVan helpers on real files and sockets in temporary folders. VersionNumber is
 * checked for parsing, numeric comparison and its special inputs, and Security for SHA-1 and MD5
 * hashes of file content. FileFunctions is checked for lock files contended by two owners and for
 * taking a file name from a path, and IOWrapper for copying only changed files. The network tests
 * serve a temporary folder on the loopback address through pyftpdlib and Python's http.server, and
 * check that Ftp and Http list its files.
 */
using System.IO;
using System.Linq;
using TorvoVan;
using Xunit;

namespace MiraTix.Tests.TorvoVan
{
    public class VersionNumberTests
    {
        [Fact]
        public void ParsesComparesAndKnowsLatest()
        {
            var v = new VersionNumber("8.8.9");
            Assert.Equal("8.8.9", v.ToString());
            // 8.10.0 ranks above 8.8.9, so the parts compare as numbers, not text: as strings,
            // "10" would sort before "8".
            Assert.True(new VersionNumber("8.10.0").CompareTo(v) > 0);
            Assert.True(new VersionNumber("6.9.9").CompareTo(v) < 0);
            Assert.Equal(0, new VersionNumber("8.8.9").CompareTo(v));
            // "Latest" becomes 999.9.9, so it ranks above any version with a major part below 999.
            Assert.Equal("999.9.9", new VersionNumber("Latest").ToString());
            // Both the non-numeric "x" and the absent third part come out as 0.
            Assert.Equal("2.0.0", new VersionNumber("2.x").ToString());
        }
    }

    public class FileJobTests
    {
        [Fact]
        public void HashesFilesByContent()
        {
            using (var dir = new TempFolder())
            {
                string a = dir.File("a.txt", "abc"), b = dir.File("b.txt", "abc"), c = dir.File("c.txt", "abd");
                // The hashes are uppercase hex with no separators: 40 digits for SHA-1 and 32 for
                // MD5.
                Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Security.ComputeSHA1Hash(a));
                Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Security.ComputeMD5Hash(a));
                // Equal content under different names gives equal hashes, and one changed byte
                // gives a different hash, so only the content is hashed.
                Assert.Equal(Security.ComputeSHA1Hash(a), Security.ComputeSHA1Hash(b));
                Assert.NotEqual(Security.ComputeSHA1Hash(a), Security.ComputeSHA1Hash(c));
            }
        }

        [Fact]
        public void LockWritesItsOwnerAndTimesOutWhileTheLockInfoIsHeld()
        {
            using (var dir = new TempFolder())
            {
                string file = dir.File("form.frm", "x");
                var owner = new FileFunctions("PC1", "anna");
                var other = new FileFunctions("PC2", "ben");
                // Locking writes a side file named after the form plus ".lcknfo" that records the
                // owner's user name. A second FileFunctions cannot unlock it, and its lock attempt
                // times out while leaving the owner's record in place.
                owner.LockFile(file);
                Assert.Contains("Username=anna", File.ReadAllText(file + ".lcknfo"));
                Assert.False(other.UnlockFile(file));
                Assert.Throws<OpenFileTimeoutException>(() => other.LockFile(file));
                Assert.Contains("Username=anna", File.ReadAllText(file + ".lcknfo"));
                // Holding ".lcknfo" open with FileShare.None keeps the other instance from reading
                // it. The assert then requires at least 900 ms to pass before LockFile throws, so
                // LockFile keeps retrying rather than failing at once.
                using (new FileStream(file + ".lcknfo", FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    Assert.Throws<OpenFileTimeoutException>(() => other.LockFile(file));
                    Assert.True(watch.ElapsedMilliseconds >= 900);
                }
                // Only the owner's unlock succeeds, and it removes both ".lck" and ".lcknfo",
                // after which the other instance can lock and unlock the file.
                Assert.True(owner.UnlockFile(file));
                Assert.False(File.Exists(file + ".lck") || File.Exists(file + ".lcknfo"));
                other.LockFile(file);
                Assert.True(other.UnlockFile(file));
            }
        }

        [Fact]
        public void CopiesOnlyChangedFiles()
        {
            using (var src = new TempFolder())
            using (var dest = new TempFolder())
            {
                src.File("same.txt", "same");
                // The source file sits in "sub", yet the assert reads the destination's top-level
                // changed.txt. A file in a source subfolder therefore updates the destination file
                // of the same name at the top level.
                src.File("sub/changed.txt", "new");
                string same = dest.File("same.txt", "same"), changed = dest.File("changed.txt", "old");
                var stamp = new System.DateTime(2001, 1, 1);
                // The destination's same.txt gets an old write time while its content matches the
                // source. Since that time survives, files are not copied just because their write
                // times differ.
                File.SetLastWriteTime(same, stamp);
                IOWrapper.CopyFolderContentsIfDifferent(src.Path, dest.Path);
                Assert.Equal(stamp, File.GetLastWriteTime(same));
                Assert.Equal("new", File.ReadAllText(changed));
            }
        }

        [Fact]
        public void GetFileNameOnlyTakesEitherSeparator()
        {
            // Names are taken after a forward slash or a backslash, and a bare name comes back as
            // it is.
            Assert.Equal("a.txt", FileFunctions.GetFileNameOnly("dir/sub/a.txt"));
            Assert.Equal("a.txt", FileFunctions.GetFileNameOnly(@"C:\dir\a.txt"));
            Assert.Equal("a.txt", FileFunctions.GetFileNameOnly("a.txt"));
        }
    }

    public class NetworkListingTests
    {
        [Fact]
        public void ListsAnFtpFolder()
        {
            using (var dir = new TempFolder())
            {
                dir.File("one.xml", "1");
                dir.File("two.xml", "2");
                // The lambda turns a port number into the server's arguments, and the test then
                // reaches the server at server.Port. The test needs python3 at /usr/bin with
                // pyftpdlib installed.
                using (var server = new LoopbackServer("/usr/bin/python3", p => $"-m pyftpdlib -i 127.0.0.1 -p {p} -d {dir.Path}"))
                {
                    var files = Ftp.getFileList($"ftp://127.0.0.1:{server.Port}/").ToList();
                    Assert.Contains("one.xml", files);
                    Assert.Contains("two.xml", files);
                }
            }
        }

        [Fact]
        public void ListsTheLinksOfAPage()
        {
            using (var dir = new TempFolder())
            {
                dir.File("one.xml", "1");
                dir.File("two.xml", "2");
                using (var server = new LoopbackServer("/usr/bin/python3", p => $"-m http.server --bind 127.0.0.1 --directory {dir.Path} {p}"))
                {
                    var links = Http.ListFilesAtURL($"http://127.0.0.1:{server.Port}/").ToList();
                    // The links are sorted before comparing, so their order on the page does not
                    // matter. Equal still requires that the listing holds these two names and
                    // nothing else.
                    Assert.Equal(new[] { "one.xml", "two.xml" }, links.OrderBy(l => l));
                }
            }
        }
    }
}
