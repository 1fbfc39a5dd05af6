/*
 * Attributes that describe how a property is shown in editors and loaded from JSON config, each
 * tied to a JSON key with an optional default. GetDefaultValue turns the stored default, usually a
 * string, into a value of the property's type. Subclasses add selector data such as ranges, table
 * names, file filters or lists of type names, and some override the default to always return null.
 * ShowComponentDataAttribute also decides through reflection whether a property should be shown,
 * based on which Type another property holds.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

using log4net;

namespace Zeus.Simulation{
	public class ShowUnityPropertyAttribute : Attribute{
		private static readonly ILog logger = LogManager.GetLogger(typeof(ShowUnityPropertyAttribute));

		/// <summary>
		/// Holds the description argument given to the constructor.
		/// </summary>
		public string comment;
		public string jsonKey;
		/// <summary>
		/// Usually a string that GetDefaultValue parses. It can also be an enum value or
		/// SpecialFlags.emptyArray.
		/// </summary>
		public object defaultValue;

		public enum SpecialFlags { emptyArray }

		public ShowUnityPropertyAttribute(string jsonKey, object defaultValue = null, string description = null){
			this.jsonKey = jsonKey;
			this.defaultValue = defaultValue;
			this.comment = description;
		}

		/// <summary>
		/// With no default, a reference-type property gets null, and a value-type property logs an
		/// error and gets its zero value through Activator.CreateInstance.
		/// </summary>
		public virtual object GetDefaultValue(PropertyInfo property, Type contextType){
			Type propertyType = property.PropertyType;
			
			if(defaultValue == null){
				if(!propertyType.IsValueType){ return null; }
				else{
					logger.ErrorFormat("Value for json key '{0}' in {1} {2}.{3} is not set in configuration and no default value was specified", jsonKey, propertyType, contextType, property.Name);
					if(propertyType.IsValueType){
						return Activator.CreateInstance(propertyType);
					} else if(propertyType.IsArray) {
						return Array.CreateInstance(propertyType.GetElementType(), 0);
					} else if(propertyType.Equals(typeof(TagSet))){
						return new TagSet(string.Empty);
					} else if(propertyType.Equals(typeof(GridVector))){
						return new GridVector(0, 0);
					} else if(propertyType.Equals(typeof(GridRect[]))){
						return new GridRect[0];
					} else if(propertyType.Equals(typeof(GridRect))){
						return new GridRect(){Left = 0, Bottom = 0, Right = 0, Top = 0};
					} else { return null; }
				}
			}
			
			// An enum default that already has the property's type is returned as is, without any
			// parsing.
			if(propertyType.Equals(typeof(System.Enum)) || (propertyType.IsEnum && propertyType.IsInstanceOfType(defaultValue))){
				return defaultValue;
			}
			
			
			// SpecialFlags.emptyArray gives a zero-length array of the property's element type, so
			// it only suits array properties.
			if(defaultValue.GetType().Equals(typeof(SpecialFlags)) && (SpecialFlags)defaultValue == SpecialFlags.emptyArray){
				return Array.CreateInstance(propertyType.GetElementType(), 0);
			}

			
			if(propertyType.IsEnum){
				// Any other enum default is treated as a member name and parsed by name.
				return Enum.Parse(propertyType, (string)defaultValue);
			} else if(propertyType.Equals(typeof(TagSet))){
				return new TagSet((string)defaultValue);
			} else if(propertyType.Equals(typeof(GridVector))){
				if(defaultValue == null){ return new GridVector(0, 0); }
				try {
					// The expected format is "x,y". For example, "3,4" gives GridVector(3, 4). A
					// malformed string logs the error and gives (0, 0).
					string[] val = ((string)defaultValue).Split(',');
					return new GridVector(int.Parse(val[0]), int.Parse(val[1]));
				} catch (Exception e) {
					logger.Error("Failed to parse default value", e);
					return new GridVector(0, 0);
				}
			} else if(propertyType.Equals(typeof(GridRect[]))){
				// The default string is ignored here, and the result is always an empty array.
				return new GridRect[0];
			} else if(propertyType.Equals(typeof(GridRect))){
				if(defaultValue == null){ return new GridRect(){Left = 0, Bottom = 0, Right = 0, Top = 0}; }
				try {
					// The expected format is "left,bottom,right,top". For example, "0,0,5,2" gives
					// Left 0, Bottom 0, Right 5, Top 2.
					string[] val = ((string)defaultValue).Split(',');
					return new GridRect(){Left = int.Parse(val[0]), Bottom = int.Parse(val[1]), Right = int.Parse(val[2]), Top = int.Parse(val[3])};
				} catch (Exception e) {
					logger.Error("Failed to parse default value", e);
					return new GridRect(){Left = 0, Bottom = 0, Right = 0, Top = 0};
				}
			} else {
				// Anything else, such as an int property with the default "7", is converted
				// through Convert.ChangeType.
				return Convert.ChangeType(defaultValue, propertyType);
			}
		}
		
		public override string ToString(){
			// Uses the runtime type name, so a subclass prints its own name followed by the JSON
			// key.
			StringBuilder builder = new StringBuilder(GetType().Name);
			builder.Append(": ");
			builder.Append(jsonKey);
			return builder.ToString();
		}
	}

	public class ShowMapEditorAttribute : Attribute {
		public ShowMapEditorAttribute(){}
	}

	public class ShowLevelEditorAttribute : Attribute {
		public ShowLevelEditorAttribute(){}
	}

	public class ShowUnityPropertyRangedIntegerAttribute : ShowUnityPropertyAttribute {
		public int min;
		public int max;
		/// <summary>
		/// Hides the base field with a clamped int. The base field still receives the string form
		/// of the unclamped argument.
		/// </summary>
		public new int defaultValue;
		
		public ShowUnityPropertyRangedIntegerAttribute(int minValue, int maxValue, Type type, string jsonKey, int defaultValue, string comment = null) : base(jsonKey, defaultValue.ToString(), comment){
			min = minValue;
			max = maxValue;
			// Clamps the default into [min, max]. For example, min 0, max 10 and default 15 give
			// 10.
			this.defaultValue = defaultValue < min ? min : defaultValue > max ? max : defaultValue;
		}
		
		public override object GetDefaultValue(PropertyInfo property, Type refType){
			return defaultValue;
		}
	}

	public class ShowUnityPropertyTableSelectionAttribute : ShowUnityPropertyAttribute {
		/// <summary>
		/// The names of the database and table that the editor selects from.
		/// </summary>
		public string database;
		public string table;
		public ShowUnityPropertyTableSelectionAttribute(string database, string table, string jsonKey, string defaultValue, string comment = null) : base(jsonKey, defaultValue, comment){
			this.database = database;
			this.table = table;
		}
	}

	public class ShowUnityPropertyAudioBankSelectionAttribute : ShowUnityPropertyAttribute {
		public ShowUnityPropertyAudioBankSelectionAttribute(string jsonKey, string comment = null) : base(jsonKey, null, comment){}

		public override object GetDefaultValue(PropertyInfo property, Type refType){
			return null;
		}
	}

	public class ShowUnityPropertyLinkTableSelectionAttribute : ShowUnityPropertyAttribute {
		public string database;
		public string property;
		/// <summary>
		/// The allowed table names, taken from the params arguments.
		/// </summary>
		public string[] tableOptions;
		public ShowUnityPropertyLinkTableSelectionAttribute(string database, string property, string jsonKey, string comment, params string[] tableOptions) : base(jsonKey, null, comment){
			this.database = database;
			this.property = property;
			this.tableOptions = tableOptions;
		}
	}

	public class ShowUnityPropertyFileSelectionAttribute : ShowUnityPropertyAttribute {
		public string directory, allowedExtensions;
		public bool useFullPath, useExtension;
		public ShowUnityPropertyFileSelectionAttribute(string directory, string allowedExtensions, bool useFullPath, bool useExtension, string jsonKey, string comment = null) : base(jsonKey, null, comment){
			this.directory = directory;
			this.allowedExtensions = allowedExtensions;
			this.useFullPath = useFullPath;
			this.useExtension = useExtension;
		}
		
		public override object GetDefaultValue(PropertyInfo property, Type refType){
			return null;
		}
	}

	public class ShowTypeAttribute : ShowUnityPropertyAttribute{
		public Type baseType;
		
		public ShowTypeAttribute(Type baseType, string jsonKey, string defaultValue, string comment) : base(jsonKey, defaultValue, comment){
			this.baseType = baseType;
		}
		
		public System.Collections.Generic.List<string> getComponentNames(){
			// Scans the types of every assembly loaded in the current domain.
			var assemblies = AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes());
			
			var types = assemblies.Where(p => baseType.IsAssignableFrom(p) && !p.IsAbstract && p.IsClass);
			var typeCollection = new System.Collections.Generic.List<string>(types.Count() + 2);
			// "null" is always the first option, followed by the full name of every concrete class
			// assignable to baseType.
			typeCollection.Add("null");
			
			foreach(var type in types){
				typeCollection.Add(type.FullName);
			}

			return typeCollection;
		}

		public override object GetDefaultValue(PropertyInfo property, Type refType){
			if(defaultValue == null){ return null; }
			// Looks up the named type only in baseType's assembly. Assembly.GetType returns null
			// if the name is not found there.
			return baseType.Assembly.GetType((string)defaultValue);
		}
	}

	/// <summary>
	/// Shows the component.
	/// REQUIRE baseInterface type in the defining class to use this
	/// </summary>
	public class ShowComponentAttribute : ShowUnityPropertyAttribute{
		public Type baseInterface;
		
		public ShowComponentAttribute(Type baseInterface, string jsonKey, string defaultValue, string comment) : base(jsonKey, defaultValue, comment){
			this.baseInterface = baseInterface;
		}
		
		public System.Collections.Generic.List<string> getComponentNames(){
			// Unlike ShowTypeAttribute, this scans only the assembly that defines baseInterface.
			var types = baseInterface.Assembly.GetTypes();
			var componentTypes = types.Where(p => baseInterface.IsAssignableFrom(p) && !p.IsAbstract && p.IsClass);
			var typeCollection = new System.Collections.Generic.List<string>(componentTypes.Count() + 2);
			typeCollection.Add("null");
			
			foreach(var type in componentTypes){
				typeCollection.Add(type.FullName);
			}

			return typeCollection;
		}

		public override object GetDefaultValue(PropertyInfo info, Type contextType){
			if(defaultValue == null){ return null; }
			return baseInterface.Assembly.GetType((string)defaultValue);
		}
	}

	public class ShowComponentDataAttribute : ShowUnityPropertyAttribute, IJSONCondition {
		public readonly Type RequiredType;
		public readonly string linkedProperty;

		public ShowComponentDataAttribute(string linkedProperty, string jsonKey, Type requiredType, string comment = null) : base(jsonKey, null, comment){
			RequiredType = requiredType;
			this.linkedProperty = linkedProperty;
		}
		
		public override object GetDefaultValue(PropertyInfo info, Type refType){
			return null;
		}

		/// <summary>
		/// Reads the Type held by the linked property on the given object. The property is shown
		/// when that Type equals RequiredType, or, if RequiredType is an array type, equals its
		/// element type. With no linked property, it is always shown.
		/// </summary>
		public bool ShouldRender(object reflectedObject){
			if(linkedProperty == null){ return true; }
			
			Type type = reflectedObject.GetType().GetProperty(linkedProperty).GetValue(reflectedObject, null) as Type;
			if (type == RequiredType){ return true; }
			
			else if(RequiredType.IsArray && (Type)reflectedObject.GetType().GetProperty(linkedProperty).GetValue(reflectedObject, null) == RequiredType.GetElementType()){ return true; }

			else { return false; }
		}
	}
}
