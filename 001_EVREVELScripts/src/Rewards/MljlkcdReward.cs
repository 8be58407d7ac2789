/*
 * Defines a custom reward that gives the player the Mljlkcd relic when chosen, and refuses when
 * the player already holds one, so a second copy is never granted.
 */
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.Relics;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Rewards;
using STS2RitsuLib.Combat.Rewards;

namespace EVREVEL.Scripts.Rewards
{
    public class MljlkcdReward : ModCustomReward
    {
        public MljlkcdReward(Player player) : base(player)
        {
        }

        public override RewardType ModRewardType => Entry.MljlkcdRewardType;
        protected override string? RewardIconPath => "res://EVREVEL/ui/relics/mljlkcd.png";
        protected override string DescriptionLocTable => "gameplay_ui";
        protected override string DescriptionLocKey => "reward.mljlkcd.description";

        /// <summary>
        /// Left empty, so taking this reward marks nothing as seen.
        /// </summary>
        public override void MarkContentAsSeen()
        {
        }

        protected override async Task<bool> OnSelect()
        {
            // Returning false reports the reward as not taken and skips RelicCmd.Obtain entirely.
            if (Player.Relics.Any(r => r is Mljlkcd))
                return false;

            await RelicCmd.Obtain<Mljlkcd>(Player);
            return true;
        }
    }
}
