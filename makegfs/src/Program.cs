/*
 * Packs the files named in a list into one archive made of a 4-byte big-endian file count, a
 * 22-byte directory entry per file, and then the file contents. Main sorts the list, reads each
 * path, and stores an uppercase padded name, the size and the path in nem. It then fills one
 * growing buffer with the count, the entries and the data, tracking the write position in
 * next_file_write, and writes the filled part to the output file.
 */
using System;
using System.IO;

namespace makegfs
{
    class Program
    {
        static void Main(string[] args)
        {
            byte[] buffer = new byte[4 * 1024 * 1024];
            string[,] nem = new String[65535, 4];
            System.Console.WriteLine("MakeGFS 1.0 by jalviVel");
            if (args.Length != 2)
            {
                System.Console.WriteLine("Usage: makegfs.exe <files list> <output file>");
            }
            else
            {
                //initializing..
                int index = 0;
                int next_file_write = 0;
                //collecting files..
                string[] files = File.ReadAllLines(args[0]);
                Array.Sort(files);
                // The list file is overwritten in sorted order and then reread, so entries and
                // data follow alphabetical order of the paths.
                File.WriteAllLines(args[0], files);
                StreamReader sr = new StreamReader(args[0]);
                string line, putOut;
                while ((line = sr.ReadLine()) != null)
                {
                    putOut = line.ToLower();
                    // Spaces are inserted before the last four characters until the part before
                    // them is 8 long; for a.txt this gives "a       .txt", 12 characters, matching
                    // the 12-byte name field.
                    if (putOut.Replace(putOut.Substring(putOut.Length - 4, 4), "").Length < 8)
                    {
                        int i = putOut.Replace(putOut.Substring(putOut.Length - 4, 4), "").Length;
                        while (i < 8)
                        {
                            putOut = putOut.Replace(putOut.Substring(putOut.Length - 4, 4), "") + " " + putOut.Substring(putOut.Length - 4, 4);
                            i++;
                        }
                    }
                    nem[index, 0] = putOut.ToUpper();
                    FileInfo fi = new FileInfo(line);
                    nem[index, 1] = fi.Length.ToString();
                    nem[index, 2] = line;
                    System.Console.WriteLine(nem[index, 0] + " " + nem[index, 1]);
                    index++;
                }
                // File data starts right after the directory; for 3 files that is 3*22+4 = 70.
                next_file_write = index * 22 + 4;

                //processing..
                byte[] searcher = BitConverter.GetBytes(index);
                // Copying the BitConverter bytes backwards into offsets 3 down to 0 stores the
                // count big-endian on a little-endian machine.
                for (int i = 3; i > 3 - searcher.Length; i--)
                {
                    buffer[i] = searcher[3 - i];
                }
                for (int i = 0; i < index; i++)
                {
                    for (int j = 0; j < 12; j++)
                    {
                        buffer[4 + i * 22 + j] = (byte)nem[i, 0][j];
                    }

                    // Every file after the first starts on a 4-byte boundary, and three
                    // single-step increments always reach one; if the first file ends at 75, the
                    // second starts at 76.
                    if (i > 0)
                    {
                        if (next_file_write % 4 == 0) { } else next_file_write++;
                        if (next_file_write % 4 == 0) { } else next_file_write++;
                        if (next_file_write % 4 == 0) { } else next_file_write++;
                    }

                    // Entry bytes 14-17 hold the data offset and bytes 18-21 the size, both
                    // big-endian, while bytes 12-13 stay zero.
                    searcher = BitConverter.GetBytes(next_file_write);
                    for (int j = 0; j < searcher.Length; j++)
                    {
                        buffer[4 + i * 22 + 17 - j] = searcher[j];
                    }
                    searcher = BitConverter.GetBytes(Convert.ToInt32(nem[i, 1]));
                    for (int j = 0; j < searcher.Length; j++)
                    {
                        buffer[4 + i * 22 + 21 - j] = searcher[j];
                    }
                    byte[] fileread = File.ReadAllBytes(nem[i, 2]);
                    // The buffer doubles when the files pass 4 MiB, with 3 spare bytes for the end padding.
                    if (buffer.Length < next_file_write + fileread.Length + 3)
                    {
                        Array.Resize(ref buffer, Math.Max(buffer.Length * 2, next_file_write + fileread.Length + 3));
                    }
                    for (int j = 0; j < fileread.Length; j++)
                    {
                        buffer[next_file_write + j] = fileread[j];
                    }
                    next_file_write += fileread.Length;
                }

                // The total length is rounded up to a multiple of 4, and the added bytes are zero
                // from the buffer.
                if (next_file_write % 4 == 0) { } else next_file_write++;
                if (next_file_write % 4 == 0) { } else next_file_write++;
                if (next_file_write % 4 == 0) { } else next_file_write++;
                //writing file..
                FileStream fs = new FileStream(args[1], FileMode.Create, FileAccess.Write);
                // Only the filled prefix of the buffer is written.
                fs.Write(buffer, 0, next_file_write);
                fs.Close();
                sr.Close();
            }
        }
    }
}
