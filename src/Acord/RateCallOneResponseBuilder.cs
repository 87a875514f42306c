using CysaRio.Acord.Serializers;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Acord
{
	/// <summary>
	/// Builds the Rate Call One reply with the basic ACORD serializer.
	/// </summary>
	public class RateCallOneResponseBuilder : AbstractRateCallOneResponseBuilder
	{
		public RateCallOneResponseBuilder(CatalogService catalogs) : base(catalogs)
		{
		}

		protected override AcordSerializer GetSerializer() => new BasicAcordSerializer();
	}
}
