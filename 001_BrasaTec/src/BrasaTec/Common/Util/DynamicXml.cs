using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace BrasaTec.Common.Util
{
	/// <summary>
	/// An XML element read through dynamic members: attributes and leaf elements as strings,
	/// elements with children as nested objects, repeated elements as a List&lt;object&gt;. A member
	/// that isn't there reads as null.
	/// </summary>
	public class DynamicXml : DynamicObject
	{
		readonly Dictionary<string, object> _members = new Dictionary<string, object>();

		public static dynamic Parse(string xml) => new DynamicXml(XDocument.Parse(xml).Root);

		DynamicXml(XElement element)
		{
			foreach (var attribute in element.Attributes())
				_members[attribute.Name.LocalName] = attribute.Value;
			foreach (var group in element.Elements().GroupBy(child => child.Name.LocalName))
				_members[group.Key] = group.Count() > 1 ? group.Select(Convert).ToList() : Convert(group.First());
		}

		static object Convert(XElement element) => element.HasElements ? new DynamicXml(element) : element.Value;

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			_members.TryGetValue(binder.Name, out result);
			return true;
		}
	}
}
