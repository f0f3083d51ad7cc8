using UnityEngine;

public static class ColorConverter
{
	/// <summary>
	/// A text colour that reads on this background: black on light colours, white on dark ones
	/// </summary>
	public static Color RBGToContrast(Color background) {
		// Uses the Rec. 601 luma weights; anything above half brightness counts as light.
		float luminance = 0.299f * background.r + 0.587f * background.g + 0.114f * background.b;
		return luminance > 0.5f ? Color.black : Color.white;
	}
}
