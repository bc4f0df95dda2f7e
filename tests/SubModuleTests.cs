using System;
using System.Globalization;
using System.IO;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace SimplyInfluential.Tests
{
    /// <summary>
    /// The tests change shared static state: the config file, the rates, the daily event and the
    /// main hero. The fields capture that state when the test class is built, and Dispose puts it
    /// back.
    /// </summary>
    public class SubModuleTests : IDisposable
    {
        private static readonly string ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimplyInfluential.txt");
        /// <summary>
        /// This throws if the file is absent, so it must exist before the tests run.
        /// </summary>
        private readonly string Config = File.ReadAllText(ConfigFile);
        private readonly float[] Rates = ReadRates();
        private readonly MbEvent DailyTick = CampaignEvents.AfterDailyTickEvent;
        private readonly Hero MainHero = Hero.MainHero;

        public void Dispose()
        {
            File.WriteAllText(ConfigFile, Config);
            SubModule.InfluencePer10Charm = Rates[0];
            SubModule.InfluencePer10Leadership = Rates[1];
            SubModule.InfluencePer10Steward = Rates[2];
            SubModule.InfluencePerWorshop = Rates[3];
            SubModule.InfluencePerCaravan = Rates[4];
            SubModule.InfluencePerCastle = Rates[5];
            SubModule.InfluencePerTown = Rates[6];
            CampaignEvents.AfterDailyTickEvent = DailyTick;
            Hero.MainHero = MainHero;
        }

        private static float[] ReadRates()
        {
            return new[] { SubModule.InfluencePer10Charm, SubModule.InfluencePer10Leadership, SubModule.InfluencePer10Steward, SubModule.InfluencePerWorshop, SubModule.InfluencePerCaravan, SubModule.InfluencePerCastle, SubModule.InfluencePerTown };
        }

        private static void Load(string config)
        {
            // Null stands for a missing config file.
            if (config == null)
                File.Delete(ConfigFile);
            else
                File.WriteAllText(ConfigFile, config);
            ((MBSubModuleBase)new SubModule()).OnSubModuleLoad();
        }

        private static CampaignGameStarter Start(GameType gameType)
        {
            CampaignGameStarter starter = new CampaignGameStarter();
            ((MBSubModuleBase)new SubModule()).OnGameStart(new Game { GameType = gameType }, starter);
            return starter;
        }

        private static float OneDay(Hero hero)
        {
            Hero.MainHero = hero;
            // A fresh event keeps listeners registered by earlier tests from firing again.
            CampaignEvents.AfterDailyTickEvent = new MbEvent();
            foreach (CampaignBehaviorBase behavior in Start(new Campaign()).CampaignBehaviors)
                behavior.RegisterEvents();
            CampaignEvents.AfterDailyTickEvent.Invoke();
            return hero.Clan.Influence;
        }

        private static Hero NewHero(int charm, int leadership, int steward)
        {
            Hero hero = new Hero { Clan = new Clan { Influence = 10f } };
            hero.SetSkillValue(DefaultSkills.Charm, charm);
            hero.SetSkillValue(DefaultSkills.Leadership, leadership);
            hero.SetSkillValue(DefaultSkills.Steward, steward);
            return hero;
        }

        [Fact]
        public void LoadTakesInRangeValuesAndIgnoresOthers()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture uses a comma as the decimal separator. Reading 0.2 as 0.2 here shows
            // the parsing does not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Load("InfluencePer10Steward = 0.2\nInfluencePerTown = 5\nInfluencePerCastle = 1");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // Keys absent from the file keep their earlier values. The town rate of 5 is rejected
            // as out of range and stays 0, while 1 for castles is accepted.
            Assert.Equal(new[] { 0.1f, 0.1f, 0.2f, 0f, 0f, 1f, 0f }, ReadRates());
        }

        [Fact]
        public void LoadWithoutFileKeepsDefaults()
        {
            Load(null);
            Assert.Equal(new[] { 0.1f, 0.1f, 0f, 0f, 0f, 0f, 0f }, ReadRates());
        }

        [Fact]
        public void LoadIgnoresValueThatDoesNotParse()
        {
            // The unparsable steward value is skipped, and the lines after it still apply.
            Load("InfluencePer10Charm = 0.3\nInfluencePer10Steward = many\nInfluencePerTown = 0.5");
            Assert.Equal(new[] { 0.3f, 0.1f, 0f, 0f, 0f, 0f, 0.5f }, ReadRates());
        }

        [Fact]
        public void DayAddsBonusToClanInfluence()
        {
            Load("InfluencePerWorshop = 0.5\nInfluencePerTown = 1");
            Hero hero = NewHero(55, 0, 0);
            hero.OwnedWorkshops.Add(new object());
            hero.Clan.Settlements.Add(new Settlement { IsTown = true });
            // 55 charm is 5 whole tens at 0.1, giving 0.5. One workshop adds 0.5 and one town adds
            // 1, so 10 + 0.5 + 0.5 + 1 = 12.
            Assert.Equal(12f, OneDay(hero), 3);
        }

        [Fact]
        public void DayCountsSkillsInWholeTensUpTo300AndCastlesAndTownsOfTheClan()
        {
            Load("InfluencePer10Steward = 0.5\nInfluencePerCaravan = 0.2\nInfluencePerCastle = 0.3\nInfluencePerTown = 0.1");
            Hero hero = NewHero(9, 1000, 57);
            hero.OwnedCaravans.Add(new object());
            hero.Clan.Settlements.Add(new Settlement { IsCastle = true });
            hero.Clan.Settlements.Add(new Settlement { IsTown = true });
            hero.Clan.Settlements.Add(new Settlement { IsTown = true });
            hero.Clan.Settlements.Add(new Settlement());
            // Charm 9 makes no whole ten. Leadership 1000 is capped at 300, giving 30 × 0.1 = 3.
            // Steward 57 gives 5 × 0.5 = 2.5. A settlement that is neither castle nor town adds
            // nothing.
            Assert.Equal(10f + 3f + 2.5f + 0.2f + 0.3f + 0.2f, OneDay(hero), 3);
        }

        [Fact]
        public void GameStartAddsNoBehaviorOutsideCampaign()
        {
            // A plain GameType gets no behavior. A Campaign gets exactly one.
            Assert.Empty(Start(new GameType()).CampaignBehaviors);
            Assert.Single(Start(new Campaign()).CampaignBehaviors);
        }
    }
}
