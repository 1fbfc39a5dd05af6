/// <summary>
/// The value kinds of the tweak sheet's guarded fields. Each holds its value as it is.
/// </summary>
public static class EData
{
	public static class ECtrl
	{
		private static long data;

		/// <summary>
		/// Takes the per-run seed that LoadData draws before the sheet is read.
		/// </summary>
		public static void SetData(long seed)
		{
			data = seed;
		}
	}

	public class Efloat
	{
		public float value;
	}

	public class Eint
	{
		public int value;
	}

	public class Ebool
	{
		public bool value;
	}

	public class Estring
	{
		public string value;
	}
}
