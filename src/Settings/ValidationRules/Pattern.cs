/*
 * Holds one search pattern for a validation rule: matching flags, a regex string and an optional
 * link to a dictionary stored only as a Guid. The Dictionary property resolves that Guid on every
 * read, through the static GetDatabase handler when one is subscribed and through
 * DatabasesCollection otherwise. SaveToXml and LoadFromXml use the same element names, so a saved
 * pattern loads back into the same fields. Validate checks the pattern text against whether a
 * dictionary resolves, then test-compiles it as a regex.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using CEActExtraction.Settings;
using ExtractionTypes = CEActExtraction.Settings.ExtractionTypes;


namespace CEActValidation.Settings.ValidationRules
{
    /// <summary>
    /// Represents a search pattern in the validation rules
    /// </summary>
    [Serializable()]
    public class Pattern : IMigrate
    {
        /// <summary>
        /// Guid.Empty means no dictionary is linked; only the Dictionary setter can reset it to
        /// empty.
        /// </summary>
        private Guid dictionaryId = Guid.Empty;
        /// <summary>
        /// Static, so one handler serves every Pattern; when it is null, lookups fall back to
        /// DatabasesCollection.
        /// </summary>
        public static event Func<Guid, BaseDataset> GetDatabase;

        /// <summary>
        /// Starts as an empty string rather than null, so a new pattern saves an empty IgnoreChars
        /// element.
        /// </summary>
        public string IgnoreChars { get; set; } = "";

        public Pattern()
        {
        }

        /// <summary>
        /// With true, the pattern is enabled and ".*" matches any text, so it passes Validate with
        /// no dictionary linked.
        /// </summary>
        public Pattern(bool initializeDefault)
            :this()
        {
            if (initializeDefault)
            {
                this.Enabled = true;
                this.SearchPattern = ".*";
            }
        }

        /// <summary>
        /// Is the pattern activate or not
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Description of the pattern
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The pattern (Regex or search)
        /// </summary>
        public string SearchPattern { get; set; }

        /// <summary>
        /// Ignore case
        /// </summary>
        public bool IgnoreCase { get; set; }

        /// <summary>
        /// Ignore all spaces
        /// </summary>
        public bool IgnoreSpaces { get; set; }

        /// <summary>
        /// Id of the dictionary
        /// </summary>
        public Guid DictionaryId
        {
            get
            {
                return dictionaryId;
            }
            set
            {
                // Empty ids are ignored, so loading a saved pattern with an empty DictionaryId
                // keeps any dictionary already linked.
                if (!value.Equals(Guid.Empty))
                {
                    dictionaryId = value;
                }
            }
        }

        /// <summary>
        /// The dictionary used in the DictionaryMatch pattern type. If null, is not a DictionaryMatch pattern
        /// </summary>
        public ExtractionTypes.Dictionary Dictionary
        {
            get
            {
                if (dictionaryId.Equals(Guid.Empty))
                {                    
                    return null;
                }
                // If several handlers are subscribed, the value of the last one invoked is used.
                if (GetDatabase != null)
                {
                    // The "as" cast yields null for an unknown id or a non-dictionary item, and
                    // Validate then treats the pattern as not linked.
                    return GetDatabase(dictionaryId) as ExtractionTypes.Dictionary;
                }                
                return DatabasesCollection.GetItem(dictionaryId) as ExtractionTypes.Dictionary;
            }
            set
            {
                // Unlike the DictionaryId setter, null here clears the link.
                if (value == null)
                {
                    dictionaryId = Guid.Empty;
                }
                else
                {
                    dictionaryId = value.Id;
                }
            }
        }


        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xnMain = xml.CreateElement("Pattern");

            XmlElement descriptionElem = xml.CreateElement("Description");
            descriptionElem.InnerText = this.Description;
            xnMain.AppendChild(descriptionElem);

            XmlElement enabledElem = xml.CreateElement("Enabled");
            enabledElem.InnerText = this.Enabled.ToString();
            xnMain.AppendChild(enabledElem);

            XmlElement ignoreCaseElem = xml.CreateElement("IgnoreCase");
            ignoreCaseElem.InnerText = this.IgnoreCase.ToString();
            xnMain.AppendChild(ignoreCaseElem);

            XmlElement ignoreSpacesElem = xml.CreateElement("IgnoreSpaces");
            ignoreSpacesElem.InnerText = this.IgnoreSpaces.ToString();
            xnMain.AppendChild(ignoreSpacesElem);

            XmlElement ignoreCharsElem = xml.CreateElement("IgnoreChars");
            ignoreCharsElem.InnerText = this.IgnoreChars;
            xnMain.AppendChild(ignoreCharsElem);

            XmlElement searchPatternElem = xml.CreateElement("SearchPattern");
            searchPatternElem.InnerText = this.SearchPattern;
            xnMain.AppendChild(searchPatternElem);            

            XmlElement dictionaryIDElem = xml.CreateElement("DictionaryId");
            // Saved as Guid.Empty text when no dictionary is linked.
            dictionaryIDElem.InnerText = this.DictionaryId.ToString();
            xnMain.AppendChild(dictionaryIDElem);
            
            return xnMain;
        }

        /// <summary>
        /// Returns this so a new instance can be created and loaded in one expression; optional is
        /// passed through to every SettingsLoader call.
        /// </summary>
        public virtual Pattern LoadFromXml(XmlNode xnMain, bool optional)
        {
            this.Description = SettingsLoader.LoadString(xnMain, "Description", optional);
            this.Enabled = SettingsLoader.LoadBoolean(xnMain, "Enabled", optional);
            this.IgnoreCase = SettingsLoader.LoadBoolean(xnMain, "IgnoreCase", optional);
            this.IgnoreSpaces = SettingsLoader.LoadBoolean(xnMain, "IgnoreSpaces", optional);
            this.IgnoreChars = SettingsLoader.LoadString(xnMain, "IgnoreChars", optional);
            this.SearchPattern = SettingsLoader.LoadString(xnMain, "SearchPattern", optional);
            this.DictionaryId = SettingsLoader.LoadGuid(xnMain, "DictionaryId", optional);
            return this;
        }

        public virtual void Migrate(ConfigMigration migration)
        {
        }

        /// <summary>
        /// Validates the data stored in itself.
        /// </summary>
        /// <returns>A list of erros found.</returns>
        public List<ValidateResult> Validate()
        {
            List<ValidateResult> res = new List<ValidateResult>();

            if (string.IsNullOrEmpty(this.SearchPattern))
            {
                res.Add(new ValidateResult("Pattern cannot be empty"));                
            }
            else
            {
                // Each read of Dictionary repeats the lookup, so the two checks below can resolve
                // separately.
                if (this.Dictionary == null)//not a dictionary pattern
                {
                    // Without a dictionary any '§' is an error, for example "a§b".
                    if (this.SearchPattern.Count((char p) => { return p == 0xA7; }) > 0)//0xA7 used ad dictionary replacing placeholder
                    {
                        res.Add(new ValidateResult("Invalid occurences of char '§'. This character is reserved as dictionary placeholder"));
                    }
                }
                if (this.Dictionary != null)//a dictionary pattern
                {
                    // With a dictionary the pattern needs exactly two '§'; "ab§§cd" passes, while
                    // one or three add this message.
                    if (this.SearchPattern.Count((char p) => { return p == 0xA7; }) != 2)//0xA7 used ad dictionary replacing placeholder
                    {
                        res.Add(new ValidateResult("A dictionary is still linked to this pattern, please remove it"));
                    }
                }
                //validate the regex
                try
                {
                    // "§§" becomes "TT" so a dictionary pattern can be test-compiled; "ab§§cd" is
                    // compiled as "abTTcd", and a lone '§' stays as a literal character.
                    Regex rgx = new Regex(SearchPattern.Replace("§§", "TT"));//§§ are dictionary markers (they are replaced later)                    
                }
                catch (ArgumentException ex)
                {
                    // Only ArgumentException, which the Regex constructor throws for bad syntax,
                    // is turned into a result here.
                    res.Add(new ValidateResult("Invalid pattern: "+ex.Message));
                }

            }
                       
            // An empty list means no errors were found.
            return res;
        }
    }
}
