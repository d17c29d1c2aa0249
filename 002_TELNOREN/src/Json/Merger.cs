namespace Json
{
	/// <summary>Deep merge of one value into another.</summary>
	public static class Merger
	{
		/// <summary>
		/// Puts options into target: members of an object and elements of an array are merged one
		/// by one into target's (which must be changeable: made by Factory or a Builder, not
		/// compiled); any other value replaces target; a Null options leaves target as it is. A
		/// target that is Null or of another kind than options becomes an empty object or array
		/// first.
		/// </summary>
		public static void Merge(ref Value target, Value options)
		{
			if (options == null)
			{
				return;
			}
			switch (options.Type)
			{
				case ValueType.Null:
					return;
				case ValueType.Object:
				{
					if (target == null || !target.IsObject)
					{
						target = Factory.CreateObject();
					}
					Value t = target;
					options.ForeachObject((key, v) =>
					{
						if (v.IsNull)
						{
							return;
						}
						Value member = t[key];
						Merge(ref member, v);
						t[key] = member;
					});
					break;
				}
				case ValueType.Array:
				{
					if (target == null || !target.IsArray)
					{
						target = Factory.CreateArray();
					}
					Value t = target;
					options.ForeachArray((i, v) =>
					{
						if (v.IsNull)
						{
							return;
						}
						Value element = t[i];
						Merge(ref element, v);
						t[i] = element;
					});
					break;
				}
				default:
					target = options;
					break;
			}
		}
	}
}
