/*
 * Keeps a static registry of flower groups that add and remove themselves, and counts them per
 * region.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace ZaltaTia.Seasons {
public static class LittleFlowerGroupManager {
private static readonly List<LittleFlowerGroup> groups = new List<LittleFlowerGroup>();

/// <summary>
/// Counts registered groups whose page belongs to the region, skipping those without a page. For
/// example, 3 groups there with 2 open give _unlockerFlowerCount 2 and _flowerCount 3.
/// </summary>
public static void getFlowerCountInfo(RegionId _regionId,out int _unlockerFlowerCount,out int _flowerCount){
_unlockerFlowerCount = 0;
_flowerCount = 0;
foreach(var flower in groups){
var page = flower.page;
if(page == null) continue;
if(page.region.id != _regionId) continue;

if(flower.isOpen) _unlockerFlowerCount ++;
_flowerCount ++;
}
}
public static void register(LittleFlowerGroup _group){
groups.addOnce(_group);
}
public static void unregister(LittleFlowerGroup _group){
groups.Remove(_group);
}
}
}
