// Stand-in for the Google Play Games plug-in's client configuration (not available here): the builder the
// game uses, which only records whether saved games are enabled.
namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public PlayGamesClientConfiguration(bool savedGamesEnabled)
        {
            SavedGamesEnabled = savedGamesEnabled;
        }

        public bool SavedGamesEnabled { get; private set; }

        public class Builder
        {
            bool m_savedGames;

            public Builder EnableSavedGames()
            {
                m_savedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(m_savedGames);
            }
        }
    }
}
