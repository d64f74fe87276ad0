/*
 * Lets a type converter present an object's properties sorted by PropertyOrderAttribute, for
 * property grids that use this converter.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace TelvoTix
{
	/// <summary>
	/// Orders a property grid's properties by their PropertyOrder.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyOrderAttribute : Attribute
	{
		public int Order { get; private set; }

		public PropertyOrderAttribute(int order)
		{
			Order = order;
		}
	}

	public class PropertySorter : ExpandableObjectConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			var properties = TypeDescriptor.GetProperties(value, attributes);
			// OrderBy is stable, so properties with equal Order, or none (counted as 0), keep
			// their descriptor order; Sort then arranges the collection by this name list.
			var names = properties.Cast<PropertyDescriptor>()
				.OrderBy(property => (property.Attributes[typeof(PropertyOrderAttribute)] as PropertyOrderAttribute)?.Order ?? 0)
				.Select(property => property.Name)
				.ToArray();
			return properties.Sort(names);
		}
	}
}
