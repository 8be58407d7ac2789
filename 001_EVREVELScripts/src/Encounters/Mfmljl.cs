/*
 * Registers an elite encounter for the Glory act whose only monster is Mljlboss. Both the monster
 * list and the spawn list read the same settings flag, so when the flag is off the encounter lists
 * no monsters and spawns nothing.
 */
using System;
using System.Collections.Generic;
using EVREVEL.Scripts.Settings;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Events.Custom.CrystalSphere;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Rooms;
using EVREVEL.Scripts.Monsters;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Encounters;

[RegisterActEncounter(typeof(MegaCrit.Sts2.Core.Models.Acts.Glory))]
public class Mfmljl : ModEncounterTemplate
{
    public override IEnumerable<MonsterModel> AllPossibleMonsters
    {
        get
        {
            // The flag is read on every access, so changing the setting alters the result from
            // then on.
            if (!EliteSettingsService.IsMljlbossEnabled) return Array.Empty<MonsterModel>();
            return [ModelDb.Monster<Mljlboss>()];
        }
    }

    public override RoomType RoomType => RoomType.Elite;

    protected override IReadOnlyList<(MonsterModel monster, string? slotName)> GenerateMonsters()
    {
        if (!EliteSettingsService.IsMljlbossEnabled) return Array.Empty<(MonsterModel, string?)>();
        // The registered model is converted with ToMutable before combat uses it. A null slot name
        // places it in no named slot.
        return [(ModelDb.Monster<Mljlboss>().ToMutable(), null)];
    }
}
