namespace Vector.PopupList {
	/// <summary>
	/// Tells a row of the displayed list apart: a provider item or a group header.
	/// </summary>
	internal enum PopupListDisplayItemType {
		eItem,
		eGroup
	}
}
