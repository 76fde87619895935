/// <summary>
/// The social networks a player can sign in to; Max is the count, used to size per-network arrays.
/// </summary>
public enum SLSocialNetworkType
{
	Facebook,
	GameCenter,
	Max
}
