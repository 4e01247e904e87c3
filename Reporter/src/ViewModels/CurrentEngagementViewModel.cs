/*
 * Holds an engagement score and its period type, and looks up its localised label under the key
 * Engagement_ followed by that type.
 */
using static DewCore.Xamarin.Localization._;

namespace Reporter.ViewModels
{
    public class CurrentEngagementViewModel
    {
        public CurrentEngagementViewModel(int score, string type)
        {
            Score = score;
            Type = type;
        }

        public int Score { get; set; }
        public string Type { get; }
        public string Label => GetString("Engagement_" + Type);
    }
}
