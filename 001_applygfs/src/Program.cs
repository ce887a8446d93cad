using System;
using System.IO;

namespace applygfs
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("ApplyGFS 2.0 by ExampleAuthor");
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: applygfs.exe <destination file> <offset> <inputfile>");
                return;
            }
            FileInfo inputFile = new FileInfo(args[2]);
            long inputLen = inputFile.Length;
            // Output is the 64 KiB header plus the whole input, so a 1000-byte input gives 66536
            // bytes.
            byte[] outDat = new byte[inputLen + 65536];
            byte[] dest = File.ReadAllBytes(args[0]);
            byte[] src = File.ReadAllBytes(args[2]);
            // A destination shorter than 65536 bytes throws here, before anything is written.
            for (int i = 0; i < 65536; i++)
            {
                outDat[i] = dest[i];
            }
            for (int i = 65536; i < inputLen + 65536; i++)
            {
                outDat[i] = src[i - 65536];
            }
            // Destination bytes past 64 KiB are discarded.
            File.WriteAllBytes(args[0], outDat);
        }
    }
}
