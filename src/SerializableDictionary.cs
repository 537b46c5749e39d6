using System.Collections.Generic;

/// <summary>
/// A Dictionary kept in saves and catalogue files; Newtonsoft.Json writes it as a JSON object.
/// </summary>
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
