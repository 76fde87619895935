/*
 * Exposes the player's three character slots and the current zone ID as properties, and forwards
 * two calls to GameFlow: TriggerLoading reports the swipe as complete and TriggerStartRunning
 * reports it as removed. Each property reads live singleton state on every get, and assigning to
 * one has no effect.
 */
using UnityEngine;
using SonicDash;
using SonicDash.Track;

public class GameSwipe : MonoBehaviour
{
    public int Slot0Character
    {
        get
        {
            // Whatever GetCharacterSlot returns is cast to int.
            return (int)PlayerState.Instance.GetCharacterSlot(0);
        }
        set
        {
        }
    }

    public int Slot1Character
    {
        get
        {
            return (int)PlayerState.Instance.GetCharacterSlot(1);
        }
        set
        {
        }
    }

    public int Slot2Character
    {
        get
        {
            return (int)PlayerState.Instance.GetCharacterSlot(2);
        }
        set
        {
        }
    }

    public string ZoneID
    {
        get
        {
            return TrackResourcesManager.Instance.CurrentZoneID;
        }
        set
        {

        }
    }

    public void TriggerLoading()
    {
        GameFlow.Instance.OnGameSwipeComplete();
    }

    public void TriggerStartRunning()
    {
        GameFlow.Instance.OnGameSwipeRemoved();
    }
}
