namespace SysaVo.WinForms.Internal.UI
{
	/// <summary>Looks that ControlStyleUtils.ApplyButtonStyles gives a button.</summary>
	public enum ButtonStyles
	{
		/// <summary>The normal look.</summary>
		Standard,
		/// <summary>The pressed look, e.g. while the button's drop-down is open.</summary>
		Checked
	}
}
