using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Engine.Utils
{
	/// <summary>
	/// Shows a list in the editor's property grid as its count, such as "Count: 2".
	/// </summary>
	public class CollectionTypeConverter : TypeConverter
	{
		public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value,
			Type destinationType )
		{
			ICollection collection = value as ICollection;
			if ( destinationType == typeof( string ) && collection != null )
				return "Count: " + collection.Count.ToString();
			return base.ConvertTo( context, culture, value, destinationType );
		}
	}
}
