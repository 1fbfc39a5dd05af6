using System;

namespace Zeus.Simulation{
	/// <summary>
	/// Marks the class as table of data for the zeus design tool
	/// </summary>
	public class RegisterUnityTableAttribute : Attribute {

		/// <summary>
		/// The design tool registers this table under this row type, database name and table name.
		/// </summary>
		public Type type;
		public string database;
		public string table;

		public RegisterUnityTableAttribute(Type typeInfo, string databaseName, string tableName){
			type = typeInfo;
			database = databaseName;
			table = tableName;
		}
	}
}
