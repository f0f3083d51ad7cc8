using UnityEngine;

/// <summary>
/// Helpers for the XML feeds and the GUI
/// </summary>
public static class VALVAVO
{
	public static string GetNamedAttribute(XMLNode node, string name) {
		return node["@" + name] as string;
	}

	public static string GetInnerText(XMLNode node, string path) {
		return node.GetValue(path) as string;
	}

	/// <summary>
	/// A screen point (origin bottom left) as a GUI point (origin top left)
	/// </summary>
	public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) {
		return new Vector2(screenPoint.x, Screen.height - screenPoint.y);
	}
}
