namespace Zeus.Simulation{
	/// <summary>
	/// A row of a design table, stored in the database under its id.
	/// </summary>
	public class JsonDataConfiguration : JsonData{
		[ShowUnityProperty("id", "0")]
		public int Id { get; protected set; }

		[ShowUnityProperty("name", "")]
		public string Name { get; protected set; }
	}
}
