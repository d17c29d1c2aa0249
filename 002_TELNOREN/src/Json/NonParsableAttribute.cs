using System;

namespace Json
{
	/// <summary>Marks a field or property that is left out of the object's JSON form.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class NonParsableAttribute : Attribute
	{
	}
}
