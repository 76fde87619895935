/// <summary>
/// Holds the server base addresses; each is read from an environment variable when the type is
/// initialised and falls back to a built-in address when that variable is unset.
/// </summary>
public class ServerURLs
{
    public static readonly string MainServer = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://game.server.example:8080/SonicDashBoom" + 22.ToString() + "/";
    public static string ABTestServer = System.Environment.GetEnvironmentVariable("AB_TEST_SERVER_URL") ?? "http://downloads.example/ct4/abtests/";
    public static string BundleAddress = System.Environment.GetEnvironmentVariable("BUNDLE_SERVER_URL") ?? "http://downloads.example/ct4/";
}
