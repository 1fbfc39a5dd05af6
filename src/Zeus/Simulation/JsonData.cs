using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using WyrmTale;

namespace Zeus.Simulation{
	/// <summary>
	/// Design data read from JSON: every public property with a ShowUnityProperty attribute is set
	/// from the value under the attribute's key, or from the attribute's default when the key is
	/// missing. Several properties may share a key; each reads the value as its own type.
	/// </summary>
	public class JsonData{
		public void FromJson(JSON json){
			foreach(PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)){
				var attribute = (ShowUnityPropertyAttribute)property.GetCustomAttributes(typeof(ShowUnityPropertyAttribute), true).FirstOrDefault();
				if(attribute == null){ continue; }

				object value = json[attribute.jsonKey];
				property.SetValue(this, value == null ? attribute.GetDefaultValue(property, GetType()) : ReadValue(property.PropertyType, value), null);
			}
		}

		private static object ReadValue(Type type, object value){
			var json = value as JSON;
			if(json != null){
				if(type.Equals(typeof(GridRect))){ return GridRect.FromJson(json); }
				if(type.Equals(typeof(Dictionary<string, string>))){
					return json.fields.ToDictionary(field => field.Key, field => Convert.ToString(field.Value, CultureInfo.InvariantCulture));
				}
				var data = (JsonData)Activator.CreateInstance(type);
				data.FromJson(json);
				return data;
			}

			if(type.IsArray){
				var items = (object[])value;
				Array array = Array.CreateInstance(type.GetElementType(), items.Length);
				for(int i = 0; i < items.Length; i++){
					array.SetValue(ReadValue(type.GetElementType(), items[i]), i);
				}
				return array;
			}

			string text = Convert.ToString(value, CultureInfo.InvariantCulture);
			if(type.Equals(typeof(Type))){
				return typeof(JsonData).Assembly.GetType(text);
			} else if(type.IsEnum){
				return Enum.Parse(type, text);
			} else if(type.Equals(typeof(TagSet))){
				return new TagSet(text);
			} else if(type.Equals(typeof(GridVector))){
				float[] val = text.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
				return new GridVector(val[0], val[1]);
			} else if(type.Equals(typeof(GridRect))){
				int[] val = text.Split(',').Select(v => int.Parse(v, CultureInfo.InvariantCulture)).ToArray();
				return new GridRect(){Left = val[0], Bottom = val[1], Right = val[2], Top = val[3]};
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
