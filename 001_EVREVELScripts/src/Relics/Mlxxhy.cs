/*
 * Keeps the owner's cards that carry the Mltx or Mlfl keyword from being played automatically, and
 * after each card the owner plays, applies Mlmd to every hittable enemy in an amount equal to the
 * owner's current Mlyq power.
 */
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Relics;

[RegisterRelic(typeof(EvrevelRelicPool))]
public class Mlxxhy : ModRelicTemplate
{
    public override RelicRarity Rarity => RelicRarity.Event;

    public override RelicAssetProfile AssetProfile => new(
        IconPath: "res://EVREVEL/ui/relics/mlxxhy.png",
        IconOutlinePath: "res://EVREVEL/ui/relics/mlxxhy.png",
        BigIconPath: "res://EVREVEL/ui/relics/mlxxhy.png"
    );

    public override bool ShouldPlay(CardModel card, AutoPlayType autoPlayType)
    {
        // Cards owned by anyone else are never blocked.
        if (card.Owner != Owner) return true;
        var hasMltx = card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mltx);
        var hasMlfl = card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlfl);
        // A card with no keyword set counts as having neither keyword; manual plays
        // (AutoPlayType.None) always go through.
        if ((hasMltx || hasMlfl) && autoPlayType != AutoPlayType.None)
        {
            return false;
        }

        return true;
    }

    public override async Task AfterCardPlayed(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (cardPlay.Card.Owner != Owner) return;

        var mlyqAmount = Owner.Creature.GetPowerAmount<Mlyq>();
        // With Mlyq at 3 and two enemies, each enemy gets 3 Mlmd; zero or less does nothing.
        if (mlyqAmount <= 0) return;
        if (Owner.Creature.CombatState == null) return;

        // The enemies are copied into a list first, so the loop walks a fixed snapshot while
        // powers are applied.
        var enemies = Owner.Creature.CombatState.HittableEnemies.ToList();
        if (enemies.Count == 0) return;

        foreach (var enemy in enemies)
        {
            // Each application is awaited in turn, so enemies receive Mlmd one after another.
            await PowerCmd.Apply<Mlmd>(choiceContext, enemy, mlyqAmount, Owner.Creature, null, false);
        }
    }
}
