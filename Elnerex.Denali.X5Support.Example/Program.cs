/*
 * Reads the map named by the first argument and prints its id, then its XML, to standard output. A
 * path ending in .xml, in any case, goes to X5XmlReader together with every other file under its
 * folder. Any other path is read as a zip archive by X5MmapReader. Either way the reader's map id
 * and its WriteTo method are handed to Print, and the optional --png flag reaches both readers.
 * The exit code is 2 without arguments, 1 when a reader throws InvalidDataException and 0
 * otherwise; other exceptions are not caught.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Elnerex.Denali.X5Support.Example
{
    /// <summary>
    /// Reads a map (.mmap, or a Document.xml whose binaries are the files beside it), prints its
    /// id and writes its Denali XML to standard output.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: mono Elnerex.Denali.X5Support.Example.exe <map.mmap | Document.xml> [--png]");
                return 2;
            }
            string path = args[0];
            // IndexOf must be above 0, so the flag only counts after the path: "map.mmap --png"
            // finds it at 1 and gives true, while a lone "--png" is taken as the path.
            bool isConvertImageToPng = Array.IndexOf(args, "--png") > 0;
            try
            {
                using (Stream stream = File.OpenRead(path))
                {
                    if (path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        using (X5XmlReader reader = new X5XmlReader(stream, ReadBinaries(path), isConvertImageToPng))
                        {
                            // GetMapId runs before Print is entered, so a map whose id cannot be
                            // read throws before the "Map id" line or any XML is written.
                            Print(reader.GetMapId(), reader.WriteTo);
                        }
                    }
                    else
                    {
                        using (X5MmapReader reader = new X5MmapReader(stream, isConvertImageToPng))
                        {
                            Print(reader.GetMapId(), reader.WriteTo);
                        }
                    }
                }
            }
            catch (InvalidDataException ex)
            {
                // Only InvalidDataException is turned into a message, prefixed with the path; I/O
                // errors such as a missing file still propagate.
                Console.Error.WriteLine("{0}: {1}", path, ex.Message);
                return 1;
            }
            return 0;
        }

        private static void Print(Guid mapId, Action<XmlWriter> writeTo)
        {
            Console.WriteLine("Map id: {0}", mapId);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Disposing the writer at the end of the block flushes the XML to the console; the
            // WriteLine after it ends the output with a newline.
            using (XmlWriter writer = XmlWriter.Create(Console.Out, settings))
            {
                writeTo(writer);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// The files under the folder of the Document.xml, by their path relative to it (as in a .mmap).
        /// </summary>
        private static Dictionary<string, byte[]> ReadBinaries(string documentPath)
        {
            // Resolving the full path first lets a bare "Document.xml" yield the current folder
            // rather than an empty directory name.
            string folder = Path.GetDirectoryName(Path.GetFullPath(documentPath));
            Dictionary<string, byte[]> binaries = new Dictionary<string, byte[]>();
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                // The document itself is left out by comparing against its full path, which
                // matches because the listed files are built from the same full folder.
                if (file != Path.GetFullPath(documentPath))
                {
                    binaries.Add(file.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'), File.ReadAllBytes(file));
                }
            }
            return binaries;
        }
    }
}
