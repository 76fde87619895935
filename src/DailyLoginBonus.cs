/*
 * Reads an order number from its game object's name and collects the Reward components on that
 * same object. It registers itself with the DailyLoginBonusManager singleton only if the name
 * parses and at least one Reward is present.
 */
using UnityEngine;
using SonicDash.Inventory;
using SonicDash.Player;

/// <summary>
/// Apply this script to any gameObject that you wish to become a daily login bonus
/// </summary>
public class DailyLoginBonus
	: MonoBehaviour
{
	public int				Order					{ get { return m_order; } private set { m_order = value; } }
	public Reward[]			Rewards					{ get { return m_rewards; } private set { m_rewards = value; } }

    private int             m_order                 =   0;
    private Reward[]        m_rewards               =   null;

	public void
    	Start()
	{
        int order = 0;
        if (GetOrderFromName(ref order) == true)
        {
            m_order = order;
            // Only Reward components on this game object are collected, not those on its children.
            m_rewards = gameObject.GetComponents<Reward>();
            if (m_rewards.Length > 0)
            {
                DailyLoginBonusManager.Instance.Add(this);
            }
        }
    }

    // assumes name is in format Name_order
    private bool
		GetOrderFromName(ref int order)
	{
		string name = gameObject.name;
        // Only the first underscore counts, so everything after it must be digits: "Day_3" gives
        // 3.
        int divisionIndex = name.IndexOf("_");
        if (divisionIndex > -1)
        {
            // A name that ends in its underscore has no order and returns false, so the object is
            // never registered.
            if ((divisionIndex + 1) < name.Length)
            {
                string orderString = name.Substring(divisionIndex + 1);
                order = System.Convert.ToInt32(orderString);
                return true;
            }
		}
        return false;
	}
}
