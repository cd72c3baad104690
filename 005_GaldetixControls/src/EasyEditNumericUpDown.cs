/*
 * When the control gets focus, it selects all text in its second child control, cast to TextBox,
 * before normal focus handling.
 */
using System;
using System.Windows.Forms;

namespace Galdetix.Controls {
	public class EasyEditNumericUpDown : NumericUpDown {
		protected override void OnGotFocus(EventArgs e) {
			((TextBox)this.Controls[1]).SelectAll();
			base.OnGotFocus(e);
		}
	}
}
