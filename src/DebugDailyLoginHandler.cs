/*
 * Wires one button to DailyLoginBonusManager.Instance.Debug_FakeLoginYesterday; the instance is
 * not null-checked, so the manager must exist when clicked.
 */
using SonicDash.Player;
using UnityEngine;
using UnityEngine.UI;

public class DebugDailyLoginHandler : MonoBehaviour 
{
    [SerializeField] Button m_fakeLoginYesterday;

    void Awake()
    {
        m_fakeLoginYesterday.onClick.AddListener( OnFakeLoginYesterdayClicked );
    }

    void OnFakeLoginYesterdayClicked()
    {
        DailyLoginBonusManager.Instance.Debug_FakeLoginYesterday();
    }
}
