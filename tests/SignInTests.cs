/*
 * Checks that both the game start and the login start log a sign-in, and that a title folder that
 * does not exist logs an error from the LoginWithCustomID request.
 */
using System.IO;

public class SignInTests
{
    [Fact]
    public void SignIn_LogsTheReadersIdInBothScenes_AndARefusalLogsTheReport()
    {
        using (var game = new Session()) Assert.True(game.Logged("[log] Logged In: "));
        using (var login = new Session(login: true)) Assert.True(login.Logged("[log] Logged In: "));
        using (var refused = new Session(title: Path.GetTempPath() + "no-title")) Assert.True(refused.Logged("[error] /Client/LoginWithCustomID"));
    }
}
