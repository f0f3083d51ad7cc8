// The start of Bus it! on the Unity stand-in: plays the scene and reads typed commands from standard input.
//   dotnet run --project example -- [--web DIR] [--data DIR] [--screen W H DPI]
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// The text printed once after start-up, again for any unknown command, and whenever a command
	/// has too few words or a number that does not parse.
	/// </summary>
	const string help = "commands: wait S | click TEXT | clickat X Y | type TEXT | tap X Y [N] | drag X1 Y1 X2 Y2 | pinch X Y D1 D2 | gps LAT LON ACC | gps off | internet off | internet on | key escape | pause | resume | screen | quit";

	public static int Main(string[] args)
	{
		// Saved data goes to a busit-data folder under the system temp path unless --data names
		// another; either folder is created if it does not exist.
		string data = Path.Combine(Path.GetTempPath(), "busit-data");
		for (int i = 0; i < args.Length; i++) {
			switch (args[i]) {
			// Options are read before the scene plays, so the web server's proxy and trusted root
			// are already set when the managers start.
			case "--web": BusItScene.StartWeb(args[++i]); break;
			case "--data": data = args[++i]; break;
			case "--screen": Host.SetScreen(Int(args[++i]), Int(args[++i]), Float(args[++i])); break;
			default: Console.Error.WriteLine("usage: [--web DIR] [--data DIR] [--screen W H DPI]"); return 2;
			}
		}
		Directory.CreateDirectory(data);
		BusItScene.Play(data);
		// Lets the app run as a wait 1 command would before the first prompt is shown.
		Host.Run(1);
		Console.WriteLine(help);

		string line;
		// The loop also ends when the app asks to quit or when standard input closes.
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null) {
			string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			// rest keeps the spacing inside the text after the command word, so click and type get
			// all of it; for example, "click Route  12" gives "Route  12".
			string rest = line.Trim().Substring(w[0].Length).Trim();
			try {
				switch (w[0]) {
				case "wait": Host.Run(Float(w[1])); break;
				case "click":
					if (!Host.ClickText(rest)) Console.WriteLine("no control: " + rest);
					// One Step follows the click, whether or not a control with that text was
					// found.
					Host.Step(); break;
				case "clickat": Host.Click(Float(w[1]), Float(w[2])); Host.Step(); break;
				case "type": Host.Type(rest); Host.Step(); break;
				// The tap count is optional and defaults to 1.
				case "tap": Host.Tap(Float(w[1]), Float(w[2]), w.Length > 3 ? Int(w[3]) : 1); break;
				case "drag": Host.Drag(new Vector2(Float(w[1]), Float(w[2])), new Vector2(Float(w[3]), Float(w[4]))); break;
				case "pinch": Host.Pinch(new Vector2(Float(w[1]), Float(w[2])), Float(w[3]), Float(w[4])); break;
				case "gps":
					// "gps off" turns the fix off; otherwise latitude, longitude and accuracy are
					// parsed, as in "gps 40.7 -74.0 10".
					if (w[1] == "off") Host.GPSOff();
					else Host.SetGPS(Double(w[1]), Double(w[2]), Float(w[3]));
					break;
				// Any word other than on turns the internet off.
				case "internet": Host.SetInternet(w[1] == "on"); break;
				// The key's name is not checked: any key command presses escape.
				case "key": Host.PressEscape(); break;
				case "pause": Host.Pause(); break;
				case "resume": Host.Resume(); break;
				case "screen":
					foreach (GUIControlInfo control in Host.Controls)
						if (control.visible || !control.hasRect) Console.WriteLine("  " + control);
					break;
				case "quit": return 0;
				default: Console.WriteLine(help); break;
				}
			} catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException) {
				Console.WriteLine(help);
			}
		}
		return 0;
	}

	static int Int(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }
	/// <summary>
	/// Numbers are parsed with the invariant culture, so the decimal separator is always a dot.
	/// </summary>
	static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
	static double Double(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }
}
