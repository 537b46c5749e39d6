// Stand-in for the asset-path attribute library: marks a string field as holding the project path
// of an asset of the given type (an editor drawer picks it). At run time it only carries the type.
using System;
using UnityEngine;

public static class AssetPath
{
    public sealed class Attribute : PropertyAttribute
    {
        public readonly Type Type;

        public Attribute(Type type)
        {
            Type = type;
        }
    }
}
