/// <summary>
/// One line of the settings panel: a preference toggle, a link or plain text
/// </summary>
public class Setting : GUIObject
{
	public string name;
	public string description;
	public bool isPref;			// toggles GameManager's preference prefName
	public string prefName;
	public bool isLink;			// sends sendMessage, or opens linkURL
	public string linkURL;
	public string sendMessage;
}
