using CysaRio.Acord.Serializers;
using CysaRio.Quoting.Framework.Services;
using System;
using System.Xml;

namespace CysaRio.AgencyPortal.Logic.Acord;
/// <summary>
/// Factory method that inheritors should override to create specialized serializers.
/// </summary>
public abstract class AbstractAcordSerializerFactory
{
	/// <summary>
	/// Picks a serializer from a CLR type; each concrete factory decides which types it can handle.
	/// </summary>
	public abstract AcordSerializer GetSerializer(Type type);
	/// <summary>
	/// Picks a serializer from an already loaded XML document rather than from a type.
	/// </summary>
	public abstract AcordSerializer GetSerializer(XmlDocument doc);
	/// <summary>
	/// The response builder receives the catalog service it should use to resolve catalog values.
	/// </summary>
	public abstract AbstractRateCallOneResponseBuilder GetResponseBuilder(CatalogService catalogs);
}
