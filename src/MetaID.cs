using System;

/// <summary>
/// The server's id for a card, a message or a profile. It is kept as the server wrote it and compares
/// by value.
/// </summary>
public class MetaID : IEquatable<MetaID>
{
	private readonly string id;

	public MetaID(string id)
	{
		this.id = id;
	}

	public bool Equals(MetaID other)
	{
		return !ReferenceEquals(other, null) && id == other.id;
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as MetaID);
	}

	public override int GetHashCode()
	{
		return id == null ? 0 : id.GetHashCode();
	}

	public static bool operator ==(MetaID a, MetaID b)
	{
		return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
	}

	public static bool operator !=(MetaID a, MetaID b)
	{
		return !(a == b);
	}

	public override string ToString()
	{
		return id;
	}
}
