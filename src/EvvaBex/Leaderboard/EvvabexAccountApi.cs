using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using App.Strings;

namespace EvvaBex.Leaderboard
{
    /// <summary>
    /// Client of the game server's account service: sign-in, the session token, roguelike
    /// character cloud saves and ranked matches. Every call answers with an AccountApiResult and
    /// never throws; a refused call or an unreachable server gives Success = false and an Error.
    /// The server's address is the EVVABEX_SERVER environment variable, or this machine.
    /// </summary>
    public static class EvvabexAccountApi
    {
        internal static readonly Uri BaseAddress = new Uri(
            string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("EVVABEX_SERVER"))
                ? "http://127.0.0.1:5080/"
                : Environment.GetEnvironmentVariable("EVVABEX_SERVER"));

        internal static readonly HttpClient Http = new HttpClient { BaseAddress = BaseAddress };

        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        // ---- account ----

        public static Task<AccountApiResult> LoginAsync(string username, string password)
            => SendAsync(HttpMethod.Post, "account/login", null, new { username, password });

        public static Task<AccountApiResult> RegisterAsync(string username, string email, string password)
            => SendAsync(HttpMethod.Post, "account/register", null, new { username, email, password });

        public static Task<AccountApiResult> RequestPasswordResetAsync(string email)
            => SendAsync(HttpMethod.Post, "account/password-reset", null, new { email });

        public static Task<AccountApiResult> ValidateSessionAsync(string token)
            => SendAsync(HttpMethod.Get, "account/session", token, null);

        public static Task<AccountApiResult> LogoutAsync(string token)
            => SendAsync(HttpMethod.Post, "account/logout", token, null);

        // ---- roguelike characters ----

        public static Task<AccountApiResult> ListRoguelikeCharactersAsync(string token)
            => SendAsync(HttpMethod.Get, "roguelike/characters", token, null);

        public static Task<AccountApiResult> LoadRoguelikeCharacterAsync(string token, long characterId)
            => SendAsync(HttpMethod.Get, "roguelike/characters/" + characterId, token, null);

        public static Task<AccountApiResult> DeleteRoguelikeCharacterAsync(string token, long characterId)
            => SendAsync(HttpMethod.Delete, "roguelike/characters/" + characterId, token, null);

        /// <summary>
        /// Saves a character's run. characterId 0 creates a new character; the answer carries the
        /// character's id and points and the account's points.
        /// </summary>
        public static Task<AccountApiResult> SaveRoguelikeCharacterAsync(string token, long characterId, int planet, bool ranked, int difficulty, int contracts, int heroClass, int wave, int lives, int gold, int level, bool fallen, bool victory, string summaryJson, string saveJson)
            => SendAsync(HttpMethod.Post, "roguelike/characters", token, new
            {
                characterId, planet, ranked, difficulty, contracts, heroClass, wave, lives, gold, level, fallen, victory, summaryJson, saveJson
            });

        // ---- ranked matches ----

        public static Task<AccountApiResult> StartRankedMatchAsync(string token, bool boost, int level, string clientVersion)
            => SendAsync(HttpMethod.Post, "ranked/start", token, new { boost, level, clientVersion });

        public static Task<AccountApiResult> SubmitRankedResultAsync(string token, bool won, bool boost, int level, int matchId, string clientVersion)
            => SendAsync(HttpMethod.Post, "ranked/result", token, new { won, boost, level, matchId, clientVersion });

        /// <summary>
        /// The server answers with the result's members as JSON (an error as { "error": ... }).
        /// A rejected session token (401) puts the session-expired codes in front of the error, which
        /// are what callers (the start's session check and the Account menu) look for before they sign out.
        /// </summary>
        private static async Task<AccountApiResult> SendAsync(HttpMethod method, string path, string token, object body)
        {
            try
            {
                using var request = new HttpRequestMessage(method, path);
                if (!string.IsNullOrEmpty(token))
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                if (body != null)
                    request.Content = JsonContent.Create(body, options: JsonOptions);

                using var response = await Http.SendAsync(request).ConfigureAwait(false);
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                AccountApiResult result = (text.Length > 0 ? JsonSerializer.Deserialize<AccountApiResult>(text, JsonOptions) : null) ?? new AccountApiResult();
                result.Success = response.IsSuccessStatusCode;
                if (!result.Success)
                {
                    if (string.IsNullOrEmpty(result.Error))
                        result.Error = response.ReasonPhrase ?? ((int)response.StatusCode).ToString();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        result.Error = StringTable.SessionExpiredCode() + " " + StringTable.GetString6679() + " " + result.Error;
                }
                return result;
            }
            catch (Exception ex)
            {
                return new AccountApiResult { Success = false, Error = ex.Message };
            }
        }
    }
}
