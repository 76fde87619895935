/*
 * Confirmation page that gives the player's choice to the callback set by SetPurchase. Either
 * button closes the page first, then calls the callback with true or false.
 */
using UnityEngine;

namespace SonicDash.UI
{
    public class PurchaseDialog : DialogPage
    {
        public delegate void PurchaseDelegate(bool confirm);
        private PurchaseDelegate m_callback = null;

        public void SetPurchase(PurchaseDelegate callback)
        {
            m_callback = callback;
        }

        public void ConfirmPurchase()
        {
            Close();
            m_callback(true);
        }

        public void CancelPurchase()
        {
            Close();
            m_callback(false);
        }
    }
}
