using System.Text.RegularExpressions;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Macros in format strings: a name in braces, such as <c>{Id}</c>, that a host expands.
	/// </summary>
	public static class FormatStringExpander
	{
		private static readonly Regex Macro = new Regex(@"\{[^{}]+\}");

		/// <summary>
		/// Tells whether the text holds a macro; <c>null</c> holds none.
		/// </summary>
		public static bool ContainsMacros(string text)
		{
			return text != null && Macro.IsMatch(text);
		}
	}
}
