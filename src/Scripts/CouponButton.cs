/*
 * Opens the assigned CouponDialog when the button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class CouponButton : MonoBehaviour
{
    public CouponDialog CouponDialog;
    public void OnButtonClicked()
    {
      
        CouponDialog.Show();
    }
}
