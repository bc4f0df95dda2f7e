// Stand-in for the game's TaleWorlds.Core, TaleWorlds.CampaignSystem and TaleWorlds.MountAndBlade: only what the mod uses and what the game's side needs to drive it.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace TaleWorlds.Core
{
    public class GameType
    {
    }

    public class Game
    {
        public GameType GameType { get; set; }
    }

    public interface IGameStarter
    {
    }

    public class SkillObject
    {
    }

    public static class DefaultSkills
    {
        public static SkillObject Charm { get; } = new SkillObject();
        public static SkillObject Leadership { get; } = new SkillObject();
        public static SkillObject Steward { get; } = new SkillObject();
    }
}

namespace TaleWorlds.CampaignSystem
{
    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class MbEvent
    {
        private readonly List<Action> Listeners = new List<Action>();

        /// <summary>
        /// The owner is ignored in this stub, while the game keeps it with the listener so that
        /// listeners can later be cleared by owner.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action action)
        {
            Listeners.Add(action);
        }

        public void Invoke()
        {
            foreach (Action action in Listeners)
                action();
        }
    }

    public static class CampaignEvents
    {
        public static MbEvent AfterDailyTickEvent { get; set; } = new MbEvent();
    }

    public class Campaign : GameType
    {
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior)
        {
            CampaignBehaviors.Add(campaignBehavior);
        }
    }

    public class Settlement
    {
        public bool IsCastle { get; set; }
        public bool IsTown { get; set; }
    }

    public class Clan
    {
        public float Influence { get; set; }
        public List<Settlement> Settlements { get; } = new List<Settlement>();
    }

    public class Hero
    {
        private readonly Dictionary<SkillObject, int> Skills = new Dictionary<SkillObject, int>();

        public static Hero MainHero { get; set; }
        public Clan Clan { get; set; }
        public List<object> OwnedWorkshops { get; } = new List<object>();
        public List<object> OwnedCaravans { get; } = new List<object>();

        public int GetSkillValue(SkillObject skill)
        {
            int value;
            Skills.TryGetValue(skill, out value);
            return value;
        }

        public void SetSkillValue(SkillObject skill, int value)
        {
            Skills[skill] = value;
        }
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot()
        {
        }
    }
}
