/*
 * Gives the player's clan a daily influence bonus based on the main hero's Charm, Leadership and
 * Steward skills, owned workshops and caravans, and the castles and towns the clan holds. When the
 * module loads, SubModule reads a per-source rate for each of these from a key=value text file
 * beside the assembly and stores it in a public static field. Missing, unparsable or out-of-range
 * entries keep their defaults. When a campaign starts, the behavior is registered, and its
 * daily-tick listener reads those shared static rates and adds the summed bonus to the clan's
 * influence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace SimplyInfluential
{
    /// <summary>
    /// Holds no state of its own, and SyncData stores nothing, so saves carry no data for this
    /// behavior.
    /// </summary>
    internal class SimplyInfluentialBaseBehavior : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            // The listener is not serialized, so it exists only while the behavior is registered
            // in the current session.
            CampaignEvents.AfterDailyTickEvent.AddNonSerializedListener(this, AddBonusInfluence);
        }

        /// <summary>
        /// Adds up each source's contribution into one float. A source counts only when its rate is
        /// above zero, so a zero rate turns that source off.
        /// </summary>
        private void AddBonusInfluence()
        {
            float NewBonusInfluence = 0f;

            if (SubModule.InfluencePer10Charm > 0f)
            {
                float Charm = Hero.MainHero.GetSkillValue(DefaultSkills.Charm);
                // Capping the skill at 300 limits it to at most 30 steps, so a Charm of 330 pays
                // the same as 300.
                if (Charm > 300f)
                    Charm = 300f;
                // Skills below 10 give no steps and add nothing.
                if (Charm >= 10f)
                {
                    Charm /= 10f;
                    // The cast truncates to whole steps. For example, Charm 157 becomes 15.7, then
                    // 15 steps, which at a rate of 0.1 gives 1.5 influence.
                    float CharmSteps = (int)Charm;
                    CharmSteps *= SubModule.InfluencePer10Charm;
                    NewBonusInfluence += CharmSteps;
                }
            }

            if (SubModule.InfluencePer10Leadership > 0f)
            {
                float Leadership = Hero.MainHero.GetSkillValue(DefaultSkills.Leadership);
                if (Leadership > 300f)
                    Leadership = 300f;
                if (Leadership >= 10f)
                {
                    Leadership /= 10f;
                    float LeadershipSteps = (int)Leadership;
                    LeadershipSteps *= SubModule.InfluencePer10Leadership;
                    NewBonusInfluence += LeadershipSteps;
                }
            }

            if (SubModule.InfluencePer10Steward > 0f)
            {
                float Steward = Hero.MainHero.GetSkillValue(DefaultSkills.Steward);
                if (Steward > 300f)
                    Steward = 300f;
                if (Steward >= 10f)
                {
                    Steward /= 10f;
                    float StewardSteps = (int)Steward;
                    StewardSteps *= SubModule.InfluencePer10Steward;
                    NewBonusInfluence += StewardSteps;
                }
            }

            if (SubModule.InfluencePerWorshop > 0f)
            {
                // Each owned workshop adds the flat rate. Two workshops at 0.5 give 1.0.
                float NumberWorkshops = Hero.MainHero.OwnedWorkshops.Count;
                if (NumberWorkshops > 0f)
                {
                    NewBonusInfluence += NumberWorkshops * SubModule.InfluencePerWorshop;
                }
            }

            if (SubModule.InfluencePerCaravan > 0f)
            {
                float NumberCaravans = Hero.MainHero.OwnedCaravans.Count;
                if (NumberCaravans > 0f)
                {
                    NewBonusInfluence += NumberCaravans * SubModule.InfluencePerCaravan;
                }
            }

            int NumberCastles = 0;
            int NumberTowns = 0;
            // Castles and towns are counted on every tick, even when both rates are zero. Other
            // clan settlements are not counted.
            foreach (Settlement ClanSettlement in Hero.MainHero.Clan.Settlements)
            {
                if (ClanSettlement.IsCastle)
                    NumberCastles++;
                if (ClanSettlement.IsTown)
                    NumberTowns++;
            }

            if (SubModule.InfluencePerCastle > 0f && NumberCastles > 0)
            {
                NewBonusInfluence += NumberCastles * SubModule.InfluencePerCastle;
            }

            if (SubModule.InfluencePerTown > 0f && NumberTowns > 0)
            {
                NewBonusInfluence += NumberTowns * SubModule.InfluencePerTown;
            }

            // The total is added in a single step. With only the default rates active, the bonus
            // is 0.1 per full 10 points of Charm and Leadership, up to 6.0 a day.
            Hero.MainHero.Clan.Influence += NewBonusInfluence;
        }

        public override void SyncData(IDataStore dataStore)
        {
        }
    }

    public class SubModule : MBSubModuleBase
    {
        /// <summary>
        /// The config file is looked up in the same folder as the assembly that contains this code.
        /// </summary>
        private static readonly string ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SimplyInfluential.txt");

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            // In any game that is not a campaign, no behavior is added and no bonus is ever paid.
            if (!(game.GameType is Campaign))
                return;

            CampaignGameStarter starter = (CampaignGameStarter)gameStarterObject;
            starter.AddBehavior(new SimplyInfluentialBaseBehavior());
        }

        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            // The config is read once, here, so the file is only seen at module load.
            LoadConfig();
        }

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
        }
		
        /// <summary>
        /// If the file is absent, every default stays. Each key is parsed with the invariant
        /// culture and only accepted inside its range: 0.01 to 0.50 for the three skill rates, and
        /// 0.1 to 1 for the rest. Any exception is swallowed, so rates already assigned before the
        /// failure are kept.
        /// </summary>
        private static void LoadConfig()
        {
            if (!File.Exists(ConfigFilePath))
                return;

            try
            {
                List<string> lines = File.ReadAllLines(ConfigFilePath).ToList();

                string value = GetElementFromList(lines, "InfluencePer10Charm");
                if (value != "")
                {
                    // If parsing fails, tmpfloat is 0, which is below the minimum, so the existing
                    // value stays.
                    float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float tmpfloat);
                    if (tmpfloat >= 0.01f && tmpfloat <= 0.50f)
                        InfluencePer10Charm = tmpfloat;
                }

                value = GetElementFromList(lines, "InfluencePer10Leadership");
                if (value != "")
                {
                    float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float tmpfloat);
                    if (tmpfloat >= 0.01f && tmpfloat <= 0.50f)
                        InfluencePer10Leadership = tmpfloat;
                }

                value = GetElementFromList(lines, "InfluencePer10Steward");
                if (value != "")
                {
                    float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float tmpfloat);
                    if (tmpfloat >= 0.01f && tmpfloat <= 0.50f)
                        InfluencePer10Steward = tmpfloat;
                }

                value = GetElementFromList(lines, "InfluencePerWorshop");
                if (value != "")
                {
                    float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float tmpfloat);
                    if (tmpfloat >= 0.1f && tmpfloat <= 1f)
                        InfluencePerWorshop = tmpfloat;
                }

                value = GetElementFromList(lines, "InfluencePerCaravan");
                if (value != "")
                {
                    float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float tmpfloat);
                    if (tmpfloat >= 0.1f && tmpfloat <= 1f)
                        InfluencePerCaravan = tmpfloat;
                }

                value = GetElementFromList(lines, "InfluencePerCastle");
                if (value != "")
                {
                    float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float tmpfloat);
                    if (tmpfloat >= 0.1f && tmpfloat <= 1f)
                        InfluencePerCastle = tmpfloat;
                }

                value = GetElementFromList(lines, "InfluencePerTown");
                if (value != "")
                {
                    float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float tmpfloat);
                    if (tmpfloat >= 0.1f && tmpfloat <= 1f)
                        InfluencePerTown = tmpfloat;
                }
            }
            catch
            {
            }
        }
		
        /// <summary>
        /// Returns the text after the last '=' on the first line whose trimmed text before the
        /// first '=' exactly matches the name, case-sensitively. For example, "InfluencePerTown =
        /// 0.5" gives "0.5", and "a=b=c" under key "a" gives "c". Lines without '=' are skipped. An
        /// empty string means not found, and the callers treat it as absent.
        /// </summary>
        private static string GetElementFromList(List<string> stringlist, string elementname)
        {
            if (elementname == "")
                return "";
            foreach (string s in stringlist)
            {
                if (!s.Contains("="))
                    continue;
                string elementkey = s.Split('=').First().Trim();
                if (elementkey == elementname)
                    return s.Split('=').Last().Trim();
            }
            return "";
        }

        /// <summary>
        /// These defaults stay in force until LoadConfig replaces them. Because a file value of 0
        /// is below every accepted minimum, Charm and Leadership remain at 0.1 and the other
        /// sources remain off unless the file sets an in-range value.
        /// </summary>
        public static float InfluencePer10Charm = 0.1f;
        public static float InfluencePer10Leadership = 0.1f;
        public static float InfluencePer10Steward = 0f;
        public static float InfluencePerWorshop = 0f;
        public static float InfluencePerCaravan = 0f;
        public static float InfluencePerCastle = 0f;
        public static float InfluencePerTown = 0f;
    }
}
