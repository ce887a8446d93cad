/*
 * Runs the built makegfs and applygfs programs as child processes inside a temporary folder made
 * for each test, then checks their exit codes, console output and the files they leave behind. The
 * makegfs tests expect three things: the list file sorted in place, a printed line per file, and
 * an archive. The archive holds a big-endian entry count, then 22-byte entries (a 12-byte name,
 * two zero bytes, a big-endian offset and a big-endian size), then the file data. The applygfs
 * tests expect the destination cut at the given offset with the input appended after it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder, and
        /// Dispose removes that folder with all its contents.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Starts a built program with dotnet in the test's own folder; gives its exit code and output.
        (int, string) Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(start);
            // Stderr is drained in the background so that the child cannot stall on a full error
            // pipe while stdout is being read to the end.
            process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        /// <summary>
        /// Combines four bytes, most significant first; for example, bytes 0,0,0,70 give 70.
        /// </summary>
        static int BigEndian(byte[] data, int at)
        {
            return data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
        }

        [Fact]
        public void MakegfsPacksSortedListIntoArchive()
        {
            // The names mix upper and lower case, and one has a base longer than eight characters,
            // to exercise how names are normalised.
            File.WriteAllBytes(Path.Combine(dir, "A.dat"), new byte[] { 1, 2, 3, 4, 5 });
            File.WriteAllBytes(Path.Combine(dir, "b.BIN"), new byte[] { 6, 7, 8 });
            File.WriteAllBytes(Path.Combine(dir, "longername.txt"), new byte[] { 9, 10, 11, 12, 13, 14 });
            File.WriteAllLines(Path.Combine(dir, "list"), new[] { "longername.txt", "b.BIN", "A.dat" });

            (int code, string output) = Run("makegfs", "list", "out.gfs");

            Assert.Equal(0, code);
            // The list file is written back in sorted order.
            Assert.Equal(new[] { "A.dat", "b.BIN", "longername.txt" }, File.ReadAllLines(Path.Combine(dir, "list")));
            // The printed name is upper-cased, its base padded with spaces to eight characters,
            // then the extension and the size follow.
            Assert.Contains("A       .DAT 5", output);
            Assert.Contains("B       .BIN 3", output);
            Assert.Contains("LONGERNAME.TXT 6", output);
            byte[] archive = File.ReadAllBytes(Path.Combine(dir, "out.gfs"));
            // The header is 4 + 3 × 22 = 70 bytes, and the padded data is 6 + 4 + 8 = 18 bytes,
            // giving 88.
            Assert.Equal(88, archive.Length);
            Assert.Equal(3, BigEndian(archive, 0));
            // Only 12 name bytes are stored, so LONGERNAME.TXT is cut to LONGERNAME.T.
            string[] names = { "A       .DAT", "B       .BIN", "LONGERNAME.T" };
            // Each file is zero-padded so the next offset is a multiple of four: 70 + 5 → 76, 76 +
            // 3 → 80, 80 + 6 → 88.
            int[] offsets = { 70, 76, 80 };
            int[] sizes = { 5, 3, 6 };
            for (int i = 0; i < 3; i++)
            {
                int entry = 4 + i * 22;
                Assert.Equal(names[i], Encoding.ASCII.GetString(archive, entry, 12));
                Assert.Equal(new byte[2], archive.Skip(entry + 12).Take(2));
                Assert.Equal(offsets[i], BigEndian(archive, entry + 14));
                Assert.Equal(sizes[i], BigEndian(archive, entry + 18));
            }
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 0, 6, 7, 8, 0, 9, 10, 11, 12, 13, 14, 0, 0 }, archive.Skip(70));
        }

        [Fact]
        public void MakegfsPacksFilesPast4MiB()
        {
            // A fixed seed keeps the 4 MiB content the same on every run.
            byte[] big = new byte[4 * 1024 * 1024];
            new Random(3).NextBytes(big);
            File.WriteAllBytes(Path.Combine(dir, "big.bin"), big);
            File.WriteAllLines(Path.Combine(dir, "list"), new[] { "big.bin" });

            (int code, _) = Run("makegfs", "list", "out.gfs");

            Assert.Equal(0, code);
            // Skipping 26 bytes passes the count and the single entry; 26 + 4194304 is 2 past a
            // multiple of four, hence two pad bytes.
            Assert.Equal(big.Concat(new byte[2]), File.ReadAllBytes(Path.Combine(dir, "out.gfs")).Skip(26));
        }

        [Fact]
        public void ApplygfsKeepsDestinationUpToOffsetAndAppendsInput()
        {
            byte[] dest = new byte[70000];
            new Random(1).NextBytes(dest);
            // i * 7 wraps modulo 256 when cast to a byte.
            byte[] input = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "dest"), dest);
            File.WriteAllBytes(Path.Combine(dir, "in.gfs"), input);

            (int code, _) = Run("applygfs", "dest", "1000", "in.gfs");

            Assert.Equal(0, code);
            // The destination is longer than the offset, so everything after byte 1000 is dropped.
            Assert.Equal(dest.Take(1000).Concat(input), File.ReadAllBytes(Path.Combine(dir, "dest")));
        }

        [Theory]
        [InlineData("makegfs", "Usage: makegfs.exe <files list> <output file>")]
        [InlineData("applygfs", "Usage: applygfs.exe <destination file> <offset> <inputfile>")]
        public void WrongArgumentCountPrintsUsageAndWritesNothing(string program, string usage)
        {
            (int code, string output) = Run(program, "out");

            // Even a usage error exits with 0, and the empty folder shows that no output file was
            // created.
            Assert.Equal(0, code);
            Assert.Contains(usage, output);
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }

        [Fact]
        public void ApplygfsFailsOnShortDestinationAndLeavesItUnchanged()
        {
            byte[] dest = new byte[100];
            new Random(2).NextBytes(dest);
            File.WriteAllBytes(Path.Combine(dir, "dest"), dest);
            File.WriteAllBytes(Path.Combine(dir, "in.gfs"), new byte[10]);

            (int code, _) = Run("applygfs", "dest", "65536", "in.gfs");

            // An offset of 65536 lies past the 100-byte destination, so the run must fail and
            // leave the destination untouched.
            Assert.NotEqual(0, code);
            Assert.Equal(dest, File.ReadAllBytes(Path.Combine(dir, "dest")));
        }
    }
}
