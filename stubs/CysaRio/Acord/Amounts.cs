// Stand-in for the maker's CysaRio.Acord library: the amount and distance elements, each a single value.
namespace CysaRio.Acord
{
    public class InstallmentAmt
    {
        public string Amt { get; set; }
    }

    public class FullTermAmt
    {
        public string Amt { get; set; }
    }

    public class CostNewAmt
    {
        public string Amt { get; set; }
    }

    public class CurrentTermAmt
    {
        public string Amt { get; set; }
    }

    public class FormatCurrencyAmt
    {
        public string Amt { get; set; }
    }

    public class EstimatedAnnualDistance
    {
        public string NumUnits { get; set; }
    }

    public class DistanceOneWay
    {
        public string NumUnits { get; set; }
    }

    public class OdometerReading
    {
        public string NumUnits { get; set; }
    }
}
