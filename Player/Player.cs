// The start: the Unity player's part (see README). It builds scene 0 as the Unity editor held it, then runs typed commands,
// one a line, in frames of 1/30 s: wait, click, set, key, axis, screen, quit.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Player
{
	public const float FrameTime = 1.0f / 30.0f;

	static void Main()
	{
		// BuildScene0 is registered for scene 0 and also called at once, so the scene exists
		// before the first command is read.
		SceneManager.RegisterScene(0, BuildScene0);
		BuildScene0();
		Run(Console.In, Console.Out);
	}

	// scene 0: the camera, the canvas with its windows, the lobby and the game (inactive until a stage starts)...
	public static void BuildScene0()
	{
		GameObject goCamera			= new GameObject("Main Camera");
		goCamera.AddComponent<Camera>();
		goCamera.AddComponent<AudioSource>();

		UnityEngine.Object.Instantiate(Resources.Load("UI/canvas"));

		GameObject goAssemble		= new GameObject("LobbyAssemble");
		for(int it = 0; it < 6; ++it)	{
			new GameObject("chpos" + it).transform.SetParent(goAssemble.transform, false);
		}
		Camera ui3DCamera			= new GameObject("UI3DCamera").AddComponent<Camera>();

		GameObject goLobby			= new GameObject("SceneLobby03");
		SceneLobby03 lobby			= goLobby.AddComponent<SceneLobby03>();
		goLobby.AddComponent<CheckAndroidLVL>();
		AudioSource jukeBox			= goLobby.AddComponent<AudioSource>();

		GameObject goProcess		= new GameObject("ARPGProcess01");
		// Deactivated before ARPGProcess01 is added, so the game stays off until a stage starts
		// it.
		goProcess.SetActive(false);
		ARPGProcess01 process		= goProcess.AddComponent<ARPGProcess01>();

		// The lobby and the game refer to each other, so they are wired only after both exist.
		lobby.m_Process01			= process;
		lobby.m_CameraObject		= goCamera;
		lobby.m_UI3DCamera			= ui3DCamera;
		lobby.m_JukeBox				= jukeBox;
		lobby.m_LobbyAssemble		= goAssemble;
		process.m_SceneLobby		= lobby;
		process.m_JukeBox			= jukeBox;
		process.m_CameraObject		= goCamera;
	}

	// one command a line, until the input ends, 'quit', or the game quits...
	public static void Run(TextReader input, TextWriter output)
	{
		string line;
		while(!Application.quitRequested && (line = input.ReadLine()) != null)	{
			// A null separator splits on any whitespace, and empty entries are dropped, so runs of
			// spaces are one gap and a blank line gives no args.
			string[] args	= line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if(args.Length == 0)	continue;
			switch(args[0])	{
			case "wait":
				RunFrames(Number(args, 1, FrameTime));
				break;
			case "click":
				Selectable widget	= FindSelectable(args[1]);
				if(!(widget is Button) && !(widget is Toggle))	{
					output.WriteLine("no button or toggle shown: " + args[1]);
					break;
				}
				// The widget is selected first so EventSystem.current shows it as selected, as
				// after a real tap.
				EventSystem.current.SetSelectedGameObject(widget.gameObject);
				// A Toggle changes through isOn, which raises its onValueChanged; a Button only
				// fires onClick.
				if(widget is Toggle)	(widget as Toggle).isOn	= !(widget as Toggle).isOn;
				else					(widget as Button).onClick.Invoke();
				RunFrames(FrameTime);
				break;
			case "set":
				Slider slider		= FindSelectable(args[1]) as Slider;
				if(slider == null)	{
					output.WriteLine("no slider shown: " + args[1]);
					break;
				}
				slider.value		= Number(args, 2, 0.0f);
				RunFrames(FrameTime);
				break;
			case "key":
				KeyCode key;
				if(!Enum.TryParse(args[1], true, out key))	{
					output.WriteLine("unknown key: " + args[1]);
					break;
				}
				// The key is held for the given time, then released, and one more frame runs so
				// the game sees the release.
				Input.SetKey(key, true);
				RunFrames(Number(args, 2, FrameTime));
				Input.SetKey(key, false);
				RunFrames(FrameTime);
				break;
			case "axis":
				Input.SetAxis("Horizontal", Number(args, 1, 0.0f));
				Input.SetAxis("Vertical", Number(args, 2, 0.0f));
				RunFrames(Number(args, 3, FrameTime));
				Input.SetAxis("Horizontal", 0.0f);
				Input.SetAxis("Vertical", 0.0f);
				RunFrames(FrameTime);
				break;
			case "screen":
				PrintScreen(output);
				break;
			case "quit":
				return;
			default:
				output.WriteLine("unknown command: " + line);
				break;
			}
		}
	}

	static float Number(string[] args, int index, float value)
	{
		// Invariant culture makes "0.5" parse the same in every locale. Text that is not a number
		// throws FormatException, which ends Run.
		return index < args.Length ? float.Parse(args[index], CultureInfo.InvariantCulture) : value;
	}

	// frames of 1/30 s in real time, as on a phone: the network and the game's own clock (ARUtil.Seconds) run on meanwhile...
	static void RunFrames(float seconds)
	{
		// Rounded to whole frames, never fewer than one: 0.1 s gives 3 frames, and 0 gives 1.
		int count		= Math.Max(1, (int)Math.Round(seconds / FrameTime));
		Stopwatch watch	= Stopwatch.StartNew();
		for(int it = 1; it <= count && !Application.quitRequested; ++it)	{
			EngineLoop.Frame(FrameTime);
			// The wait is measured from the start of the run, not per frame, so a slow frame is
			// made up by shorter sleeps. Frame 3 is due at 100 ms.
			int rest	= (int)(it * FrameTime * 1000.0f - watch.ElapsedMilliseconds);
			if(rest > 0)	Thread.Sleep(rest);
		}
	}

	// active, and not scaled to nothing on the way up: what a player sees...
	static bool IsShown(Transform tr)
	{
		if(!tr.gameObject.activeInHierarchy)	return false;
		for(; tr != null; tr = tr.parent)	{
			// Only x and y scale count; a zero anywhere up the parent chain hides the widget.
			if(tr.localScale.x == 0.0f || tr.localScale.y == 0.0f)	return false;
		}
		return true;
	}

	// the first widget shown that is named so, or ends the path "a/b" so...
	static Selectable FindSelectable(string path)
	{
		string[] names	= path.Split('/');
		// This finds inactive objects too, hence the IsShown filter.
		foreach(Selectable widget in Resources.FindObjectsOfTypeAll(typeof(Selectable)))	{
			if(!IsShown(widget.transform))	continue;
			Transform tr	= widget.transform;
			int it			= names.Length - 1;
			// Names are matched from the end of the path upward through the parents, so "a/b"
			// needs a widget named b under a parent named a.
			for(; it >= 0 && tr != null && tr.name == names[it]; --it)	tr = tr.parent;
			if(it < 0)	return widget;
		}
		return null;
	}

	// each window shown (an active child of an active window root), the texts shown in it, and the message box...
	static void PrintScreen(TextWriter output)
	{
		foreach(string rootName in new string[] { "pro_UI", "pro_pop_UI", "pro_talkbox" })	{
			GameObject root		= GameObject.Find(rootName);
			if(root == null)	continue;
			foreach(Transform window in root.transform)	{
				// Only direct children of the root count as windows; the root itself was found by
				// GameObject.Find, which returns only active objects.
				if(!window.gameObject.activeSelf)	continue;
				output.WriteLine("[" + window.name + "]");
				foreach(Text text in window.GetComponentsInChildren<Text>())	{
					if(IsShown(text.transform) && text.text.Length > 0)	output.WriteLine("  " + text.name + ": " + text.text);
				}
			}
		}
		GameObject goMessage	= GameObject.Find("errormessage_text");
		Text message			= goMessage != null ? goMessage.GetComponent<Text>() : null;
		if(message != null && IsShown(message.transform) && message.text.Length > 0)	{
			output.WriteLine("errormessage_text: " + message.text);
		}
	}
}
