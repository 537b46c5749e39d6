using System.Collections.Generic;

/// <summary>
/// The trail of places that led somewhere, e.g. into the store, reported with a purchase.
/// </summary>
public class NavigationPath<T>
{
	List<T> path = new List<T>();

	/// <summary>
	/// With reset the trail starts again at this place.
	/// </summary>
	public void PushLocation(T location, bool reset = false)
	{
		if (reset)
		{
			path.Clear();
		}
		path.Add(location);
	}

	public void PopLocation()
	{
		if (path.Count > 0)
		{
			path.RemoveAt(path.Count - 1);
		}
	}

	/// <summary>
	/// Replaces the last place when it is the same place (a new item on the same screen), else
	/// adds it.
	/// </summary>
	public void SetEndNode(T location)
	{
		if (path.Count > 0 && path[path.Count - 1].Equals(location))
		{
			path[path.Count - 1] = location;
		}
		else
		{
			path.Add(location);
		}
	}

	public string GetPath()
	{
		return string.Join("/", path);
	}
}
