using System;
using System.IO;
using System.Linq;
using Stubs;
using UnityEngine;
using Xunit;

namespace Jobs
{
    // Base of the job tests: each Launch is one run of the player's own program (its scene, its
    // frame loop and its typed commands, see README.md) in this test's data folder, so a later
    // launch finds what an earlier one kept. The scene stays alive after a launch for inspection.
    public abstract class JobTest : IDisposable
    {
        // A first launch that agrees to the terms, skips the tutorial and explores the first artefact.
        protected const string Explore = "wait 4\ntap AgreeButton\nwait 3\ntap SkipTutorialButton\nanswer Skip\nwait 1";

        protected readonly string folder = Path.Combine(Path.GetTempPath(), "tests-jobs-" + Guid.NewGuid().ToString("N"));

        // Runs the player over the commands (an item may hold several lines) and returns what each
        // `show` printed; a command the player could not carry out fails the test.
        protected string[] Launch(params string[] commands) => Run(new[] { folder }, commands);

        protected string[] LaunchCreator(params string[] commands) => Run(new[] { folder, "--creator" }, commands);

        static string[] Run(string[] args, string[] commands)
        {
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(string.Join("\n", commands)));
            Console.SetOut(output);
            try
            {
                Player.Program.Main(args);
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
            string text = output.ToString().Replace("\r", "");
            Assert.DoesNotMatch("(?m)^(nothing is called|.* can't be pressed now|no open dialog|there is nothing to tap|unknown |error: )", text);
            return text.Split("> show\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();
        }

        // Preferences as a previous run left them, e.g. ("AgreedTsAndCs", 1).
        protected void Prefs(params (string key, int value)[] prefs)
        {
            Host.SetDataFolders(Path.Combine(folder, "persistent"), Path.Combine(folder, "cache"));
            foreach ((string key, int value) in prefs)
            {
                PlayerPrefs.SetInt(key, value);
            }
            PlayerPrefs.Save();
        }

        protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        public void Dispose()
        {
            Host.Reset();
            Directory.Delete(folder, true);
        }
    }
}
