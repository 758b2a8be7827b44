/*
 * Holds one sprite dictionary keyed by int, created empty in the constructor.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourcesCache
{
    //cache image
    public Dictionary<int, Sprite> cacheSpriteDic;

    public ResourcesCache()
    {
        cacheSpriteDic = new Dictionary<int, Sprite>();
    }
}
