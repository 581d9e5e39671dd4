// Stand-in for the Player renderer, Elnerex.MapPlayer.Exporter.DocumentGenerator: instead of
// rendering a Player document (PDF or SWF) it writes, at the given name, a plain text file made
// from the map XML it receives: a line naming the format and the player, then that XML.
using System.IO;

namespace Elnerex.MapPlayer.Exporter
{
    public static class DocumentGenerator
    {
        public static void CreatePDFfromMapXML(string mapXml, string fileName, string playerPath)
        {
            Write("PDF", mapXml, fileName, playerPath);
        }

        public static void CreateSWFfromMapXml(string mapXml, string fileName, string playerPath)
        {
            Write("SWF", mapXml, fileName, playerPath);
        }

        /// <summary>
        /// Gives the path of a file of this name in the temp folder.
        /// </summary>
        public static string GetTempFilePathfromFileName(string fileName)
        {
            return Path.Combine(Path.GetTempPath(), fileName);
        }

        private static void Write(string format, string mapXml, string fileName, string playerPath)
        {
            // The player goes into every Player document, so a missing player fails the export.
            long playerLength = new FileInfo(playerPath).Length;
            File.WriteAllText(fileName, "Elnerex Player " + format + " document, player " + playerPath
                + " (" + playerLength + " bytes)\n" + mapXml);
        }
    }
}
