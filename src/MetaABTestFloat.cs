/// <summary>
/// One float per variant; ToString gives the one Init picked.
/// </summary>
public class MetaABTestFloat : MetaABTest
{
	public float[] values;

	public override string ToString()
	{
		return values[variant].ToString();
	}
}
