/*
 * Keeps a table's variables in five per-type dictionaries keyed by name. Get creates each DataVar
 * on demand and then returns that same instance on every later call. Names are separate per type,
 * so a bool and an int with the same name are different variables. ToJson flattens each dictionary
 * into a plain name-to-value map inside Saved. Load reads those maps back through the same
 * on-demand creation, so saved names the table had not yet seen become new variables.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXTADOR.Core.Data
{
	/// <summary>
	/// A table of named values, one set per type. A global key and a DVarId of the same name
	/// reach the same variable.
	/// </summary>
	public class DataTable
	{
		public string id;

		Dictionary<string, DataVar<bool>> bools = new Dictionary<string, DataVar<bool>>();
		Dictionary<string, DataVar<int>> ints = new Dictionary<string, DataVar<int>>();
		Dictionary<string, DataVar<float>> floats = new Dictionary<string, DataVar<float>>();
		Dictionary<string, DataVar<string>> strings = new Dictionary<string, DataVar<string>>();
		Dictionary<string, DataVar<ulong>> ulongs = new Dictionary<string, DataVar<ulong>>();

		public DataTable(string id)
		{
			this.id = id;
		}

		/// <summary>
		/// The enum member's name is the dictionary key, so renaming a member orphans its saved
		/// value.
		/// </summary>
		public DataVar<bool> GetBool(GameGlobalsBools key, bool create = true) { return Get(bools, key.ToString(), create); }
		public DataVar<int> GetInt(GameGlobalsInts key, bool create = true) { return Get(ints, key.ToString(), create); }
		public DataVar<string> GetString(GameGlobalsStrings key, bool create = true) { return Get(strings, key.ToString(), create); }
		public DataVar<ulong> GetULong(GameGlobalsULong key, bool create = true) { return Get(ulongs, key.ToString(), create); }

		/// <summary>
		/// Without create a missing variable gives null.
		/// </summary>
		public DataVar<bool> GetBool(DVarId key, bool create = true) { return Get(bools, key.id, create); }
		public DataVar<int> GetInt(DVarId key, bool create = true) { return Get(ints, key.id, create); }
		public DataVar<string> GetString(DVarId key, bool create = true) { return Get(strings, key.id, create); }

		/// <summary>
		/// These return the live dictionaries, not copies, so callers that change them change the
		/// table.
		/// </summary>
		public Dictionary<string, DataVar<bool>> GetBools() { return bools; }
		public Dictionary<string, DataVar<int>> GetInts() { return ints; }
		public Dictionary<string, DataVar<float>> GetFloats() { return floats; }
		public Dictionary<string, DataVar<string>> GetStrings() { return strings; }

		/// <summary>
		/// If the name is missing and create is false, TryGetValue has left dataVar at its default,
		/// so the method returns null. If create is true, the new variable is stored under the
		/// given name.
		/// </summary>
		static DataVar<T> Get<T>(Dictionary<string, DataVar<T>> vars, string name, bool create)
		{
			DataVar<T> dataVar;
			if (!vars.TryGetValue(name, out dataVar) && create)
			{
				dataVar = new DataVar<T>(name);
				vars.Add(name, dataVar);
			}
			return dataVar;
		}

		/// <summary>
		/// The saved form: one name-to-value map per type.
		/// </summary>
		class Saved
		{
			public Dictionary<string, bool> bools;
			public Dictionary<string, int> ints;
			public Dictionary<string, float> floats;
			public Dictionary<string, string> strings;
			public Dictionary<string, ulong> ulongs;
		}

		public string ToJson()
		{
			// Each map captures the variables' current Value at the time of the call.
			Saved saved = new Saved { bools = ValuesOf(bools), ints = ValuesOf(ints), floats = ValuesOf(floats), strings = ValuesOf(strings), ulongs = ValuesOf(ulongs) };
			return JsonConvert.SerializeObject(saved);
		}

		/// <summary>
		/// Sets the saved values without change events; variables not in the save keep theirs.
		/// </summary>
		public void Load(string json)
		{
			Saved saved = JsonConvert.DeserializeObject<Saved>(json);
			// A type missing from the JSON deserializes as a null map, and SetValues skips it.
			SetValues(bools, saved.bools);
			SetValues(ints, saved.ints);
			SetValues(floats, saved.floats);
			SetValues(strings, saved.strings);
			SetValues(ulongs, saved.ulongs);
		}

		static Dictionary<string, T> ValuesOf<T>(Dictionary<string, DataVar<T>> vars)
		{
			Dictionary<string, T> values = new Dictionary<string, T>();
			foreach (KeyValuePair<string, DataVar<T>> pair in vars)
			{
				values.Add(pair.Key, pair.Value.Value);
			}
			return values;
		}

		static void SetValues<T>(Dictionary<string, DataVar<T>> vars, Dictionary<string, T> values)
		{
			if (values == null)
			{
				return;
			}
			foreach (KeyValuePair<string, T> pair in values)
			{
				// Passing create=true means names found in the save but not yet in the table are
				// added.
				Get(vars, pair.Key, true).Set(pair.Value, false);
			}
		}
	}
}
