using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace EvvaBex.Leaderboard
{
    /// <summary>
    /// Client of the game server's score leaderboard, at the same address as the account service.
    /// </summary>
    public class EvvabexLeaderboard
    {
        /// <summary>
        /// Sends one score and returns the server's answer as text, an error answer included.
        /// playerId identifies the player (the account for a signed-in player); the token, when
        /// given, lets the server tie the score to that account. A network failure throws.
        /// </summary>
        public async Task<string> SubmitScoreAsync(string playerName, int stage, int score, string playerId, string token)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "scores");
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Content = JsonContent.Create(new { name = playerName, stage, score, playerId }, options: EvvabexAccountApi.JsonOptions);

            using var response = await EvvabexAccountApi.Http.SendAsync(request).ConfigureAwait(false);
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }
}
