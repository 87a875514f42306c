// Stand-in for the maker's CysaRio.Acord library: the ACORD document root, service envelopes and status.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CysaRio.Acord
{
    /// <summary>
    /// Root of an ACORD document: a request envelope on the way in, a response envelope on the way out.
    /// </summary>
    [XmlRoot("ACORD")]
    public class ACORD
    {
        public InsuranceSvcRq InsuranceSvcRq { get; set; }
        public InsuranceSvcRs InsuranceSvcRs { get; set; }
    }

    public class InsuranceSvcRq
    {
        public PersAutoPolicyQuoteInqRq PersAutoPolicyQuoteInqRq { get; set; }
    }

    public class InsuranceSvcRs
    {
        public string RqUID { get; set; }
        public PersAutoPolicyQuoteInqRs PersAutoPolicyQuoteInqRs { get; set; }
    }

    public class PersAutoPolicyQuoteInqRq
    {
        public Producer Producer { get; set; }
        [XmlElement("InsuredOrPrincipal")]
        public List<InsuredOrPrincipal> InsuredOrPrincipal { get; set; }
        public PersPolicy PersPolicy { get; set; }
        [XmlElement("Location")]
        public List<Location> Location { get; set; }
        public PersAutoLineBusiness PersAutoLineBusiness { get; set; }
    }

    public class PersAutoPolicyQuoteInqRs
    {
        public string RqUID { get; set; }
        [XmlElement("MsgStatus")]
        public List<MsgStatus> MsgStatus { get; set; }
        public PersPolicy PersPolicy { get; set; }
        public PersAutoLineBusiness PersAutoLineBusiness { get; set; }
    }

    public class MsgStatus
    {
        public string MsgStatusCd { get; set; }
        public string MsgErrorCd { get; set; }
        public ExtendedStatus ExtendedStatus { get; set; }
    }

    public class ExtendedStatus
    {
        [XmlElement("ExtendedStatusDesc")]
        public List<string> ExtendedStatusDesc { get; set; }
    }
}
