using System;
using System.Collections.Generic;
using System.Xml;

namespace com.norvano.vw.tp
{
    /// <summary>
    /// Holds an unpacked VW-TD packet (see Cxmlta) for reading record by record: point at a
    /// record of a segment with MTASetRecordPtr, then read its data items with MTAGetFieldValue.
    /// Segment names are matched ignoring case; records are numbered from 1.
    /// </summary>
    [Serializable]
    public class Cmtdstore
    {
        private Dictionary<string, List<Dictionary<string, string>>> _segments = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _current;

        /// <summary>Reads a packet, replacing what the store held.</summary>
        public void MTAUnpackBOD(string bod)
        {
            _segments.Clear();
            _current = null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(bod);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                XmlElement el = node as XmlElement;
                if (el == null)
                {
                    continue;
                }
                List<Dictionary<string, string>> records = new List<Dictionary<string, string>>();
                foreach (XmlElement rec in el.SelectNodes("*"))
                {
                    Dictionary<string, string> items = new Dictionary<string, string>();
                    foreach (XmlAttribute a in rec.Attributes)
                    {
                        items[XmlConvert.DecodeName(a.LocalName)] = a.Value;
                    }
                    records.Add(items);
                }
                _segments[XmlConvert.DecodeName(el.LocalName)] = records;
            }
        }

        /// <summary>Number of records of a segment; 0 when the packet has no such segment.</summary>
        public int MTAGetRecordCount(string segmentName)
        {
            List<Dictionary<string, string>> records;
            return _segments.TryGetValue(segmentName, out records) ? records.Count : 0;
        }

        /// <summary>Points at record recordNo (from 1) of a segment.</summary>
        public void MTASetRecordPtr(string segmentName, int recordNo)
        {
            _current = _segments[segmentName][recordNo - 1];
        }

        /// <summary>A data item of the current record; "" when the record lacks it.</summary>
        public string MTAGetFieldValue(string fieldName)
        {
            string value;
            return _current.TryGetValue(fieldName, out value) ? value : string.Empty;
        }
    }
}
