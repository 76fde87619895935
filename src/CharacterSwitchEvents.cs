/*
 * Freezes the game through the Team singleton when StartLoadingNextZone is called.
 */
using UnityEngine;

public class CharacterSwitchEvents : MonoBehaviour
{
    public void StartLoadingNextZone()
    {
        SonicDash.Player.Team.Instance.FreezeGame();
    }
}
