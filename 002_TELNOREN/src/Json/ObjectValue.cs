using System;
using System.Collections.Generic;

namespace Json
{
	/// <summary>
	/// A JSON object. Members keep the order in which they were first set (the order of the text
	/// they were parsed from); replacing a member keeps its place.
	/// </summary>
	internal sealed class ObjectValue : Value
	{
		#region Fields

		private readonly List<string> _names = new List<string>();
		private readonly Dictionary<string, Value> _members = new Dictionary<string, Value>();

		#endregion

		/// <summary>The members are copied in the dictionary's order.</summary>
		public ObjectValue(Dictionary<string, Value> members)
		{
			if (members != null)
			{
				foreach (KeyValuePair<string, Value> pair in members)
				{
					SetMember(pair.Key, pair.Value);
				}
			}
		}

		public override ValueType Type { get { return ValueType.Object; } }
		public override bool AsBoolean { get { return _names.Count > 0; } }
		public override int Size { get { return _names.Count; } }
		public override bool IsEmpty { get { return _names.Count == 0; } }

		/// <summary>A read-only snapshot; later changes to the object do not show in it.</summary>
		public override IList<string> MemberNames { get { return new List<string>(_names).AsReadOnly(); } }

		public override bool Remove(string key)
		{
			if (key == null || !_members.Remove(key))
			{
				return false;
			}
			_names.Remove(key);
			return true;
		}

		/// <summary>Walks a snapshot of the names, so func may change the object.</summary>
		public override void ForeachObject(Action<string, Value> func)
		{
			string[] names = _names.ToArray();
			for (int i = 0; i < names.Length; i++)
			{
				Value v;
				if (_members.TryGetValue(names[i], out v))
				{
					func(names[i], v);
				}
			}
		}

		protected override Value GetMember(string key)
		{
			Value v;
			return key != null && _members.TryGetValue(key, out v) ? v : Factory.Null;
		}

		protected override void SetMember(string key, Value value)
		{
			if (key == null)
			{
				return;
			}
			if (!_members.ContainsKey(key))
			{
				_names.Add(key);
			}
			_members[key] = value ?? Factory.Null;
		}
	}
}
