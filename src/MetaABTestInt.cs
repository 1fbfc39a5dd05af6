/// <summary>
/// One int per variant; ToString gives the one Init picked.
/// </summary>
public class MetaABTestInt : MetaABTest
{
	public int[] values;

	public override string ToString()
	{
		return values[variant].ToString();
	}
}
