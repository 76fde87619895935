/*
 * Holds one social network user's id, name and avatar texture.
 */
using UnityEngine;

public class SLSocialUser
{
	public SLSocialNetworkType network;
	
	public string id = null;
	
	public string name = null;
	
	public Texture2D avatarImage = null;
}
