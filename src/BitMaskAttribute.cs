/*
 * Attribute holding a System.Type that is set once through its constructor.
 */
using UnityEngine;

public class BitMaskAttribute : PropertyAttribute
{
	public System.Type propType;
	public BitMaskAttribute(System.Type aType)  
	{
		propType = aType;
	}
}
