/// <summary>
/// This object holds one tweet of an agency's twitter account
/// </summary>
public class Tweet : GUIObject
{
	public string created_at;
	public string id_str;
	public string text;
	public string link;		// the last http link in the text, if any
	public string source;
	public bool truncated;
	public bool favorited;
	public bool retweeted;
}
