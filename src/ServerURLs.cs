public class ServerURLs
{
    public static readonly string MainServer = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://game.server.example:8080/SonicDashBoom" + 22.ToString() + "/";
    public static string ABTestServer = "http://downloads.example/ct4/abtests/";
    public static string BundleAddress = "http://downloads.example/ct4/";
}
