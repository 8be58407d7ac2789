/*
 * Declares a sealed, registered variant of CsedxtpowerBase whose only change is to return true
 * from TransformIntoUpgradedStarterCards; every other behaviour comes from the base class. Because
 * it is sealed it cannot be extended further, and any behaviour tied to that flag has to be
 * changed in the base class rather than here.
 */
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.CardRewardAlternatives;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Merchant;
using MegaCrit.Sts2.Core.Entities.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.Entities.Relics;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization.Formatters;
using MegaCrit.Sts2.Core.Localization.Macros;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Map;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.Monsters;
using MegaCrit.Sts2.Core.Models.Orbs;
using MegaCrit.Sts2.Core.Models.Osty;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.GodotExtensions;
using MegaCrit.Sts2.Core.Nodes.Rewards;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds.Sky;
using MegaCrit.Sts2.Core.Nodes.Vfx.Particles;
using MegaCrit.Sts2.Core.Rooms;
using EVREVEL.Scripts.Keywords;
using STS2RitsuLib.Interop.AutoRegistration;

namespace EVREVEL.Scripts.Powers;

[RegisterPower]
public sealed class Csedxtpower2 : CsedxtpowerBase
{
    /// <summary>
    /// This override applies to this variant alone; other subclasses of CsedxtpowerBase keep
    /// whatever value they return.
    /// </summary>
    protected override bool TransformIntoUpgradedStarterCards => true;
}
