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
            int offset = Convert.ToInt32(args[1]);
            // Output is the destination's first <offset> bytes plus the whole input, so a 1000-byte
            // input at offset 65536 gives 66536 bytes.
            byte[] outDat = new byte[inputLen + offset];
            byte[] dest = File.ReadAllBytes(args[0]);
            byte[] src = File.ReadAllBytes(args[2]);
            // A destination shorter than the offset throws here, before anything is written.
            for (int i = 0; i < offset; i++)
            {
                outDat[i] = dest[i];
            }
            for (int i = offset; i < inputLen + offset; i++)
            {
                outDat[i] = src[i - offset];
            }
            // Destination bytes past the offset are discarded.
            File.WriteAllBytes(args[0], outDat);
        }
    }
}
