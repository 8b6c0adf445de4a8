using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace com.norvano.vw.tp
{
    /// <summary>
    /// Builds a VW-TD packet (request) and parses one (reply) into calls on callbackObj.
    /// Packet: &lt;VW-TD&gt;&lt;fw_context name="value" .../&gt;&lt;segment seq="n"&gt;&lt;In item="value" .../&gt;...&lt;/segment&gt;...&lt;/VW-TD&gt;;
    /// every record of a segment is an element named "I" + the segment's seq, its data items are attributes.
    /// </summary>
    public class Cxmlta
    {
        private const string RootName = "VW-TD";
        /// <summary>Element that holds the context values.</summary>
        private const string ContextName = "fw_context";
        /// <summary>Segment whose records are error messages.</summary>
        private const string ErrorSegmentName = "errordetails";

        /// <summary>Receives the callbacks of MTAParseMTD / MTAParseMTDBytes.</summary>
        public Idochandler callbackObj;

        private XmlDocument _doc;
        private XmlElement _context;
        private XmlElement _segment;
        private XmlElement _record;
        private string _bod;

        /// <summary>Starts a new, empty packet.</summary>
        public void MTARefreshMTD()
        {
            _doc = new XmlDocument();
            _context = _segment = _record = null;
            _bod = null;
        }

        /// <summary>Opens the packet's root element.</summary>
        public void MTABeginBODInst()
        {
            _doc.AppendChild(_doc.CreateElement(RootName));
        }

        /// <summary>Adds a context value.</summary>
        public void MTAAddContext(string name, string value)
        {
            if (_context == null)
            {
                _context = (XmlElement)_doc.DocumentElement.AppendChild(_doc.CreateElement(ContextName));
            }
            _context.SetAttribute(XmlConvert.EncodeLocalName(name), value ?? string.Empty);
        }

        /// <summary>Closes the context part.</summary>
        public void MTAEndContext()
        {
            _context = null;
        }

        /// <summary>Opens a segment; count is the number of records the caller adds.</summary>
        public void MTABeginSegment(string name, long count, string seq)
        {
            _segment = (XmlElement)_doc.DocumentElement.AppendChild(_doc.CreateElement(XmlConvert.EncodeLocalName(name)));
            _segment.SetAttribute("seq", seq ?? string.Empty);
        }

        /// <summary>Opens the next record of the open segment.</summary>
        public void MTAAddRecord()
        {
            _record = (XmlElement)_segment.AppendChild(_doc.CreateElement("I" + _segment.GetAttribute("seq")));
        }

        /// <summary>Adds a data item to the open record.</summary>
        public void MTAAddFieldToRecord(string name, string value)
        {
            _record.SetAttribute(XmlConvert.EncodeLocalName(name), value ?? string.Empty);
        }

        public void MTAEndRecord()
        {
            _record = null;
        }

        public void MTAEndSegment()
        {
            _segment = null;
        }

        /// <summary>Finishes the packet; MTAGetBOD returns it from now on.</summary>
        public void MTAEndBODInst()
        {
            _bod = _doc.OuterXml;
        }

        /// <summary>The finished packet text.</summary>
        public string MTAGetBOD()
        {
            return _bod;
        }

        /// <summary>Parses a packet, calling callbackObj for every part.</summary>
        public void MTAParseMTD(string mtd)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(mtd);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                XmlElement seg = node as XmlElement;
                if (seg == null)
                {
                    continue;
                }
                string name = XmlConvert.DecodeName(seg.LocalName);
                if (name == ContextName)
                {
                    foreach (XmlAttribute a in seg.Attributes)
                    {
                        callbackObj.GetContext(XmlConvert.DecodeName(a.LocalName), a.Value);
                    }
                    callbackObj.EndContext();
                    continue;
                }
                string seq = seg.GetAttribute("seq");
                XmlNodeList records = seg.SelectNodes("*");
                callbackObj.GetSegment(name, seq, records.Count);
                long recInst = 0;
                foreach (XmlElement rec in records)
                {
                    recInst++;
                    foreach (XmlAttribute a in rec.Attributes)
                    {
                        if (name == ErrorSegmentName)
                        {
                            callbackObj.GetErrorDetails(recInst, XmlConvert.DecodeName(a.LocalName), a.Value);
                        }
                        else
                        {
                            callbackObj.GetFieldValue(name, seq, XmlConvert.DecodeName(a.LocalName), a.Value, recInst);
                        }
                    }
                }
                if (name == ErrorSegmentName)
                {
                    callbackObj.EndErrorDetails();
                }
                else
                {
                    callbackObj.EndSegment(name);
                }
            }
        }

        /// <summary>
        /// Parses the reply of a zipped service: the GZip-compressed UTF-8 packet. A reporting
        /// service's reply is read the same way.
        /// </summary>
        public void MTAParseMTDBytes(byte[] mtd, bool reportingService)
        {
            using (GZipStream unzip = new GZipStream(new MemoryStream(mtd), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(unzip, Encoding.UTF8))
            {
                MTAParseMTD(reader.ReadToEnd());
            }
        }
    }
}
