using Xunit;

public class SmokeTest
{
    [Fact]
    public void MenuShows()
    {
        using (var game = new Game("MainMenu"))
            Assert.Contains("Button: Chess", game.Screen.ToString());
    }
}
