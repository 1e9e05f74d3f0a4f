namespace ProjectAutomata
{
	/// <summary>
	/// The node for a resource has an optional tooltip on it used for debugging.
	/// This class clears this tooltip when we localize the node.
	/// 
	/// Because <see cref="OpenSimpleTextTooltip"/>s are also localized, this means
	/// that at run-time we'd have an extra tooltip. We don't want that extra tooltip in
	/// the game, so this class makes sure that this tooltip is hidden.
	/// </summary>
	[Localizer(-32767)]
	public class ResourceNodeLocalizer : AdbAssetLocalizer
	{
		public override bool CanLocalize(object obj)
		{
			return obj is ResourceNode;
		}

		/// <summary>
		/// The base localization runs first, then the tooltip is cleared, so its text ends up
		/// empty.
		/// </summary>
		public override void Localize(object target, string key)
		{
			base.Localize(target, key);

			var node = (ResourceNode)target;
			var tooltip = node.GetComponent<OpenSimpleTextTooltip>();
			// Unity's implicit bool also skips a destroyed component.
			if (tooltip)
			{
				tooltip.text = string.Empty;
			}
		}
	}
}
