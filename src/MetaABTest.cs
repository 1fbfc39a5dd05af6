/// <summary>
/// A tweak split between variants. weights are each variant's share of 100; Init picks the variant
/// that the profile's roll (0..100) falls in, and the last variant takes any roll past the shares.
/// </summary>
public abstract class MetaABTest
{
	public float[] weights;
	protected int variant;

	public void Init(float roll)
	{
		float total = 0;
		for (variant = 0; variant < weights.Length - 1; ++variant)
		{
			total += weights[variant];
			if (roll < total)
			{
				break;
			}
		}
	}
}
