using System;

namespace Json
{
	/// <summary>
	/// Marks a field or property that stands for a member of the object's JSON form, under Name
	/// when one is given (else under the member's own name). Parser.ParseObject writes these.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ParsableAttribute : Attribute
	{
		#region Fields

		private readonly string _name;

		#endregion

		public ParsableAttribute()
		{
		}

		public ParsableAttribute(string name)
		{
			_name = name;
		}

		/// <summary>The JSON member name; null to use the field or property name.</summary>
		public string Name { get { return _name; } }
	}
}
