/// <summary>
/// A titled group of settings
/// </summary>
public class SettingCategory : GUIObject
{
	public string name;
	public Setting[] settings;
}
