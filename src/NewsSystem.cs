/*
 * Keeps a bounded list of news events in step with the space HUD newsline. Events get the current
 * space time as their creation date and are dropped once they expire or once the station behind a
 * mission event is deleted. Update runs after SpaceTimeSystem.Update each space tick and prunes
 * the list through IsNewsRelevant, removing each stale entry from the newsline as well as from the
 * list.
 */
namespace MELLAFEN
{
    public static class NewsSystem
    {
        public static void AddNews(News news, SpaceTime spaceTime, TravelMetadata travelMetadata, NewsEvent newsEvent)
        {
            // News raised while travelling is discarded, not queued.
            if (!travelMetadata.IsInTravel)
            {
                newsEvent.CreationDate = spaceTime.Time;
                // At ten entries the oldest one (index 0) is removed from both the HUD and the
                // list before appending, so a full list stays at ten.
                if (news.Values.Count == 10)
                {
                    var spaceHudScreen = UI.Get<SpaceHudScreen>();
                    spaceHudScreen.Newsline.RemoveEvent(news.Values[0]);
                    news.Values.RemoveAt(0);
                }

                news.Values.Add(newsEvent);
                var spaceHudScreen2 = UI.Get<SpaceHudScreen>();
                spaceHudScreen2.Newsline.AddEvent(newsEvent);
            }
        }

        public static bool IsNewsRelevant(SpaceTime spaceTime, Stations stations, NewsEvent newsEvent)
        {
            var newsLifetimeInHours = Data.Global.NewsLifetimeInHours;
            // An event created at hour 0 with a 24-hour lifetime is still relevant at exactly hour
            // 24 and expires only after that.
            if (newsEvent.CreationDate.AddHours(newsLifetimeInHours) < spaceTime.Time)
            {
                return false;
            }

            // For mission news, the first parameter is read as the station id.
            if (IsMissionNews(newsEvent) && StationSystem.IsStationDeleted(stations, newsEvent.Parameters[0]))
            {
                return false;
            }

            return true;
        }

        public static bool IsMissionNews(NewsEvent newsEvent)
        {
            var newsType = (int)newsEvent.NewsType;
            return (newsType >= 0 && newsType <= 14) || (newsType >= 19 && newsType <= 39);
        }

        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "SpaceTimeSystem.Update")]
        public static void Update(News news, Stations stations, SpaceTime spaceTime)
        {
            _ = Data.Global.NewsLifetimeInHours;
            // Iterating backwards keeps the remaining indices valid while RemoveAt shifts later
            // entries down.
            for (var num = news.Values.Count - 1; num >= 0; num--)
            {
                var newsEvent = news.Values[num];
                if (!IsNewsRelevant(spaceTime, stations, newsEvent))
                {
                    var spaceHudScreen = UI.Get<SpaceHudScreen>();
                    spaceHudScreen.Newsline.RemoveEvent(newsEvent);
                    news.Values.RemoveAt(num);
                }
            }
        }
    }
}
