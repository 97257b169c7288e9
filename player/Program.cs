// The start of the program: builds the app's scene, then runs frames and reads typed commands from stdin,
// one a line (see README.md). Arguments: an optional data folder that keeps PlayerPrefs and
// downloads between runs (default: a fresh temp folder), and --creator for the artefact-creator scene.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using AssetBundles;
using GoogleARCore;
using Stubs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        /// <summary>
        /// Every command except show is followed by this many frames, so the app has reacted before
        /// the next line is read or shown.
        /// </summary>
        const int FramesAfterCommand = 3;

        static Scene scene;
        static int vibrations;
        /// <summary>
        /// For each recorded list, how many of its entries show has already printed. The key is the
        /// list object itself.
        /// </summary>
        static readonly Dictionary<object, int> shown = new Dictionary<object, int>();

        public static int Main(string[] args)
        {
            // The first argument that isn't --creator is the folder. With none it is null, and the
            // scene picks a fresh temp folder.
            string folder = args.FirstOrDefault(a => a != "--creator");
            scene = args.Contains("--creator") ? Scene.LoadCreator(folder) : Scene.Load(folder);
            // Static state is reset, so a second Main in the same process counts vibrations and
            // recorded entries from zero again.
            vibrations = 0;
            shown.Clear();
            Console.WriteLine("data folder: " + scene.DataFolder);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and # comments are skipped without being echoed.
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                // The echo puts each command ahead of its own output.
                Console.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                // A failing command (a missing word, a bad number, an unknown enum name) prints
                // its message and skips the trailing frames. The loop goes on.
                try
                {
                    Run(line);
                    // show only reads, so no frames run after it.
                    if (line != "show")
                    {
                        Host.Frames(FramesAfterCommand);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                // Checked after a failed command too.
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
            // Invariant culture, so a number parses the same on any machine locale. A malformed
            // one throws, and Main prints it.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        static void Run(string line)
        {
            // The line is trimmed and non-empty, so words[0] always exists. A missing later word
            // throws IndexOutOfRangeException, which Main prints.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // rest keeps its inner spaces, so a name like "Restore all" reaches Resolve whole.
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "tap": Tap(rest); break;
                case "touch": Host.TouchDown(Number(words[1]), Number(words[2])); break;
                case "move": Host.TouchMove(Number(words[1]), Number(words[2])); break;
                case "release": Host.TouchUp(); break;
                case "pinch": Pinch(Number(words[1])); break;
                // The last two words are the delta and everything between them is the name: "drag
                // Episodes panel -300 0" drags "Episodes panel" by (-300, 0).
                case "drag": Drag(string.Join(" ", words, 1, words.Length - 3), new Vector2(Number(words[words.Length - 2]), Number(words[words.Length - 1]))); break;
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
                // Any value but "on" turns the screen reader off.
                case "reader": Host.ScreenReader = words[1] == "on"; break;
                case "focus":
                    // Focus is set even when nothing matches, so an unknown name clears it.
                    Host.Focus = Resolve(rest);
                    if (Host.Focus == null)
                    {
                        Console.WriteLine("nothing is called " + rest);
                    }
                    break;
                case "device": Device(words[1], words[2]); break;
                case "show": Show(); break;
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
            // Only active Text objects count, compared ignoring case. The first in scene.All()
            // order wins.
            go = scene.All().FirstOrDefault(g => g.activeInHierarchy && g.GetComponent<Text>() != null
                && string.Equals(g.GetComponent<Text>().text, name, StringComparison.OrdinalIgnoreCase));
            if (go != null)
            {
                return go;
            }
            // The id must match exactly, but the title is compared ignoring case. Markers come
            // from FindObjectsOfType, so inactive ones are never found.
            GlobeLocation marker = UnityEngine.Object.FindObjectsOfType<GlobeLocation>().FirstOrDefault(l => l.artefactData != null
                && (l.artefactData.id == name || string.Equals(l.artefactData.title, name, StringComparison.OrdinalIgnoreCase)));
            return marker != null ? marker.gameObject : null;
        }

        /// <summary>
        /// A UI object is clicked (the nearest button, toggle or click handler from it upwards); an object
        /// with a collider is touched where it is on the screen, for one frame.
        /// </summary>
        static void Tap(string name)
        {
            GameObject go = Resolve(name);
            if (go == null)
            {
                Console.WriteLine("nothing is called " + name);
                return;
            }
            // Walks from the object up to the root, so naming a label clicks the control it sits
            // in. Only the nearest control is tried, even if Click refuses it.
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
            Collider collider = go.GetComponentInChildren<Collider>();
            // Without a collider the point stays zero, and its z of 0 falls into the check below.
            // z is the distance in front of the camera, so z <= 0 means the object is behind it.
            Vector3 p = collider != null ? Camera.main.WorldToScreenPoint(collider.transform.position) : Vector3.zero;
            if (p.z <= 0f)
            {
                Console.WriteLine("there is nothing to tap on " + name);
                return;
            }
            // Down, one frame, up: a tap that lasts one frame. The command's trailing frames run
            // after the finger has lifted.
            Host.TouchDown(p.x, p.y);
            Host.Frame();
            Host.TouchUp();
        }

        /// <summary> Two fingers about the screen centre, moving from 300 px apart to 300 * factor. </summary>
        static void Pinch(float factor)
        {
            const int steps = 10;
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // Runs steps + 1 frames, with both ends included. With factor 2 the half gap goes 150,
            // 165 ... 300, so the fingers end 600 px apart.
            for (int i = 0; i <= steps; i++)
            {
                float half = 150f * Mathf.Lerp(1f, factor, (float)i / steps);
                Host.SetTouches(centre - new Vector2(half, 0f), centre + new Vector2(half, 0f));
                Host.Frame();
            }
            // No touches, so both fingers lift in the same call.
            Host.SetTouches();
        }

        /// <summary>
        /// A finger drag by delta pixels on a scroll view (or an item on it): the finger stays down for the next
        /// frame, so the view moves on while it is held, and lifts over the UI in the frame after (no tap on the
        /// globe behind it).
        /// </summary>
        static void Drag(string name, Vector2 delta)
        {
            GameObject go = Resolve(name);
            if (go == null)
            {
                Console.WriteLine("nothing is called " + name);
                return;
            }
            // The finger goes down at the screen centre whatever the named object is; only the
            // drag itself targets it.
            Host.TouchDown(Screen.width / 2f, Screen.height / 2f);
            Host.Drag(go, delta);
            Host.Frame();
            Host.PointerOverUI = true;
            Host.TouchUp();
        }

        static void Device(string what, string value)
        {
            switch (what)
            {
                case "arcore":
                    // Names are matched ignoring case. An unknown one throws ArgumentException,
                    // which Main reports.
                    Host.ArCoreApk = (ApkAvailabilityStatus)Enum.Parse(typeof(ApkAvailabilityStatus), value, true);
                    break;
                case "install":
                    Host.ArCoreInstallAnswer = (ApkInstallationStatus)Enum.Parse(typeof(ApkInstallationStatus), value, true);
                    break;
                case "tracking":
                    // on, off, or on with the floor plane at that height (none: no plane).
                    Host.ArCoreTracking = value != "off";
                    // "on" and "off" leave the floor height as it was.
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
                    // Anything but "none" or "mobile" means a local network.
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
                // A missing key leaves from at 0, so the first show prints the whole list.
                shown.TryGetValue(list, out from);
                shown[list] = list.Count;
                // Example: 5 printed and now 8, so entries 5 to 7 are printed and 8 is stored. A
                // list cleared below the stored count prints nothing and stores its smaller count.
                return list.Skip(Math.Min(from, list.Count)).ToList();
            }
        }

        static void Print(string title, IEnumerable<string> lines)
        {
            List<string> items = lines.ToList();
            // An empty section prints nothing, not even its title.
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
            // Unity's bool test is false for a destroyed object, so a destroyed instance reads as
            // null and shows as none.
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
            // Texts that are a control, or a direct child of one, are left out here because
            // Control prints them as that control's labels.
            Print("texts", live.Select(g => g.GetComponent<Text>()).Where(t => t != null && t.text.Length > 0 && Control(t.transform) == null
                && Control(t.transform.parent) == null)
                .Select(t => t.name + ": " + t.text.Replace("\n", " / ")));
            Print("buttons", live.Select(g => Control(g.transform)).Where(c => c != null));
            LineRenderer lines = UnityEngine.Object.FindObjectsOfType<LineRenderer>().FirstOrDefault(l => l.GetComponent<MarkerLines>() != null);
            // "joined by lines" is added only when the marker lines have points and an alpha above
            // 0.01.
            Print("globe markers" + (lines != null && lines.positionCount > 0 && lines.material.color.a > 0.01f ? " (joined by lines)" : ""),
                UnityEngine.Object.FindObjectsOfType<GlobeLocation>().Where(l => l.artefactData != null).Select(l => l.artefactData.title
                + (l.pulse.activeSelf ? " (new)" : " (visited)") + (l.IsShowing ? " with pin" : "") + (l.thumbnail.sprite != null ? " and thumbnail" : "")));
            AudioManager audio = UnityEngine.Object.FindObjectOfType<AudioManager>();
            if (audio != null && audio.audioMixer != null)
            {
                Print("mixer", Scene.MixerParameters.Where(p =>
                {
                    float db;
                    // Parameters the mixer doesn't expose are skipped. Anything below -80 dB
                    // counts as muted.
                    return audio.audioMixer.GetFloat(p, out db) && db < -80f;
                }).Select(p => p + " muted"));
            }
            AssetLoader loader = UnityEngine.Object.FindObjectOfType<AssetLoader>();
            AssetBundleDownloadManager downloads = UnityEngine.Object.FindObjectOfType<AssetBundleDownloadManager>();
            if (loader != null && downloads != null && loader.IsLoaded)
            {
                // Bundles without a downloader are left out, and the rest are counted per status.
                Console.WriteLine("bundles: " + string.Join(", ", loader.assetBundles.Select(downloads.GetDownloader).Where(d => d != null)
                    .GroupBy(d => d.status).Select(g => g.Count() + " " + g.Key)) + (downloads.IsDownloading ? ", downloading" : ""));
            }
            // Only the vibrations since the last show are printed.
            if (Host.Vibrations != vibrations)
            {
                Console.WriteLine("vibrations: " + (Host.Vibrations - vibrations));
                vibrations = Host.Vibrations;
            }

            // Each New call marks its entries as shown, so every entry appears in one show only.
            Print("analytics", New(Host.Analytics));
            Print("opened URLs", New(Host.OpenedURLs));
            Print("settings intents", New(Host.SettingsIntents));
            Print("saved photos", New(Host.SavedPhotos));
            // All new clips go on one line. An empty line is dropped, so the title is left out
            // too.
            Print("sounds", new[] { string.Join(", ", New(Host.PlayedClips)) }.Where(s => s.Length > 0));
            // All new log lines are marked as shown, but only those starting with [Error] are
            // printed.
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
            // The Graphic's own alpha counts along with every canvas group up to the root. Alpha 1
            // under groups of 0.5 and 0.01 gives 0.005, which is hidden.
            float alpha = graphic != null ? graphic.color.a : 1f;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                alpha *= group != null ? group.alpha : 1f;
            }
            return alpha > 0.01f;
        }

        /// <summary> A button or toggle with its state and the labels it shows; null for anything else. </summary>
        static string Control(Transform t)
        {
            // Button is tried before Toggle, and the cast lets ?? join the two types. A null t, as
            // from a root's parent, gives null.
            Selectable control = t == null ? null : (Selectable)t.GetComponent<Button>() ?? t.GetComponent<Toggle>();
            if (control == null)
            {
                return null;
            }
            Toggle toggle = control as Toggle;
            string text = t.name + (toggle == null ? "" : toggle.isOn ? " [on]" : " [off]") + (control.enabled && control.interactable ? "" : " (disabled)")
                + (t.localScale.x == 1f ? "" : " (scale " + t.localScale.x.ToString("F3", CultureInfo.InvariantCulture) + ")");
            // Covers the control itself and its direct children only, since enumerating a
            // Transform yields no grandchildren.
            foreach (Transform child in new[] { t }.Concat(t.Cast<Transform>()))
            {
                Text label = child.GetComponent<Text>();
                if (label != null && label.text.Length > 0 && Visible(child.gameObject))
                {
                    text += " \"" + label.text + "\"";
                }
            }
            return text;
        }
    }
}
