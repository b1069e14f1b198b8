// The game's MusicXML reader and writer: bytes <-> XmlDocument <-> MusicXMLUtils.ScorePartwise <-> Score.
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace MusicScore
{
    public static class PrivarenMusicXmlParser
    {
        /// <summary>
        /// Built on first use and kept for the rest of the run, because constructing an
        /// XmlSerializer generates serialization code for the type. Every ScorePartwise read and
        /// write goes through this one instance.
        /// </summary>
        private static XmlSerializer _serializer;

        private static XmlSerializer Serializer
        {
            get { return _serializer ?? (_serializer = new XmlSerializer(typeof(MusicXMLUtils.ScorePartwise))); }
        }

        /// <summary>Reads an uncompressed MusicXML (score-partwise) document.</summary>
        public static Score LoadMusicXml(byte[] xmlBytes)
        {
            return GetScoreFromXmlDocument(GetXmlDocumentFromXmlBytes(xmlBytes));
        }

        /// <summary>Reads a compressed MusicXML (.mxl) file.</summary>
        public static Score LoadCompressedMusicXml(byte[] mxlBytes)
        {
            // A null result means the archive held no MusicXML document; any other bytes go
            // through the uncompressed path.
            byte[] xmlBytes = Utilities.ExtractMusicXmlFromCompressedMxl(mxlBytes);
            if (xmlBytes == null)
            {
                throw new InvalidMusicScoreException("No MusicXML document found in the compressed file.");
            }
            return LoadMusicXml(xmlBytes);
        }

        /// <summary>Parses the bytes as XML without fetching the MusicXML DTD.</summary>
        public static XmlDocument GetXmlDocumentFromXmlBytes(byte[] xmlBytes)
        {
            if (xmlBytes == null)
            {
                throw new ArgumentNullException("xmlBytes");
            }
            // The document and the reader both have their resolver cleared, so no external
            // resource named by the DOCTYPE is fetched.
            var document = new XmlDocument { XmlResolver = null };
            using (var stream = new MemoryStream(xmlBytes))
            using (var reader = new XmlTextReader(stream) { XmlResolver = null })
            {
                document.Load(reader);
            }
            return document;
        }

        public static Score GetScoreFromXmlDocument(XmlDocument xmlDocument)
        {
            var root = xmlDocument.DocumentElement;
            // The root name is checked first, so a timewise or foreign document fails with a clear
            // InvalidMusicScoreException rather than a serializer error.
            if (root == null || root.Name != "score-partwise")
            {
                throw new InvalidMusicScoreException("Not a partwise MusicXML document: " + (root == null ? "empty" : root.Name));
            }
            MusicXMLUtils.ScorePartwise scorePartwise;
            // XmlNodeReader walks the DOM that is already parsed, so the bytes are not parsed a
            // second time.
            using (var reader = new XmlNodeReader(xmlDocument))
            {
                scorePartwise = (MusicXMLUtils.ScorePartwise)Serializer.Deserialize(reader);
            }
            return new Score(scorePartwise);
        }

        public static byte[] SerializeXmlToBytes(object xmlObject, Encoding encoding)
        {
            // Any other type gets a new serializer on every call; only ScorePartwise reuses the
            // cached one.
            var serializer = xmlObject is MusicXMLUtils.ScorePartwise ? Serializer : new XmlSerializer(xmlObject.GetType());
            var namespaces = new XmlSerializerNamespaces();
            // Mapping an empty prefix to the empty namespace keeps the serializer from adding
            // xmlns:xsi and xmlns:xsd to the root.
            namespaces.Add(string.Empty, string.Empty);
            var settings = new XmlWriterSettings { Encoding = encoding, Indent = true };
            using (var stream = new MemoryStream())
            {
                // The writer is disposed before ToArray so that its buffered output is flushed
                // into the stream. The bytes begin with the encoding's preamble if the encoding
                // has one.
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    serializer.Serialize(writer, xmlObject, namespaces);
                }
                return stream.ToArray();
            }
        }
    }
}
