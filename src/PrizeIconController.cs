using System;
using UnityEngine;

/// <summary>
/// Shows the icon set for a kind of prize and hides the others.
/// </summary>
public class PrizeIconController : MonoBehaviour
{
    [Serializable]
    public class CategoryIcon
    {
        public VendorProduct.ProductCategory m_category;
        public GameObject m_icon;
    }

    [SerializeField]
    private CategoryIcon[] m_icons;

    public void RefreshImageWithType(VendorProduct.ProductCategory category)
    {
        for (int i = 0; i < m_icons.Length; i++)
        {
            if (m_icons[i].m_icon != null)
            {
                m_icons[i].m_icon.SetActive(m_icons[i].m_category == category);
            }
        }
    }
}
