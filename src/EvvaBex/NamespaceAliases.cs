// GameSession names these classes as SaveLoad.RoguelikeSaveData and Leaderboard.AccountApiResult,
// as it could inside namespace EvvaBex; from namespace Core those names need these aliases.
global using SaveLoad = EvvaBex.SaveLoad;
global using Leaderboard = EvvaBex.Leaderboard;
