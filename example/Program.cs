// The host's part: builds the scene, runs the frames and feeds the player's input from standard input,
// a command a line: "<frame> A|L|M" (a key pressed on that frame), "<frame> tap <x> <y>" (a touch begun
// at that point of the screen, 0 to 1), "<frame> click <button>".
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = 3000;
		for(int i = 0; i < args.Length; ++i) {
			switch(args[i]) {
			case "--seed": UnityEngine.Random.InitState(int.Parse(args[++i])); break;
			case "--frames": frames = int.Parse(args[++i]); break;
			case "--stage": Preference.StartStage = int.Parse(args[++i]); break;
			case "--distance": Preference.StartDistance = int.Parse(args[++i]); break;
			case "--bossrun": Preference.BossRun = true; break;
			default:
				Console.Error.WriteLine("usage: [--seed N] [--frames N] [--stage N] [--distance N] [--bossrun] < input");
				return 2;
			}
		}

		List<string> input = new List<string>();
		if(Console.IsInputRedirected) {
			string line;
			while((line = Console.In.ReadLine()) != null) input.Add(line);
		}
		Run(Scene.Build(), frames, input);
		return 0;
	}

	public static void Run(Scene scene, int frames, IEnumerable<string> input)
	{
		Dictionary<int, List<string[]>> commands = new Dictionary<int, List<string[]>>();
		foreach(string line in input) {
			string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if(w.Length < 2) continue;
			int frame = int.Parse(w[0]);
			if(!commands.ContainsKey(frame)) commands[frame] = new List<string[]>();
			commands[frame].Add(w);
		}
		for(int f = 0; f < frames; ++f) {
			List<string[]> list;
			if(commands.TryGetValue(Engine.Frame + 1, out list)) {
				foreach(string[] w in list) Feed(scene, w);
			}
			Engine.Step();
		}
	}

	static void Feed(Scene scene, string[] w)
	{
		switch(w[1]) {
		case "A": Input.PressKey(KeyCode.A); break;
		case "L": Input.PressKey(KeyCode.L); break;
		case "M": Input.PressKey(KeyCode.M); break;
		case "tap": Input.Tap(float.Parse(w[2], CultureInfo.InvariantCulture), float.Parse(w[3], CultureInfo.InvariantCulture)); break;
		case "click": scene.Click(w[2]); break;
		}
	}
}
