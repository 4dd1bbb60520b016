// Stand-in for the Unity player (the host's part): starts the game scene, or the login scene with
// "login", then reads commands from standard input. Settings: --title DIR, --data DIR (or the
// environment variables PLAYFAB_TITLE_FOLDER and PLAYFAB_DATA_FOLDER).
using PlayFab;

public static class Program
{
    public static int Main(string[] args)
    {
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--title") PlayFabSettings.TitleFolder = args[i + 1];
            if (args[i] == "--data") PlayFabSettings.DataFolder = args[i + 1];
        }
        var player = new Player();
        if (Array.IndexOf(args, "login") >= 0) player.StartLogin(); else player.StartGame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var screen = player.Command(line);
            if (screen == null) break;
            Console.Write(screen);
        }
        return 0;
    }
}
