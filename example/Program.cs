/*
 * Loads a mod assembly named in SubModule.xml beside the executable, creates its MBSubModuleBase
 * subclass by reflection, and calls its load hooks. It then builds a main hero from key=value
 * arguments and starts a campaign game so that the mod can add behaviors through the starter.
 * Finally it fires the daily tick Days times and prints the clan influence after each tick.
 * Hero.MainHero is set before OnGameStart, and events are registered only after the starter has
 * collected the behaviors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Example
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Each argument must look like "Charm=120": an argument without '=' throws
            // IndexOutOfRangeException, a non-integer value throws FormatException, and a repeated
            // key throws ArgumentException.
            Dictionary<string, int> values = args.Select(a => a.Split('=')).ToDictionary(a => a[0], a => int.Parse(a[1]));
            // Keys that were not given count as 0, so a hero with no arguments has zero skills and
            // owns nothing.
            Func<string, int> value = key => values.ContainsKey(key) ? values[key] : 0;

            string folder = AppDomain.CurrentDomain.BaseDirectory;
            XElement subModule = XDocument.Load(Path.Combine(folder, "SubModule.xml")).Descendants("SubModule").First();
            // DLLName is resolved relative to the executable folder, like SubModule.xml itself.
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)subModule.Element("DLLName").Attribute("value")));
            MBSubModuleBase module = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType((string)subModule.Element("SubModuleClassType").Attribute("value")));
            module.OnSubModuleLoad();
            module.OnBeforeInitialModuleScreenSetAsRoot();

            Hero hero = new Hero { Clan = new Clan() };
            hero.SetSkillValue(DefaultSkills.Charm, value("Charm"));
            hero.SetSkillValue(DefaultSkills.Leadership, value("Leadership"));
            hero.SetSkillValue(DefaultSkills.Steward, value("Steward"));
            for (int i = 0; i < value("Workshops"); i++)
                hero.OwnedWorkshops.Add(new object());
            for (int i = 0; i < value("Caravans"); i++)
                hero.OwnedCaravans.Add(new object());
            for (int i = 0; i < value("Castles"); i++)
                hero.Clan.Settlements.Add(new Settlement { IsCastle = true });
            for (int i = 0; i < value("Towns"); i++)
                hero.Clan.Settlements.Add(new Settlement { IsTown = true });
            Hero.MainHero = hero;

            CampaignGameStarter starter = new CampaignGameStarter();
            module.OnGameStart(new Game { GameType = new Campaign() }, starter);
            // Behaviors only appear in the starter during OnGameStart, so their events can be
            // registered only at this point.
            foreach (CampaignBehaviorBase behavior in starter.CampaignBehaviors)
                behavior.RegisterEvents();

            // Unlike the other keys, a missing Days defaults to 1; Days=0 or a negative value runs
            // no tick and prints nothing.
            int days = values.ContainsKey("Days") ? values["Days"] : 1;
            for (int day = 1; day <= days; day++)
            {
                CampaignEvents.AfterDailyTickEvent.Invoke();
                Console.WriteLine("Day " + day + ": influence " + hero.Clan.Influence);
            }
        }
    }
}
