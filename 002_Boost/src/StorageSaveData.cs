/*
 * Save data held in memory and read from or written to XML: a root otodata element holds an
 * options element and one account element per gamer tag, each account listing medal elements by
 * name. GameStorageData.Read and Write drive the nested readers and writers; each Read expects the
 * reader on its element's start tag and leaves it past the matching end tag. The Duplicate methods
 * give deep copies, so a copy can change without touching the original.
 */
namespace Boost
{
    using System.Globalization;
    using System.Xml;
    using System;
    using System.Collections.Generic;
    using Boost.Engine.Xml;

    internal class AccountData
    {
        public String GamerTag;
        /// <summary>
        /// A set, so a medal earned twice is stored once.
        /// </summary>
        public HashSet<MedalName> Medals;

        public AccountData(String gamerTag)
        {
            this.GamerTag = gamerTag;
            this.Medals = new HashSet<MedalName>();
        }

        public AccountData Duplicate()
        {
            // MemberwiseClone would share the medal set, so a new set replaces it; the gamer tag
            // string can stay shared.
            var c = (AccountData)base.MemberwiseClone();
            c.Medals = new HashSet<MedalName>(this.Medals);
            return c;
        }

        #region Storage

        public static AccountData Read(XmlReader r)
        {
            // Read before ReadStartElement moves the reader past the start tag that carries the
            // attribute.
            var gamerTag = r.GetAttribute("gamertag");
            var accountData = new AccountData(gamerTag);

            r.ReadStartElement("account");
            while (r.IsStartElement("medal"))
            {
                var medalName = r.GetAttribute("name");

                r.ReadStartElement("medal");
                r.ReadEndElement();

                // Enum.Parse ignores case here and throws for a missing or unknown name; such
                // medals are dropped and reading goes on.
                try
                {
                    var medal = (MedalName)Enum.Parse(typeof(MedalName), medalName, true);
                    accountData.Medals.Add(medal);
                }
                catch (ArgumentNullException) { }
                catch (ArgumentException) { }
                catch (OverflowException) { }
            }
            r.ReadEndElement();

            return accountData;
        }

        public void Write(XmlWriter w)
        {
            w.WriteStartElement("account");
            w.WriteAttributeString("gamertag", this.GamerTag);

            foreach (var m in this.Medals)
            {
                w.WriteStartElement("medal");
                w.WriteAttributeString("name", m.ToString());
                w.WriteEndElement();
            }

            w.WriteEndElement();
        }

        #endregion
    }
}

namespace Boost
{
    using System;
    using System.Globalization;
    using System.Xml;
    using Boost.Engine.Xml;

    internal class OptionsData
    {
        public float Brightness;
        public float MusicVolume;
        public float SoundVolume;
        public bool Vibration;

        public OptionsData()
        {
            this.Brightness = 1.0f;
            this.MusicVolume = 1.0f;
            this.SoundVolume = 1.0f;
            this.Vibration = true;
        }

        public OptionsData Duplicate()
        {
            // Every field is a float or bool, so a memberwise copy is already independent.
            return (OptionsData)base.MemberwiseClone();
        }

        #region Storage

        /// <summary>
        /// Unknown child elements are skipped, as GameStorageData.Read skips its own.
        /// </summary>
        public static OptionsData Read(XmlReader r)
        {
            var optionsData = new OptionsData();

            r.ReadStartElement("options");
            // Children may come in any order; one that never appears keeps the constructor's
            // value.
            while (r.IsStartElement())
            {
                switch (r.Name)
                {
                    case "brightness":
                        optionsData.Brightness = r.GetSingleAttribute("value", 0.5f);
                        r.ReadStartElement("brightness");
                        r.ReadEndElement();
                        break;

                    case "musicvolume":
                        optionsData.MusicVolume = r.GetSingleAttribute("value", 1.0f);
                        r.ReadStartElement("musicvolume");
                        r.ReadEndElement();
                        break;

                    case "soundvolume":
                        optionsData.SoundVolume = r.GetSingleAttribute("value", 1.0f);
                        r.ReadStartElement("soundvolume");
                        r.ReadEndElement();
                        break;

                    case "vibration":
                        // Any value other than "true", in any letter case, turns vibration off.
                        optionsData.Vibration = r.GetAttribute("enabled").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                        r.ReadStartElement("vibration");
                        r.ReadEndElement();
                        break;

                    default:
                        r.Skip();
                        break;
                }
            }
            r.ReadEndElement();

            return optionsData;
        }

        public void Write(XmlWriter w)
        {
            w.WriteStartElement("options");

            w.WriteStartElement("brightness");
            // Invariant culture keeps the decimal separator the same on every system, so the value
            // reads back unchanged.
            w.WriteAttributeString("value", this.Brightness.ToString(CultureInfo.InvariantCulture));
            w.WriteEndElement();

            w.WriteStartElement("musicvolume");
            w.WriteAttributeString("value", this.MusicVolume.ToString(CultureInfo.InvariantCulture));
            w.WriteEndElement();

            w.WriteStartElement("soundvolume");
            w.WriteAttributeString("value", this.SoundVolume.ToString(CultureInfo.InvariantCulture));
            w.WriteEndElement();

            w.WriteStartElement("vibration");
            w.WriteAttributeString("enabled", this.Vibration ? "true" : "false");
            w.WriteEndElement();

            w.WriteEndElement();
        }

        #endregion
    }
}

namespace Boost
{
    using System.Xml;
    using System;
    using System.Collections.Generic;

    internal class GameStorageData
    {
        public OptionsData Options;
        public Dictionary<String, AccountData> Accounts;

        public GameStorageData()
        {
            this.Options = new OptionsData();
            this.Accounts = new Dictionary<string, AccountData>();
        }

        public GameStorageData Duplicate()
        {
            // Options and the account dictionary are replaced with their own copies, each account
            // duplicated, so edits to the copy stay out of the original.
            var c = (GameStorageData)base.MemberwiseClone();
            c.Options = this.Options.Duplicate();
            c.Accounts = new Dictionary<string, AccountData>();
            foreach (var kvp in this.Accounts)
            {
                c.Accounts.Add(kvp.Key, kvp.Value.Duplicate());
            }
            return c;
        }

        #region Storage

        public static GameStorageData Read(XmlReader r)
        {
            var gameData = new GameStorageData();

            r.ReadStartElement("otodata");
            while (r.IsStartElement())
            {
                // A later options element replaces an earlier one.
                if (r.Name == "options")
                {
                    gameData.Options = OptionsData.Read(r);
                }
                else if (r.Name == "account")
                {
                    var accountData = AccountData.Read(r);
                    // Accounts without a gamer tag are dropped; a second account with the same tag
                    // makes Dictionary.Add throw.
                    if (accountData != null && !String.IsNullOrEmpty(accountData.GamerTag))
                    {
                        gameData.Accounts.Add(accountData.GamerTag, accountData);
                    }
                }
                else
                {
                    r.Skip();
                }
            }
            r.ReadEndElement();

            return gameData;
        }

        public void Write(XmlWriter w)
        {
            w.WriteStartElement("otodata");
            this.Options.Write(w);
            // Accounts follow the options, in the dictionary's enumeration order.
            foreach (var kvp in this.Accounts)
            {
                kvp.Value.Write(w);
            }
            w.WriteEndElement();
        }

        #endregion
    }
}
