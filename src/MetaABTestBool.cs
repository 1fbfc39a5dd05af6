/// <summary>
/// One bool per variant; ToString gives the one Init picked.
/// </summary>
public class MetaABTestBool : MetaABTest
{
	public bool[] values;

	public override string ToString()
	{
		return values[variant].ToString();
	}
}
