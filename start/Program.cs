// The start: loads the start-up scene, then reads one user action per line from standard input and prints the screen after each.
// What a handler throws is logged and shown after the screen as "! Type: message (at the program's frame)"; the session goes on.
// Option --boot-seconds N: take the first line after N seconds of start-up (e.g. to press the force-backup button while loading).
// Option --cloud-tests: load the cloud test screen (CS_PlayFabTests) after start-up.
using System;
using System.Globalization;

namespace SellaTroStart
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int at = Array.IndexOf(args, "--boot-seconds");
            Session session = at >= 0 && at + 1 < args.Length && float.TryParse(args[at + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float secs)
                ? Session.Boot(secs) : Session.Boot();
            if (Array.IndexOf(args, "--cloud-tests") >= 0) session.LoadScene(SceneTable.CloudTestsScene);
            Print(session);
            foreach (string e in session.Exceptions) Console.WriteLine("! " + e);
            string line;
            while (!session.Ended && (line = Console.In.ReadLine()) != null)
            {
                Console.WriteLine("> " + line.Trim());
                try { if (!session.Do(line)) break; }
                catch (Exception ex) { Console.WriteLine("! " + ex.GetType().Name + ": " + ex.Message); continue; }
                if (session.Error != null) Console.WriteLine("! " + session.Error);
                else Print(session);
                foreach (string e in session.Exceptions) Console.WriteLine("! " + e);
            }
            if (session.Ended) Console.WriteLine("(the program quit)");
            return 0;
        }

        static void Print(Session s)
        {
            foreach (string l in s.Screen) Console.WriteLine(l);
            Console.WriteLine();
        }
    }
}
