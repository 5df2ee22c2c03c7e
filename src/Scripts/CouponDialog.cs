using UnityEngine;

// The coupon dialog the coupon button opens. Redeeming a coupon is the channel server's part, which is not in this
// build: the dialog opens and closes as any popup does.
public class CouponDialog : PopupDialog
{
}
