// Stand-in for the host game: the plain enums of cards, creatures, potions, powers, relics and rooms.
namespace MegaCrit.Sts2.Core.Entities.Cards
{
    public enum CardType { None, Attack, Skill, Power, Status, Curse, Quest }

    public enum PileType { None, Draw, Hand, Discard, Exhaust, Play, Deck }

    public enum TargetType { None, Self, AnyEnemy, AllEnemies, RandomEnemy, AnyPlayer, AnyAlly, AnyOpponent }

    public enum CardRarity { None, Basic, Common, Uncommon, Rare, Ancient, Special, Status, Curse, Token, Event, Tarot }

    public enum CardKeyword { None, Exhaust, Ethereal, Retain, Innate, Unplayable }

    public enum CardPilePosition { Bottom, Top, Random }

    public enum CardPreviewStyle { None, HorizontalLayout, MessyLayout, EventLayout }

    public enum AutoPlayType { None, Default }

    public enum CardTag { None, Strike, Defend }

    public enum CardMultiplayerConstraint { None, Multiplayer, MultiplayerOnly, SingleplayerOnly }

    public enum CardCreationSource { Other, Reward, Merchant, Combat }

    /// <summary>Why a card cannot be played; flags, so several reasons can hold at once.</summary>
    [Flags]
    public enum UnplayableReason
    {
        None = 0,
        NotEnoughEnergy = 1,
        Unplayable = 2,
        NotInHand = 4,
        NotPlayable = 8,
        BlockedByListener = 16,
        NotEnoughSecondaryResource = 32,
        NoTarget = 64,
    }
}

namespace MegaCrit.Sts2.Core.Entities.Characters
{
    public enum CharacterGender { Neutral, Masculine, Feminine }
}

namespace MegaCrit.Sts2.Core.Entities.Gold
{
    public enum GoldLossType { Spent, Stolen, Lost }
}

namespace MegaCrit.Sts2.Core.Entities.Potions
{
    public enum PotionUsage { CombatOnly, AnyTime, Automatic }

    public enum PotionRarity { None, Common, Uncommon, Rare, Event, Token }
}

namespace MegaCrit.Sts2.Core.Entities.Powers
{
    public enum PowerType { None, Buff, Debuff }

    /// <summary>Counter and Single: one instance per creature whose amount adds up; Multi: every application is its own instance.</summary>
    public enum PowerStackType { Counter, Single, Multi }
}

namespace MegaCrit.Sts2.Core.Entities.Relics
{
    public enum RelicRarity { None, Starter, Common, Uncommon, Rare, Shop, Event, Ancient }

    public enum RelicStatus { Normal, Active, Used }
}

namespace MegaCrit.Sts2.Core.Entities.Ascension
{
    public enum AscensionLevel { None, SwarmingElites, ToughEnemies, DeadlyEnemies }
}

namespace MegaCrit.Sts2.Core.Combat
{
    public enum CombatSide { Player, Enemy }
}

namespace MegaCrit.Sts2.Core.Rooms
{
    public enum RoomType { None, Monster, Elite, Boss, Event, RestSite, Shop, Treasure }
}

namespace MegaCrit.Sts2.Core.Runs
{
    public enum CardRarityOddsType { RegularEncounter, Elite, BossEncounter, Uniform }
}

namespace MegaCrit.Sts2.Core.Settings
{
    public enum FastModeType { Normal, Fast, Instant }
}

namespace MegaCrit.Sts2.Core.Timeline
{
    public enum EpochEra { Act1 = 1, Act2 = 2, Act3 = 3, Act4 = 4, Overgrowth = 10, TheDepths = 11 }
}

namespace MegaCrit.Sts2.Core.ValueProps
{
    /// <summary>What kind of value a damage or block amount is.</summary>
    [Flags]
    public enum ValueProp
    {
        None = 0,
        /// <summary>Comes from a move (card or monster attack): powers modify it.</summary>
        Move = 1,
        /// <summary>Not modified by powers.</summary>
        Unpowered = 2,
        /// <summary>Not absorbed by block.</summary>
        Unblockable = 4,
    }

    public static class ValuePropExtensions
    {
        /// <summary>A move that powers modify.</summary>
        public static bool IsPoweredAttack(this ValueProp props) =>
            props.HasFlag(ValueProp.Move) && !props.HasFlag(ValueProp.Unpowered);
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Vfx
{
    public enum VfxColor { Default, Red, Blue, Green, Orange, Purple, Black }

    public enum VfxDuration { Short, Medium, Long }
}

namespace MegaCrit.Sts2.Core.Nodes.GameActions
{
    public enum ShakeStrength { Weak, Medium, Strong }

    public enum ShakeDuration { Short, Medium, Long }
}

namespace MegaCrit.Sts2.Core.Nodes.Cards
{
    public enum CardPreviewMode { Normal, Upgrade }
}
