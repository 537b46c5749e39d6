/*
 * Describes a location used for store analytics and error logging. The serialized Location string
 * mirrors the LocationNames enum, and the enum itself is kept out of JSON. SetData keeps the two
 * in step, and VeridateData refills the string from the enum when it is empty.
 */
using static JigsawAnalytics;
using Pridedex.Logging;
using Newtonsoft.Json;
using System;

[Serializable]
public class LocationNode
{
	[JsonIgnore]
	public LocationNames location;
	/// <summary>
	/// Always filled from the enum by SetData, and it is the only field Equals compares.
	/// </summary>
	public string Location = string.Empty;
	public string Name = string.Empty;
	public int ID;
	public int Index = -1; // optional!

	public LocationNode() { }

	public LocationNode(LocationNames locationenum, string name, int id, int index = -1)
	{
		this.SetData(locationenum, name, id, index);
	}

	/// <summary>
	/// Only the Location string is compared (the enum is not loaded from JSON), so Name, ID and
	/// Index are ignored.
	/// </summary>
	public override bool Equals(System.Object obj)
	{
		LocationNode node = obj as LocationNode;
		return node != null && (Location == node.Location);
	}

	public void SetData(LocationNames locationenum, string name, int id, int index)
	{
		location = locationenum;
		Location = location.ToString();
		Name = name;
		ID = id;
		Index = index;
	}

	public void SetData(LocationNode node)
	{
		SetData(node.location, node.Name, node.ID, node.Index);
	}

	/// <summary>
	/// Only fills an empty Location. A non-empty Location that disagrees with the enum is left as
	/// it is.
	/// </summary>
	public void VeridateData()
	{
		if (string.IsNullOrEmpty(Location))
		{
			Location = location.ToString();
		}
	}

	/// <summary>
	/// Example: Location "StoreCategory", Name "Free", ID 3, Index 2 gives
	/// "StoreCategory(Free)&lt;3&gt;[2]". ID 0 is printed, while ID -1 and Index -1 are left out.
	/// </summary>
	public override string ToString()
	{
		string s = Location;
        
		if(Location == string.Empty)
		{
			Journal.LogError(this, "Bad data =" + location);

		}
		
		if(Name != string.Empty)
		{
			s += "(" + Name + ")";
		}
		
		if (ID >= 0)
		{
			s += "<" + ID + ">";
		}
		
		if (Index != -1)
		{
			s += "[" + Index + "]";
		}

		return s;
	}
}
