/*
 * Singleton registry of saved transform containers keyed by layout name. Initialize must run
 * before any other call because it creates the dictionary. AddContainer keeps the first container
 * for a name, and GetContainer throws KeyNotFoundException for unknown names, so callers check
 * HasContainer first.
 */
using System.Collections.Generic;
using PrideDex.LazyLayout;

public class UIHistory : UnitySingleton<UIHistory>
{
    private Dictionary<string, SavedTransformsContainer> UIContainers;

    void Start()
    {
    }

    void Update()
    {
    }

    public void Initialize()
    {
        UIContainers = new Dictionary<string, SavedTransformsContainer>();
    }

    public void AddContainer(string layoutName, SavedTransformsContainer container)
    {
        if(HasContainer(layoutName))
        {
            //it already exists
            return;
        }

        UIContainers.Add(layoutName, container);
    }

    public bool HasContainer(string layoutName)
    {
        return UIContainers.ContainsKey(layoutName);
    }

    public SavedTransformsContainer GetContainer(string layoutName)
    {
        return UIContainers[layoutName];
    }
}
