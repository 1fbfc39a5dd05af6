/// <summary>
/// One string per variant; ToString gives the one Init picked.
/// </summary>
public class MetaABTestString : MetaABTest
{
	public string[] values;

	public override string ToString()
	{
		return values[variant].ToString();
	}
}
