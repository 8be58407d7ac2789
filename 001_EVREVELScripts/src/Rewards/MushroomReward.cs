/*
 * Defines a reward that grants one potion from a fixed list of nine mushroom potions. The potion
 * type is fixed when the reward is constructed, either picked with the run's Rng or passed in
 * directly. The type is saved as its full name, and FromJson rebuilds the reward from that name,
 * falling back to the first list entry when the input is empty or cannot be resolved. OnSelect
 * calls the generic PotionCmd.TryToProcure through reflection, because the potion type is only
 * known at runtime.
 */
using System;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using EVREVEL.Scripts.Potions;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Rewards;
using STS2RitsuLib.Combat.Rewards;

namespace EVREVEL.Scripts.Rewards
{
    public class MushroomReward : ModCustomReward
    {
        private readonly Type _potionType;
        /// <summary>
        /// The index into this array is the only thing the Rng decides, and element 0 is the
        /// fallback used by FromJson.
        /// </summary>
        private static readonly Type[] MushroomPotions = new[]
        {
            typeof(Mlgcmg),
            typeof(Mlyymg),
            typeof(Mlmlmg),
            typeof(Mlnqpw),
            typeof(Mlzdys),
            typeof(Mlhmmg),
            typeof(Mlnmmg),
            typeof(Mljrmg),
            typeof(Mlmdmg),
        };

        public MushroomReward(Player player, Rng rng) : base(player)
        {
            // The draw is bounded by the array length, so adding or removing an entry changes the
            // odds without any other edit.
            int index = rng.NextInt(MushroomPotions.Length);
            _potionType = MushroomPotions[index];
        }

        public MushroomReward(Player player, Type potionType) : base(player)
        {
            _potionType = potionType;
        }

        public override RewardType ModRewardType => Entry.MushroomRewardType;
        protected override string? RewardIconPath => "res://EVREVEL/ui/potions/mushroom_reward.png";
        protected override string DescriptionLocTable => "gameplay_ui";
        protected override string DescriptionLocKey => "reward.mushroom.description";

        public override void MarkContentAsSeen()
        {
        }

        /// <summary>
        /// Only the namespace-qualified type name is written, with no assembly name; FromJson
        /// resolves it with Type.GetType.
        /// </summary>
        public override string? ToModRewardJson() => _potionType.FullName;

        public static MushroomReward? FromJson(Player player, string json)
        {
            if (string.IsNullOrEmpty(json))
                return new MushroomReward(player, MushroomPotions[0]);

            // The input is parsed as a JSON string literal, and the decoded text is treated as the
            // type name.
            var typeName = JsonSerializer.Deserialize<string>(json);
            if (string.IsNullOrEmpty(typeName))
                return new MushroomReward(player, MushroomPotions[0]);

            var type = Type.GetType(typeName);
            // Unknown names and types that are not potions both fall back to element 0 instead of
            // returning null. Any PotionModel type is accepted here, not only the nine listed
            // ones.
            if (type == null || !typeof(PotionModel).IsAssignableFrom(type))
                return new MushroomReward(player, MushroomPotions[0]);

            return new MushroomReward(player, type);
        }

        protected override async Task<bool> OnSelect()
        {
            // Looks up the overload that takes a single Player; if it is not found, the reward
            // counts as not taken.
            var method = typeof(PotionCmd).GetMethod("TryToProcure", new[] { typeof(Player) });
            if (method == null) return false;

            var genericMethod = method.MakeGenericMethod(_potionType);
            if (genericMethod == null) return false;

            // The method is static, so the target is null; the returned Task is awaited so the
            // reward completes only after the potion step finishes.
            var task = genericMethod.Invoke(null, new object[] { Player }) as Task;
            if (task == null) return false;

            await task;
            return true;
        }
    }
}
