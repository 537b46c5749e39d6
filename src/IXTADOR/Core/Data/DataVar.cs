using System;
using System.Collections.Generic;

namespace IXTADOR.Core.Data
{
	/// <summary>
	/// One named value of a DataTable. OnChanged fires when Value really changes. A string value
	/// is never null: null is kept as "".
	/// </summary>
	public class DataVar<T>
	{
		public string name;
		public event Action<DataVar<T>> OnChanged;

		T value;

		public DataVar(string name)
		{
			this.name = name;
			Set(default(T), false);
		}

		public T Value
		{
			get { return value; }
			set { Set(value, true); }
		}

		public void Set(T newValue, bool notify)
		{
			if (newValue == null && typeof(T) == typeof(string))
			{
				newValue = (T)(object)string.Empty;
			}
			if (EqualityComparer<T>.Default.Equals(value, newValue))
			{
				return;
			}
			value = newValue;
			if (notify && OnChanged != null)
			{
				OnChanged(this);
			}
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	/// <summary>
	/// Names a variable by string, as the widgets set in the inspector do.
	/// </summary>
	public struct DVarId
	{
		public readonly string id;

		public DVarId(string id)
		{
			this.id = id;
		}
	}
}
