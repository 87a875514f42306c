using CysaRio.Acord.Serializers;
using CysaRio.Quoting.Framework.Services;
using System;
using System.Xml;

namespace CysaRio.AgencyPortal.Logic.Acord;
/// <summary>
/// One ACORD version is handled, so every type and document gets the basic serializer.
/// </summary>
public class AcordSerializerFactory : AbstractAcordSerializerFactory
{
	public override AcordSerializer GetSerializer(Type type) => new BasicAcordSerializer();

	public override AcordSerializer GetSerializer(XmlDocument doc) => new BasicAcordSerializer();

	public override AbstractRateCallOneResponseBuilder GetResponseBuilder(CatalogService catalogs) => new RateCallOneResponseBuilder(catalogs);
}
