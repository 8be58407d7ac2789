/*
 * Temporary Strength tied to the Crab_Crotch_Hip_Swing_Dance card. It reuses
 * TemporaryStrengthPower and changes only its origin model and its sign.
 */
using BaseLib.Abstracts;

using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;

namespace Brinovik.BrinovikCode.Powers;

/// <summary>
/// Temporary Strength. 
/// </summary>
public class CrabCrotchHipSwingDancePower : TemporaryStrengthPower, ICustomModel
{
    public override AbstractModel OriginModel => ModelDb.Card<BrinovikCode.Cards.Uncommon.Crab_Crotch_Hip_Swing_Dance>();
    /// <summary>
    /// Returns false, so this variant reports itself to the base class as not positive.
    /// </summary>
    protected override bool IsPositive => false;

}
