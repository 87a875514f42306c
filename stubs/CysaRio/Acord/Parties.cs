// Stand-in for the maker's CysaRio.Acord library: parties, names, addresses and contact details.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CysaRio.Acord
{
    public class Producer
    {
        public ProducerInfo ProducerInfo { get; set; }
    }

    public class ProducerInfo
    {
        public string ContractNumber { get; set; }
    }

    public class InsuredOrPrincipal
    {
        public GeneralPartyInfo GeneralPartyInfo { get; set; }
        public InsuredOrPrincipalInfo InsuredOrPrincipalInfo { get; set; }
    }

    public class InsuredOrPrincipalInfo
    {
        public PersonInfo PersonInfo { get; set; }
    }

    public class PersonInfo
    {
        public string GenderCd { get; set; }
        public string BirthDt { get; set; }
        public string MaritalStatusCd { get; set; }
        public string OccupationClassCd { get; set; }
    }

    public class GeneralPartyInfo
    {
        public NameInfo NameInfo { get; set; }
        [XmlElement("Addr")]
        public List<Addr> Addr { get; set; }
        public Communications Communications { get; set; }
    }

    public class NameInfo
    {
        public PersonName PersonName { get; set; }
        public CommlName CommlName { get; set; }
    }

    public class PersonName
    {
        public string Surname { get; set; }
        public string GivenName { get; set; }
        public string OtherGivenName { get; set; }
    }

    public class CommlName
    {
        public string CommercialName { get; set; }
    }

    public class Communications
    {
        [XmlElement("PhoneInfo")]
        public List<PhoneInfo> PhoneInfo { get; set; }
        [XmlElement("EmailInfo")]
        public List<EmailInfo> EmailInfo { get; set; }
    }

    public class PhoneInfo
    {
        public string PhoneTypeCd { get; set; }
        public string CommunicationUseCd { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class EmailInfo
    {
        public string EmailAddr { get; set; }
    }

    public class Addr
    {
        public string AddrTypeCd { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string City { get; set; }
        public string StateProvCd { get; set; }
        public string PostalCode { get; set; }
        public string County { get; set; }
    }

    public class Location
    {
        public Addr Addr { get; set; }
    }

    public class AdditionalInterest
    {
        public GeneralPartyInfo GeneralPartyInfo { get; set; }
        public AdditionalInterestInfo AdditionalInterestInfo { get; set; }
    }

    public class AdditionalInterestInfo
    {
        public string NatureInterestCd { get; set; }
    }
}
