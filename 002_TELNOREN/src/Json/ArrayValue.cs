using System;
using System.Collections.Generic;

namespace Json
{
	/// <summary>
	/// A JSON array. Reading past the end gives Null; writing past the end pads the array with Null
	/// up to the index.
	/// </summary>
	internal sealed class ArrayValue : Value
	{
		#region Fields

		private readonly List<Value> _items;

		#endregion

		/// <summary>The list is copied; later changes to the caller's list do not show here.</summary>
		public ArrayValue(List<Value> items)
		{
			_items = items != null ? new List<Value>(items) : new List<Value>();
		}

		public override ValueType Type { get { return ValueType.Array; } }
		public override bool AsBoolean { get { return _items.Count > 0; } }
		public override int Size { get { return _items.Count; } }
		public override bool IsEmpty { get { return _items.Count == 0; } }

		public override void ForeachArray(Action<int, Value> func)
		{
			for (int i = 0; i < _items.Count; i++)
			{
				func(i, _items[i]);
			}
		}

		protected override Value GetElement(int index)
		{
			return index >= 0 && index < _items.Count ? _items[index] : Factory.Null;
		}

		protected override void SetElement(int index, Value value)
		{
			if (index < 0)
			{
				return;
			}
			while (_items.Count <= index)
			{
				_items.Add(Factory.Null);
			}
			_items[index] = value ?? Factory.Null;
		}
	}
}
