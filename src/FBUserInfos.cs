using UnityEngine;

/// <summary>
/// A Facebook user as SPASSNSManager keeps it: id, name and profile picture. A struct, so that a
/// lookup that finds no user gives empty values (callers read .texture and .UserName after
/// TryGetValue without checking it).
/// </summary>
public struct FBUserInfos
{
	public string UserFbID;

	public string UserName;

	public Texture2D texture;
}
