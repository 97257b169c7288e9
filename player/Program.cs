// The start of the program: builds the app's scene, then runs frames and reads typed commands from stdin,
// one a line (see notes/player-readme.md). Arguments: an optional data folder that keeps PlayerPrefs and
// downloads between runs (default: a fresh temp folder), and --creator for the artefact-creator scene.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GoogleARCore;
using Stubs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        const int FramesAfterCommand = 3;

        static Scene scene;
        static readonly Dictionary<object, int> shown = new Dictionary<object, int>();

        public static int Main(string[] args)
        {
            string folder = args.FirstOrDefault(a => a != "--creator");
            scene = args.Contains("--creator") ? Scene.LoadCreator(folder) : Scene.Load(folder);
            Console.WriteLine("data folder: " + scene.DataFolder);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                try
                {
                    Run(line);
                    Host.Frames(FramesAfterCommand);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                if (Host.QuitRequested)
                {
                    Console.WriteLine("the app quit");
                    break;
                }
            }
            return 0;
        }

        static float Number(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        static void Run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "tap": Tap(rest); break;
                case "touch": Host.TouchDown(Number(words[1]), Number(words[2])); break;
                case "move": Host.TouchMove(Number(words[1]), Number(words[2])); break;
                case "release": Host.TouchUp(); break;
                case "pinch": Pinch(Number(words[1])); break;
                case "wait": Host.RunSeconds(Number(words[1])); break;
                case "back": Host.KeyDown(KeyCode.Escape); break;
                case "pause": Host.Pause(); break;
                case "resume": Host.Resume(); break;
                case "rotate": scene.Rotate(); break;
                case "answer":
                    if (!Host.AnswerDialog(rest))
                    {
                        Console.WriteLine("no open dialog has a button " + rest);
                    }
                    break;
                case "reader": Host.ScreenReader = words[1] == "on"; break;
                case "focus": Host.Focus = Resolve(rest); break;
                case "device": Device(words[1], words[2]); break;
                case "show": Show(); break;
                case "ray": { RaycastHit h; bool b = Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(Number(words[1]), Number(words[2]), 0)), out h, 30f); Console.WriteLine("hit " + b + " " + (b ? h.collider.name + " " + h.point : "")); foreach (var a in UnityEngine.Object.FindObjectsOfType<Artefact>()) Console.WriteLine(a.name + " " + a.transform.position + " " + a.transform.localScale); } break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }

        /// <summary>
        /// By object name, else by the text it shows, else a globe marker by its artefact's id or title.
        /// </summary>
        static GameObject Resolve(string name)
        {
            GameObject go = scene.Find(name);
            if (go != null)
            {
                return go;
            }
            List<GameObject> all = scene.All();
            go = all.FirstOrDefault(g => g.activeInHierarchy && g.GetComponent<Text>() != null
                && string.Equals(g.GetComponent<Text>().text, name, StringComparison.OrdinalIgnoreCase));
            if (go != null)
            {
                return go;
            }
            GlobeLocation marker = UnityEngine.Object.FindObjectsOfType<GlobeLocation>().FirstOrDefault(l => l.artefactData != null
                && (l.artefactData.id == name || string.Equals(l.artefactData.title, name, StringComparison.OrdinalIgnoreCase)));
            return marker != null ? marker.gameObject : null;
        }

        /// <summary>
        /// A UI object is clicked (the nearest button, toggle or click handler from it upwards); anything
        /// else is touched where it is on the screen, for one frame.
        /// </summary>
        static void Tap(string name)
        {
            GameObject go = Resolve(name);
            if (go == null)
            {
                Console.WriteLine("nothing is called " + name);
                return;
            }
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<Button>() != null || t.GetComponent<Toggle>() != null || t.GetComponent<IPointerClickHandler>() != null)
                {
                    if (!Host.Click(t.gameObject))
                    {
                        Console.WriteLine(t.name + " can't be pressed now");
                    }
                    return;
                }
            }
            Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
            if (p.z <= 0f)
            {
                Console.WriteLine(name + " is behind the camera");
                return;
            }
            Host.TouchDown(p.x, p.y);
            Host.Frame();
            Host.TouchUp();
        }

        /// <summary> Two fingers about the screen centre, moving from 300 px apart to 300 * factor. </summary>
        static void Pinch(float factor)
        {
            const int steps = 10;
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            for (int i = 0; i <= steps; i++)
            {
                float half = 150f * Mathf.Lerp(1f, factor, (float)i / steps);
                Host.SetTouches(centre - new Vector2(half, 0f), centre + new Vector2(half, 0f));
                Host.Frame();
            }
            Host.SetTouches();
        }

        static void Device(string what, string value)
        {
            switch (what)
            {
                case "arcore":
                    Host.ArCoreApk = (ApkAvailabilityStatus)Enum.Parse(typeof(ApkAvailabilityStatus), value, true);
                    break;
                case "install":
                    Host.ArCoreInstallAnswer = (ApkInstallationStatus)Enum.Parse(typeof(ApkInstallationStatus), value, true);
                    break;
                case "tracking":
                    // on, off, or on with the floor plane at that height (none: no plane).
                    Host.ArCoreTracking = value != "off";
                    if (value == "none")
                    {
                        Host.FloorY = null;
                    }
                    else if (value != "on" && value != "off")
                    {
                        Host.FloorY = Number(value);
                    }
                    break;
                case "camera":
                case "storage":
                    // granted / denied: the permission now; allow / deny: the user's answer to the next request.
                    if (value == "allow" || value == "deny")
                    {
                        Host.PermissionAnswer = value == "allow";
                    }
                    else if (what == "camera")
                    {
                        Host.CameraPermission = value == "granted";
                    }
                    else
                    {
                        Host.StoragePermission = value == "granted";
                    }
                    break;
                case "network":
                    Host.Reachability = value == "none" ? NetworkReachability.NotReachable
                        : value == "mobile" ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.ReachableViaLocalAreaNetwork;
                    break;
                default:
                    Console.WriteLine("unknown device setting " + what);
                    break;
            }
        }

        /// <summary> The entries added to a recorded list since the last show. </summary>
        static List<string> New(List<string> list)
        {
            lock (list)
            {
                int from;
                shown.TryGetValue(list, out from);
                shown[list] = list.Count;
                return list.Skip(Math.Min(from, list.Count)).ToList();
            }
        }

        static void Print(string title, IEnumerable<string> lines)
        {
            List<string> items = lines.ToList();
            if (items.Count > 0)
            {
                Console.WriteLine(title + ":");
                foreach (string item in items)
                {
                    Console.WriteLine("  " + item);
                }
            }
        }

        static T Private<T>(Type type, string field) where T : UnityEngine.Object
        {
            T value = type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) as T;
            return value ? value : null;
        }

        /// <summary> The screen as text. Reading it creates nothing and changes nothing. </summary>
        static void Show()
        {
            StateMachine machine = Private<StateMachine>(typeof(StateMachine), "instance");
            Tutorial tutorial = Private<Tutorial>(typeof(Tutorial), "instance");
            Console.WriteLine("state: " + (machine != null ? machine.currentState + " (previous " + machine.previousState + ")" : "none")
                + "; tutorial: " + (PlayerPrefs.GetInt("TutorialDone", 0) == 1 ? "done" : tutorial != null ? tutorial.currentState.ToString() : "not started"));
            if (Host.DialogButtons != null)
            {
                Console.WriteLine("dialog: " + Host.DialogTitle + " " + Host.DialogMessage + " [" + string.Join("] [", Host.DialogButtons) + "]");
            }

            List<GameObject> live = scene.All().Where(Visible).ToList();
            Print("texts", live.Select(g => g.GetComponent<Text>())
                .Where(t => t != null && t.text.Length > 0).Select(t => t.name + ": " + t.text.Replace("\n", " / ")));
            Print("buttons", new[] { string.Join(", ", live.Select(Control).Where(c => c != null)) }.Where(s => s.Length > 0));
            Print("globe markers", UnityEngine.Object.FindObjectsOfType<GlobeLocation>().Where(l => l.artefactData != null).Select(l =>
                l.artefactData.title + (l.pulse.activeSelf ? " (new)" : " (visited)") + (l.IsShowing ? " with pin" : "")));

            Print("analytics", New(Host.Analytics));
            Print("opened URLs", New(Host.OpenedURLs));
            Print("settings intents", New(Host.SettingsIntents));
            Print("saved photos", New(Host.SavedPhotos));
            Print("sounds", new[] { string.Join(", ", New(Host.PlayedClips)) }.Where(s => s.Length > 0));
            Print("errors", New(Host.Logs).Where(l => l.StartsWith("[Error]")));
        }

        /// <summary> Active, and neither it nor a canvas group above it faded out. </summary>
        static bool Visible(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return false;
            }
            Graphic graphic = go.GetComponent<Graphic>();
            float alpha = graphic != null ? graphic.color.a : 1f;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                alpha *= group != null ? group.alpha : 1f;
            }
            return alpha > 0.01f;
        }

        static string Control(GameObject go)
        {
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle != null)
            {
                return go.name + (toggle.isOn ? " [on]" : " [off]");
            }
            Button button = go.GetComponent<Button>();
            if (button == null)
            {
                return null;
            }
            return go.name + (button.enabled && button.interactable ? "" : " (disabled)");
        }
    }
}
