/*
 * Example menu that sends the product typed into its text field to the Facebook canvas Pay call,
 * so the result reaches this menu's HandleResult.
 */
using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity.Example
{
	internal class Pay : MenuBase
	{
		private string payProduct = string.Empty;

		public Pay()
		{
			return;
		}

		protected override void GetGui()
		{
			this.LabelAndTextField("Product: ", ref this.payProduct);
			if (this.Button("Call Pay", new GUILayoutOption[0]))
			{
				this.CallFBPay();
			}
			GUILayout.Space(10f);
			return;
		}

		private void CallFBPay()
		{
			FacebookDelegate<IPayResult> iPayResult1 = new FacebookDelegate<IPayResult>(this.HandleResult);
			// The quantity is fixed at one and the other optional arguments stay null.
			FB.Canvas.Pay(this.payProduct, "purchaseitem", 1, null, null, null, null, null, iPayResult1);
			return;
		}
	}
}
