using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace Elnerex.Denali.X5Support.Tests
{
    [TestFixture]
    public class X5ReaderTests
    {
        /// <summary>
        /// The OId attribute carries this GUID as base64 of its byte array, so GetMapId must decode
        /// it back to an equal value.
        /// </summary>
        private static readonly Guid MapId = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

        /// <summary>
        /// A 2×1 image with a red and a blue pixel; the PNG test checks that pixel (1,0) is still
        /// blue after conversion, which the lossless BMP source allows.
        /// </summary>
        private static byte[] Bmp()
        {
            using (Bitmap bitmap = new Bitmap(2, 1))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.SetPixel(0, 0, Color.Red);
                bitmap.SetPixel(1, 0, Color.Blue);
                bitmap.Save(stream, ImageFormat.Bmp);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Passing withId as false leaves out the OId attribute, for the test that expects GetMapId
        /// to refuse such a map.
        /// </summary>
        private static string Map(string body, bool withId = true)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><ap:Map xmlns:ap=\"http://schemas.elnerex.com/MindManager/Application/2003\"" +
                " xmlns:cor=\"http://schemas.elnerex.com/MindManager/Core/2003\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                (withId ? " OId=\"" + Convert.ToBase64String(MapId.ToByteArray()) + "\"" : "") + ">" + body + "</ap:Map>";
        }

        private static string TopicImage(string data)
        {
            return "<ap:Topic><ap:OneImage><ap:Image><ap:ImageData>" + data + "</ap:ImageData></ap:Image></ap:OneImage></ap:Topic>";
        }

        private static string Uri(string name)
        {
            return "<cor:Uri xsi:nil=\"false\">mmarch://" + name + "</cor:Uri>";
        }

        private static MemoryStream Zip(Dictionary<string, byte[]> entries)
        {
            MemoryStream stream = new MemoryStream();
            using (ZipOutputStream zip = new ZipOutputStream(stream))
            {
                // With IsStreamOwner false, disposing the zip writer finishes the archive without
                // closing the MemoryStream, which is then rewound so the reader starts at byte 0.
                zip.IsStreamOwner = false;
                foreach (KeyValuePair<string, byte[]> entry in entries)
                {
                    zip.PutNextEntry(new ZipEntry(entry.Key));
                    zip.Write(entry.Value, 0, entry.Value.Length);
                }
            }
            stream.Position = 0;
            return stream;
        }

        private static string Output(Action<XmlWriter> writeTo)
        {
            StringBuilder output = new StringBuilder();
            // The writer must be disposed before ToString, or buffered output would be missing
            // from the string.
            using (XmlWriter writer = XmlWriter.Create(output))
            {
                writeTo(writer);
            }
            return output.ToString();
        }

        /// <summary>
        /// Returns every c:Data element in document order; the namespace manager comes back through
        /// the out parameter so callers can query m:Hash on the nodes.
        /// </summary>
        private static XmlNodeList DataElements(string output, out XmlNamespaceManager ns)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(output);
            ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("c", "http://schemas.elnerex.com/Denali/Core/2005");
            ns.AddNamespace("m", "http://schemas.elnerex.com/Denali/Model/2005");
            return doc.SelectNodes("//c:Data", ns);
        }

        private static string Sha256(byte[] bytes)
        {
            // BitConverter gives "AB-CD-…", and removing the dashes leaves uppercase hex such as
            // "ABCD…", the form the Hash attribute is compared with.
            return BitConverter.ToString(new SHA256Managed().ComputeHash(bytes)).Replace("-", "");
        }

        [Test]
        public void MmapGivesImageBytesWithHashNilForMissingBinaryAndMapId()
        {
            byte[] bmp = Bmp();
            // One image refers to an entry that exists and one to "bin/gone.bmp", which is not in
            // the archive.
            string document = Map(TopicImage(Uri("bin/a.bmp")) + TopicImage(Uri("bin/gone.bmp")));
            using (X5MmapReader reader = new X5MmapReader(Zip(new Dictionary<string, byte[]>
                { { "Document.xml", Encoding.UTF8.GetBytes(document) }, { "bin/a.bmp", bmp } })))
            {
                XmlNamespaceManager ns;
                XmlNodeList data = DataElements(Output(reader.WriteTo), out ns);

                Assert.AreEqual(2, data.Count);
                Assert.AreEqual(Convert.ToBase64String(bmp), data[0].InnerText);
                Assert.AreEqual(Sha256(bmp), data[0].SelectSingleNode("@m:Hash", ns).Value);
                // A binary missing from the archive still yields a Data element, marked
                // xsi:nil="true", with empty text and no Hash.
                Assert.AreEqual("true", ((XmlElement)data[1]).GetAttribute("nil", "http://www.w3.org/2001/XMLSchema-instance"));
                Assert.AreEqual("", data[1].InnerText);
                Assert.IsNull(data[1].SelectSingleNode("@m:Hash", ns));
                Assert.AreEqual(MapId, reader.GetMapId());
            }
        }

        [Test]
        public void PngConversionAppliesToTopicAndBackgroundImagesOnly()
        {
            byte[] bmp = Bmp();
            // Four images: a topic image and a background image from the archive, an inline base64
            // topic image, and an attachment from the archive.
            string document = Map(
                TopicImage(Uri("a.bmp")) +
                "<ap:StyleGroup><ap:BackgroundImageData>" + Uri("b.bmp") + "</ap:BackgroundImageData></ap:StyleGroup>" +
                TopicImage("<cor:Base64>" + Convert.ToBase64String(bmp) + "</cor:Base64>") +
                "<ap:Topic><ap:Attachments><ap:Attachment>" + Uri("c.bmp") + "</ap:Attachment></ap:Attachments></ap:Topic>");
            using (X5MmapReader reader = new X5MmapReader(Zip(new Dictionary<string, byte[]>
                { { "Document.xml", Encoding.UTF8.GetBytes(document) }, { "a.bmp", bmp }, { "b.bmp", bmp }, { "c.bmp", bmp } }), true))
            {
                XmlNamespaceManager ns;
                XmlNodeList data = DataElements(Output(reader.WriteTo), out ns);

                Assert.AreEqual(4, data.Count);
                // The first three Data elements must decode as PNG with the blue pixel intact;
                // only the first two, which come from the archive, are checked for a hash of the
                // PNG bytes.
                for (int i = 0; i < 3; i++)
                {
                    byte[] png = Convert.FromBase64String(data[i].InnerText);
                    using (Image image = Image.FromStream(new MemoryStream(png)))
                    {
                        Assert.AreEqual(ImageFormat.Png.Guid, image.RawFormat.Guid, "Data " + i);
                        Assert.AreEqual(Color.Blue.ToArgb(), ((Bitmap)image).GetPixel(1, 0).ToArgb());
                    }
                    if (i < 2)
                    {
                        Assert.AreEqual(Sha256(png), data[i].SelectSingleNode("@m:Hash", ns).Value);
                    }
                }
                // The attachment is written as the original BMP bytes, so the conversion does not
                // reach attachments.
                Assert.AreEqual(Convert.ToBase64String(bmp), data[3].InnerText);
            }
        }

        [Test]
        public void ZipWithoutDocumentAndMapWithoutIdAreRefused()
        {
            // An archive with no Document.xml entry is refused as soon as the reader is
            // constructed.
            Assert.Throws<InvalidDataException>(() => new X5MmapReader(Zip(new Dictionary<string, byte[]> { { "a.bmp", Bmp() } })));

            using (X5MmapReader reader = new X5MmapReader(Zip(new Dictionary<string, byte[]>
                { { "Document.xml", Encoding.UTF8.GetBytes(Map(TopicImage(Uri("a.bmp")), false)) } })))
            {
                // A map without OId is accepted by the constructor and refused only when its id is
                // asked for.
                Assert.Throws<InvalidDataException>(() => reader.GetMapId());
            }

            // Elements outside the map namespaces are refused when writing, not when the reader is
            // created.
            using (X5XmlReader reader = new X5XmlReader(new MemoryStream(Encoding.UTF8.GetBytes("<Map><Topic/></Map>"))))
            {
                Assert.Throws<InvalidDataException>(() => Output(reader.WriteTo));
            }
        }

        [Test]
        public void XmlReaderWithBinariesWritesWhatTheMmapReaderWrites()
        {
            byte[] bmp = Bmp();
            // The same document bytes go through both readers, and the outputs are compared as
            // whole strings.
            byte[] document = Encoding.UTF8.GetBytes(Map(TopicImage(Uri("bin/a.bmp")) + TopicImage(Uri("bin/gone.bmp"))));
            string expected;
            using (X5MmapReader reader = new X5MmapReader(Zip(new Dictionary<string, byte[]>
                { { "Document.xml", document }, { "bin/a.bmp", bmp } })))
            {
                expected = Output(reader.WriteTo);
            }

            using (X5XmlReader reader = new X5XmlReader(new MemoryStream(document),
                new Dictionary<string, byte[]> { { "bin/a.bmp", bmp } }))
            {
                Assert.AreEqual(expected, Output(reader.WriteTo));
                Assert.AreEqual(MapId, reader.GetMapId());
            }
        }
    }
}
