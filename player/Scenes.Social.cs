// What the social area adds to the map scene: FriendAvatarManager, which puts friends' pictures on the level nodes of each
// region (a node per level at its marker, under the region's FriendAvatarMapEditor), with an avatar prefab for one, two
// and three friends on a node.
using System.Linq;
using UnityEngine;

static partial class Scenes
{
	static partial void SocialMap(Transform map, MainRegionsAssistant regions)
	{
		var friends = Make.Add<FriendAvatarManager>(Make.Obj("FriendAvatars", map));
		friends.Markers = regions;
		friends.avatarPrefabs3 = new GameObject[3];
		for (int n = 1; n <= 3; n++)
		{
			var prefab = Make.Prefab("FriendAvatar" + n, typeof(FriendAvatar));
			prefab.GetComponent<FriendAvatar>().portraits = Enumerable.Range(1, n)
				.Select(i => Make.Obj("Portrait" + i, prefab.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>()).ToArray();
			friends.avatarPrefabs3[n - 1] = prefab;
		}
		friends.AvatarRegions = regions.Regions.Select((region, i) =>
		{
			var nodes = Make.Add<FriendAvatarMapEditor>(Make.Obj(region.name, friends.transform));
			nodes.regionId = i;
			nodes.AvatarNodes = region.Markers.OrderedLevelMarkers.Select(marker =>
			{
				var node = Make.Obj(marker.name, nodes.transform).transform;
				node.position = marker.position;
				return node;
			}).ToArray();
			return nodes;
		}).ToArray();
	}
}
