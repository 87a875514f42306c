/*
 * Supplies an ACORD serializer for the ACORD root type with no attribute overrides, registered
 * once in the static constructor.
 */
using System.Xml.Serialization;
using CysaRio.Acord;
using CysaRio.Acord.Serializers;

namespace CysaRio.AgencyPortal.Logic.Acord
{
	public class BasicAcordSerializer : AcordSerializer
	{
		static BasicAcordSerializer()
		{
			RegisterSerializer(typeof(BasicAcordSerializer), BuildSerializer(typeof(ACORD), new XmlAttributeOverrides(), []));
		}
	}
}
