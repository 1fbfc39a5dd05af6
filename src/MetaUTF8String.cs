/// <summary>
/// A text from the server, such as a message line.
/// </summary>
public class MetaUTF8String
{
	public string text;

	public MetaUTF8String(string text)
	{
		this.text = text;
	}

	public static implicit operator string(MetaUTF8String str)
	{
		return str == null ? null : str.text;
	}

	public override string ToString()
	{
		return text;
	}
}
