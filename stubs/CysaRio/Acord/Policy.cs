// Stand-in for the maker's CysaRio.Acord library: the policy term and payment options.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CysaRio.Acord
{
    public class PersPolicy
    {
        public ContractTerm ContractTerm { get; set; }
        [XmlElement("PaymentOption")]
        public List<PaymentOption> PaymentOption { get; set; }
    }

    public class ContractTerm
    {
        public string EffectiveDt { get; set; }
        public DurationPeriod DurationPeriod { get; set; }
    }

    public class DurationPeriod
    {
        public string NumUnits { get; set; }
        public string UnitMeasurementCd { get; set; }
    }

    public class PaymentOption
    {
        public string Description { get; set; }
        public string DownPaymentPct { get; set; }
        public string NumPayments { get; set; }
        public string TotalPremium { get; set; }
        [XmlElement("InstallmentInfo")]
        public List<InstallmentInfo> InstallmentInfo { get; set; }
    }

    public class InstallmentInfo
    {
        public string InstallmentNumber { get; set; }
        public InstallmentAmt InstallmentAmt { get; set; }
    }
}
