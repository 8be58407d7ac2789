/*
 * Declares a buff that stacks as Multi and has icon paths but no hooks of its own. In this class
 * it does nothing beyond holding an Amount and its display data.
 */
using BaseLib.Abstracts;

using Godot;

using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat.History.Entries;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;

namespace Brinovik.BrinovikCode.Powers;

public sealed class FoxfireConflagrationPower : Brinovik_Power
{
    public override string CustomPackedIconPath => "res://Brinovik/Images/Powers/FoxFireConflagration-P.png";
    public override string CustomBigIconPath => "res://Brinovik/Images/Powers/FoxFireConflagration-P.png";
    public override PowerType Type => PowerType.Buff;
    /// <summary>
    /// This power stacks as Multi, unlike the other powers here, which use Single.
    /// </summary>
    public override PowerStackType StackType => PowerStackType.Multi;
}
