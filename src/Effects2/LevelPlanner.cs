/*
 * Plans Trial-mode levels in 30-level blocks of lane paths, per-level lane slots, next-level lane
 * choices, boss rewards on every fifth level and random settings on ordinary lanes. Generate
 * builds a whole block the first time any of its levels is queried, and the result is cached until
 * Configure clears it. A block depends only on the seed, its start level, the path count and
 * session state at generation time. Callers record the player's lane with SetCheckpoint, and
 * GetAnchor and GetVisibleSlots use it to show the lanes reachable from that lane.
 */
using App.Rendering;
using Core;
using Hud;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Effects2
{
    /// <summary>
    /// Deterministic lane and reward planner for Trial mode, generated in blocks of 30 levels.
    /// </summary>
    internal class LevelPlanner
    {
        /// <summary>
        /// Levels per generated block: BlockStart maps 1–30 to 1 and 31–60 to 31.
        /// </summary>
        public const int BlockSize      = 30;
        /// <summary>
        /// Cap on stored next-level lanes per (level, lane) in RecordChoice, matching the literal
        /// cap of three in GetVisibleSlots.
        /// </summary>
        private const int MaxChoices    = 3;
        public const int ValueCount     = 7;
        /// <summary>
        /// Used as a lane number: lane 3 is the single target of each block's final step, where the
        /// Ultimate reward is placed.
        /// </summary>
        public const int MaxPerSlot     = 3;

        /// <summary>
        /// One selectable lane on a level: ordinary levels set Kind and leave Reward null, while
        /// milestone levels set Kind to None and Reward to a boss kind.
        /// </summary>
        public struct Slot
        {
            public int Lane;
            public Setting Kind;
            public BossController.BossKind? Reward;
        }

        /// <summary>
        /// An entry for a block's first level marks that whole block as generated.
        /// </summary>
        private readonly Dictionary<int, List<Slot>> slotsByLevel = new();

        // Lane choices: (level, lane) -> lanes reachable on the next level
        private readonly Dictionary<int, Dictionary<int, List<int>>> nextLanes = new();

        // Lane chosen per level
        private readonly Dictionary<int, int> checkpoints = new();
        private int seed;
        /// <summary>
        /// Number of lane paths Generate traces per block, not the lane range: lanes run from 0 to
        /// 6.
        /// </summary>
        private int laneCount = 6;
        /// <summary>
        /// Snap targets on milestone steps, while StartLanes spreads the paths on each block's
        /// second level.
        /// </summary>
        private static readonly int[] TargetLanes = new[] { 1, 3, 5 };
        private static readonly int[] StartLanes = new[] { 1, 3, 5 };

        public void Configure(int newSeed, int difficulty)
        {
            seed = newSeed;
            laneCount = difficulty >= 4 ? 7 : 6;
            // Clearing every cache forces regeneration with the new seed and path count, and drops
            // checkpoints that refer to the old layout.
            slotsByLevel.Clear();
            nextLanes.Clear();
            checkpoints.Clear();
        }

        public static bool IsMilestone(int level)
        {
            // Because BlockSize is a multiple of 5, milestones fall at the same offsets 4, 9, …,
            // 29 in every block.
            return level % 5 == 0;
        }

        public static int BlockStart(int level)
        {
            // Clamps to 1 first, so 0 and negatives map to block 1; for example level 45 gives (44
            // / 30) * 30 + 1 = 31.
            return (Math.Max(1, level) - 1) / BlockSize * BlockSize + 1;
        }

        public List<Slot> GetSlots(int level)
        {
            // level must be at least 1: for lower values Generate builds block 1, but no entry
            // exists under that key.
            Generate(level);
            return slotsByLevel[level];
        }

        /// <summary>
        /// Returns the lanes on the next level that can be reached from the given lane of the given level.
        /// </summary>
        public IReadOnlyList<int> GetChoices(int level, int lane)
        {
            Generate(level);
            // Entries exist only for the first 29 levels of a block, so the block's last level, or
            // a lane no path uses, yields the empty array.
            if (nextLanes.TryGetValue(level, out var dict) && dict.TryGetValue(lane, out var list))
            {
                return list;
            }
            return Array.Empty<int>();
        }

        public BossController.BossKind? FindReward(int level, int lane)
        {
            Generate(level);
            // Returns the reward of the first slot on that lane, or null for an unused lane or a
            // non-milestone level.
            foreach (var item in slotsByLevel[level])
            {
                if (item.Lane == lane)
                {
                    return item.Reward;
                }
            }
            return null;
        }

        public int? GetCheckpoint(int level)
        {
            if (checkpoints.TryGetValue(level, out var val))
            {
                return val;
            }
            return null;
        }

        public void SetCheckpoint(int level, int lane)
        {
            // Stores the lane without checking that it exists on the level; GetAnchor prefers it
            // to its middle-slot fallback.
            checkpoints[level] = lane;
        }

        public int GetAnchor(int level)
        {
            int start = BlockStart(level);
            // A block's first level has no earlier level in the same block, so the anchor is the
            // shared start lane 3.
            if (level <= start)
            {
                return 3;
            }
            if (checkpoints.TryGetValue(level - 1, out int value))
            {
                return value;
            }
            // Without a checkpoint the anchor is the middle slot of the previous level; for
            // example lanes [1, 3, 5] give index 1, which is lane 3.
            List<Slot> list = GetSlots(level - 1);
            if (list.Count <= 0)
            {
                return 3;
            }
            return list[list.Count / 2].Lane;
        }

        public Slot[] GetVisibleSlots(int level)
        {
            Generate(level);
            int start = BlockStart(level);
            // A block's first level holds only lane 3, because every path starts there, so all of
            // its slots are shown.
            if (level == start)
            {
                return slotsByLevel[level].ToArray();
            }
            int anchor = GetAnchor(level);
            // Here level − 1 lies in the same block, so its choices were recorded by the same
            // Generate run.
            IReadOnlyList<int> choices = GetChoices(level - 1, anchor);
            List<Slot> list = slotsByLevel[level];
            List<Slot> visible = new List<Slot>();
            foreach (var item in list)
            {
                if (choices.Contains(item.Lane))
                {
                    visible.Add(item);
                }
            }
            // If the anchor lane leads to nothing on this level, for example a checkpoint on an
            // unused lane, the middle slot is shown so a non-empty level is never blank.
            if (visible.Count == 0 && list.Count > 0)
            {
                visible.Add(list[list.Count / 2]);
            }
            if (visible.Count > 3)
            {
                visible.RemoveRange(3, visible.Count - 3);
            }
            return visible.ToArray();
        }

        /// <summary>
        /// Fisher–Yates shuffle on a copy, consuming Count − 1 draws from random, so changing the
        /// item count shifts every later draw in the block.
        /// </summary>
        private static List<T> Shuffle<T>(IEnumerable<T> items, Random random)
        {
            List<T> list = new List<T>(items);
            for (int i = list.Count - 1; i > 0; i--)
            {
                int index = random.Next(i + 1);
                (list[i], list[index]) = (list[index], list[i]);
            }
            return list;
        }

        private static int Nearest(int value, int[] candidates)
        {
            // The strict < keeps the earlier candidate on ties: with {1, 3, 5}, value 2 maps to 1
            // and value 4 maps to 3.
            int best = candidates[0];
            foreach (int candidate in candidates)
            {
                if (Math.Abs(candidate - value) < Math.Abs(best - value))
                {
                    best = candidate;
                }
            }
            return best;
        }

        private static bool IsMilestoneAt(int step, ref GenerationState state)
        {
            return IsMilestone(state.BaseLevel + step);
        }

        private static int[] GetTargets(int step, ref GenerationState state)
        {
            // A block's last level, 30k + 30, is always a milestone, and snapping every path to
            // lane 3 there leaves it a single lane for the Ultimate reward.
            if (step != state.Length - 1)
            {
                return TargetLanes;
            }
            return new[] { MaxPerSlot };
        }

        private static bool Crosses(int from, int to, ref Route route)
        {
            foreach (var move in route.Moves)
            {
                int moveFrom = move.Item1;
                int moveTo = move.Item2;
                // A move crosses a stored one when it starts strictly on one side and ends
                // strictly on the other, so (3, 2) crosses (2, 3) but moves that share an endpoint
                // do not.
                if ((from < moveFrom && to > moveTo) || (from > moveFrom && to < moveTo))
                {
                    return true;
                }
            }
            return false;
        }

        private static void AddLane(int step, int lane, ref GenerationState state)
        {
            if (!state.LaneChoices[step].Contains(lane))
            {
                state.LaneChoices[step].Add(lane);
            }
        }

        /// <summary>
        /// state is passed by ref so that the bag and cursor advances persist across milestones; a
        /// copy would redraw from the same position.
        /// </summary>
        private static BossController.BossKind DrawReward(HashSet<BossController.BossKind> used, ref GenerationState state)
        {
            // The bag is drawn in order and refilled with a fresh shuffle when exhausted, so
            // rewards cycle evenly; rewards already used on this level are skipped, with 2 × 5 + 2
            // = 12 attempts before a random pick that may repeat one.
            for (int attempt = 0; attempt < state.RewardPool.Count * 2 + 2; attempt++)
            {
                if (state.RewardCursor >= state.RewardBag.Count)
                {
                    state.RewardBag = Shuffle<BossController.BossKind>(state.RewardPool, state.Random);
                    state.RewardCursor = 0;
                }
                BossController.BossKind reward = state.RewardBag[state.RewardCursor++];
                if (!used.Contains(reward))
                {
                    return reward;
                }
            }
            return state.RewardPool[state.Random.Next(state.RewardPool.Count)];
        }

        private void RecordChoice(int level, int fromLane, int toLane)
        {
            if (!nextLanes.TryGetValue(level, out var dict))
            {
                nextLanes[level] = dict = new Dictionary<int, List<int>>();
            }
            if (!dict.TryGetValue(fromLane, out var list))
            {
                dict[fromLane] = list = new List<int>();
            }
            // Keeps the first three distinct targets in path order and drops any later ones.
            if (list.Count < MaxChoices && !list.Contains(toLane))
            {
                list.Add(toLane);
            }
        }

        private void Generate(int level)
        {
            GenerationState state = default;
            state.BaseLevel = BlockStart(level);
            // Each block is generated once, and the state set up above is discarded on this path.
            if (slotsByLevel.ContainsKey(state.BaseLevel))
            {
                return;
            }
            GameSession session = GameSession.GetInstance();
            // Seeding per block makes each block reproducible whichever block is queried first;
            // for example seed 7 and block 31 give 7 + 3131 = 3138. Every draw below comes from
            // this sequence, so reordering draws changes the whole block.
            state.Random = new Random(seed + state.BaseLevel * 101);
            int lastLevel = state.BaseLevel + BlockSize - 1;
            state.Length = 30;
            int[][] paths = new int[laneCount][];
            for (int i = 0; i < laneCount; i++)
            {
                paths[i] = new int[state.Length];
            }
            for (int p = 0; p < laneCount; p++)
            {
                paths[p][0] = 3;
                // All paths start on lane 3 and split on the second level by path index, so six
                // paths give 1, 3, 5, 1, 3, 5.
                paths[p][1] = StartLanes[p % StartLanes.Length];
            }
            for (int step = 2; step < state.Length; step++)
            {
                Route route;
                // Paths move only on milestones, where they snap to the nearest target, and on the
                // level right after one, where they shift by at most one lane; otherwise they keep
                // their lane.
                bool atMilestone = IsMilestoneAt(step, ref state);
                bool afterMilestone = IsMilestoneAt(step - 1, ref state);
                route.Moves = new List<(int, int)>();
                for (int p = 0; p < laneCount; p++)
                {
                    int from = paths[p][step - 1];
                    int to;
                    if (atMilestone)
                    {
                        to = Nearest(from, GetTargets(step, ref state));
                    }
                    else if (afterMilestone)
                    {
                        to = from;
                        // The shuffled order decides whether staying, left or right is tried
                        // first. Candidates outside lanes 0–6, or crossing a move an earlier path
                        // made at this step, are skipped, and the path keeps its lane if none fit.
                        IEnumerable<int> candidates = Shuffle<int>(new[] { from - 1, from, from + 1 }, state.Random);
                        foreach (int candidate in candidates)
                        {
                            if (candidate >= 0 && candidate < 7 && !Crosses(from, candidate, ref route))
                            {
                                to = candidate;
                                break;
                            }
                        }
                    }
                    else
                    {
                        to = from;
                    }
                    paths[p][step] = to;
                    // Stored so that later paths at this step are checked against this move; route
                    // is rebuilt for each step.
                    route.Moves.Add((from, to));
                }
            }
            state.LaneChoices = new List<int>[state.Length];
            for (int step = 0; step < state.Length; step++)
            {
                state.LaneChoices[step] = new List<int>();
            }
            for (int p = 0; p < laneCount; p++)
            {
                // This runs once per path but is deduplicated, so step 0 holds only lane 3.
                AddLane(0, MaxPerSlot, ref state);
                for (int step = 1; step < state.Length; step++)
                {
                    AddLane(step, paths[p][step], ref state);
                    // The move into step is stored under the previous level, which is the key
                    // GetChoices looks up.
                    RecordChoice(state.BaseLevel + step - 1, paths[p][step - 1], paths[p][step]);
                }
            }
            for (int step = 0; step < state.Length; step++)
            {
                // Ascending order fixes the order of reward draws and makes list.Count / 2 a
                // middle lane in GetAnchor and GetVisibleSlots.
                state.LaneChoices[step].Sort();
            }
            state.RewardPool = new List<BossController.BossKind>
            {
                BossController.BossKind.Standard,
                BossController.BossKind.Ember,
                BossController.BossKind.Glacial,
                BossController.BossKind.Verdant,
                BossController.BossKind.Radiant
            };
            state.RewardBag = Shuffle(state.RewardPool, state.Random);
            state.RewardCursor = 0;
            Dictionary<int, Dictionary<int, BossController.BossKind>> rewards = new Dictionary<int, Dictionary<int, BossController.BossKind>>();
            for (int step = 0; step < state.Length; step++)
            {
                int stepLevel = state.BaseLevel + step;
                if (!IsMilestone(stepLevel))
                {
                    continue;
                }
                Dictionary<int, BossController.BossKind> laneRewards = new Dictionary<int, BossController.BossKind>();
                // The final level's only lane is 3, because of GetTargets, so that lane alone
                // receives Ultimate.
                if (stepLevel == lastLevel)
                {
                    laneRewards[MaxPerSlot] = BossController.BossKind.Ultimate;
                }
                else
                {
                    // Keeps rewards distinct among the lanes of one milestone level.
                    HashSet<BossController.BossKind> used = new HashSet<BossController.BossKind>();
                    foreach (int lane in state.LaneChoices[step])
                    {
                        BossController.BossKind reward = DrawReward(used, ref state);
                        used.Add(reward);
                        laneRewards[lane] = reward;
                    }
                }
                rewards[stepLevel] = laneRewards;
            }
            for (int step = 0; step < state.Length; step++)
            {
                int stepLevel = state.BaseLevel + step;
                List<Slot> list = new List<Slot>();
                bool isMilestone = IsMilestone(stepLevel);
                List<Setting> kinds = new List<Setting>
                {
                    Setting.Fog,
                    Setting.Swarm,
                    Setting.Armored,
                    Setting.Elite,
                    Setting.Darkness,
                    Setting.Poison,
                    Setting.Regeneration,
                    Setting.Shields,
                    Setting.Haste,
                    Setting.Explosive,
                    Setting.Cursed,
                    Setting.Frozen,
                    Setting.Burning,
                    Setting.Narrow,
                    Setting.Chaos
                };
                // Session state is read at generation time, so cached blocks keep it until
                // Configure clears them.
                if (session.HasBossLevelFour())
                {
                    kinds.Add(Setting.Bonus);
                }
                // These thresholds compare absolute levels, so they affect only the first block.
                if (stepLevel < 3)
                {
                    kinds.Remove(Setting.Elite);
                }
                if (stepLevel < 4)
                {
                    kinds.Remove(Setting.Poison);
                    kinds.Remove(Setting.Cursed);
                    kinds.Remove(Setting.Explosive);
                }
                if (stepLevel < 11)
                {
                    kinds.Remove(Setting.Chaos);
                }
                if (session.IsFlagUnlocked(2))
                {
                    kinds.Remove(Setting.Elite);
                }
                // Every lane on the first level of a block stays plain.
                bool isFirst = stepLevel == state.BaseLevel;
                bool hasPlain = false;
                foreach (int lane in state.LaneChoices[step])
                {
                    Setting kind;
                    Slot slot;
                    if (isMilestone)
                    {
                        List<Slot> milestoneSlots = list;
                        slot = default(Slot);
                        slot.Lane = lane;
                        slot.Kind = Setting.None;
                        // Every lane here has an entry, because rewards was built from the same
                        // LaneChoices step.
                        slot.Reward = rewards[stepLevel][lane];
                        milestoneSlots.Add(slot);
                        continue;
                    }
                    kind = Setting.None;
                    // NextDouble is drawn for each lane except on a block's first level. With
                    // chance 0.42 a lane stays plain, but once one plain lane exists, each later
                    // lane draws a setting while any remain. Drawn settings are removed, so no two
                    // lanes on a level share one.
                    if (!isFirst && (!(state.Random.NextDouble() < 0.42) || hasPlain) && kinds.Count > 0)
                    {
                        int index = state.Random.Next(kinds.Count);
                        kind = kinds[index];
                        kinds.RemoveAt(index);
                    }
                    hasPlain |= kind == Setting.None;
                    List<Slot> levelSlots = list;
                    slot = default(Slot);
                    slot.Lane = lane;
                    slot.Kind = kind;
                    levelSlots.Add(slot);
                }
                slotsByLevel[stepLevel] = list;
            }
            // Sorts the target lists of every generated block, including earlier blocks whose
            // lists are already sorted.
            foreach (var (_, lanesByFrom) in nextLanes)
            {
                foreach (var (_, targets) in lanesByFrom)
                {
                    targets.Sort();
                }
            }
        }

        /// <summary>
        /// Per-block generation data, passed by ref between the static helpers so that changes to
        /// the cursor and bag persist.
        /// </summary>
        private struct GenerationState
        {
            public int BaseLevel;
            public int Length;
            public List<int>[] LaneChoices;
            public int RewardCursor;
            public List<BossController.BossKind> RewardBag;
            public List<BossController.BossKind> RewardPool;
            public Random Random;
        }

        /// <summary>
        /// Moves already taken by earlier paths at one step, which Crosses checks a new move
        /// against.
        /// </summary>
        private struct Route
        {
            public List<(int, int)> Moves;
        }
    }
}
