// Part of the stand-in for the application server: how it runs a service. It keeps, in memory for the
// life of the process, the records of every segment it is sent (per component and segment name) and
// answers with every segment it holds for the component, the request's included, context
// txnoutcome 105. A service named by <failservice> in the data file answers with an error instead.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using com.norvano.vw.tp;

namespace Norvano.VW.RT.Communicator
{
    internal sealed class PacketSegment
    {
        public string Name;
        public string Seq;
        public List<List<KeyValuePair<string, string>>> Records = new List<List<KeyValuePair<string, string>>>();

        public PacketSegment(string name, string seq)
        {
            Name = name;
            Seq = seq;
        }

        /// <summary>Adds a record from name, value, name, value...</summary>
        public PacketSegment Add(params string[] namesAndValues)
        {
            List<KeyValuePair<string, string>> record = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                record.Add(new KeyValuePair<string, string>(namesAndValues[i], namesAndValues[i + 1]));
            Records.Add(record);
            return this;
        }
    }

    internal static class ServiceStore
    {
        private const string Success = "105";
        private const string Failure = "0";
        private static readonly Dictionary<string, Dictionary<string, PacketSegment>> Held = new Dictionary<string, Dictionary<string, PacketSegment>>();

        /// <summary>Runs the service request packet <paramref name="inTD"/> and returns the reply packet.</summary>
        public static string Process(string inTD)
        {
            RequestReader request = new RequestReader();
            Cxmlta parser = new Cxmlta();
            parser.callbackObj = request;
            parser.MTAParseMTD(inTD);
            string component, service;
            request.Context.TryGetValue("Component", out component);
            request.Context.TryGetValue("Service", out service);

            XElement failure = StandInData.Load().Elements("failservice")
                .FirstOrDefault(f => StandInData.Same(StandInData.Attr(f, "component"), component) && StandInData.Same(StandInData.Attr(f, "service"), service));
            if (failure != null)
                return ErrorReply(StandInData.Attr(failure, "message"), service);

            List<PacketSegment> reply;
            lock (Held)
            {
                string key = (component ?? string.Empty).ToUpperInvariant();
                Dictionary<string, PacketSegment> segments;
                if (!Held.TryGetValue(key, out segments))
                    Held[key] = segments = new Dictionary<string, PacketSegment>();
                foreach (PacketSegment segment in request.Segments)
                    segments[segment.Name] = segment;
                reply = segments.Values.ToList();
            }
            return Build(Success, reply);
        }

        /// <summary>A reply that fails with one error record carrying <paramref name="message"/>.</summary>
        public static string ErrorReply(string message, string source)
        {
            PacketSegment errors = new PacketSegment("errordetails", "0").Add("errorno", "1", "errordesc", message, "errorsource", source ?? string.Empty,
                "correctiveaction", string.Empty, "severity", "5", "focusdatasegment", string.Empty, "focusdataitem", string.Empty, "focusdatainstance", string.Empty);
            return Build(Failure, new[] { errors });
        }

        /// <summary>A successful reply (txnoutcome 105) with the given segments.</summary>
        public static string Reply(params PacketSegment[] segments)
        {
            return Build(Success, segments);
        }

        private static string Build(string outcome, IEnumerable<PacketSegment> segments)
        {
            Cxmlta builder = new Cxmlta();
            builder.MTARefreshMTD();
            builder.MTABeginBODInst();
            builder.MTAAddContext("txnoutcome", outcome);
            builder.MTAEndContext();
            foreach (PacketSegment segment in segments)
            {
                builder.MTABeginSegment(segment.Name, segment.Records.Count, segment.Seq);
                foreach (List<KeyValuePair<string, string>> record in segment.Records)
                {
                    builder.MTAAddRecord();
                    foreach (KeyValuePair<string, string> field in record)
                        builder.MTAAddFieldToRecord(field.Key, field.Value);
                    builder.MTAEndRecord();
                }
                builder.MTAEndSegment();
            }
            builder.MTAEndBODInst();
            return builder.MTAGetBOD();
        }

        /// <summary>Collects the context and the segments of a request packet.</summary>
        private sealed class RequestReader : Idochandler
        {
            public readonly Dictionary<string, string> Context = new Dictionary<string, string>();
            public readonly List<PacketSegment> Segments = new List<PacketSegment>();

            public void GetContext(string name, string value) { Context[name] = value; }
            public void EndContext() { }
            public void GetSegment(string name, string seq, long count)
            {
                PacketSegment segment = new PacketSegment(name, seq);
                for (long i = 0; i < count; i++)
                    segment.Add();
                Segments.Add(segment);
            }

            public void EndSegment(string name) { }
            public void GetErrorDetails(long record, string name, string value) { }
            public void EndErrorDetails() { }

            public void GetFieldValue(string segmentName, string seq, string name, string value, long record)
            {
                Segments[Segments.Count - 1].Records[(int)record - 1].Add(new KeyValuePair<string, string>(name, value));
            }
        }
    }
}
