/*
 * Turns free-text dates into one output format. FormatValue can first rewrite the lowercased text
 * using the replacement pairs of a dictionary file. It then pads single-digit parts, strips
 * everything but digits and tries each format in DateFormatsList on the digit string. Candidates
 * outside MinYear..MaxYear are dropped, and AmbiguousDateLogic picks one when several remain. The
 * dictionary is kept only as a Guid and is resolved on every read of Dictionary, through the
 * static GetDatabase event when it has a subscriber and otherwise through the databases
 * collection. SaveToXml and LoadFromXml store enums as integers and the format list as a
 * ';'-joined string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CEActValidation.Settings.FieldFormatters
{
  //this field formatter class uses an optional dictionary and the selected date formats to change a date into one specific format
  [Serializable]
  public class FieldFormatterDate : FieldFormatterBase
  {
    public override FieldFormatterTypes FieldFormatterType { get { return FieldFormatterTypes.Date; } }
    public FieldFormatterDate()
    {
      // Defaults are day-month-four-digit-year input, years 1900 to 2100, two-digit years from 40
      // up read as 19xx, and output such as 05/04/2016.
      DateFormatsList = new List<DateFormats> { DateFormats.DD_MM_YYYY };
      MinYear = 1900;
      MaxYear = 2100;
      RoundUpYear = 40;
      OutputFormat = "dd/MM/yyyy";
    }
    public AmbiguousDateLogic AmbiguousDateLogic { get; set; }
    public List<DateFormats> DateFormatsList { get; set; }
    /// <summary>
    /// Pivot for two-digit years: a two-digit year at or above it gets 1900 added, and one below it
    /// gets 2000. With 40, "45" becomes 1945 and "39" becomes 2039; the parser's own century choice
    /// is not used.
    /// </summary>
    public int RoundUpYear { get; set; }
    /// <summary>
    /// Inclusive bounds that apply to every candidate after parsing, four-digit years included.
    /// </summary>
    public int MinYear { get; set; }
    public int MaxYear { get; set; }
    /// <summary>
    /// Custom DateTime format string applied with the invariant culture, so a "/" in it is always
    /// written as a slash.
    /// </summary>
    public string OutputFormat { get; set; }
    /// <summary>
    /// An empty Guid means no dictionary. Only the Dictionary setter can clear it, because the
    /// DictionaryId setter ignores an empty Guid.
    /// </summary>
    private Guid dictionaryId;
    public Guid DictionaryId
    {
      get
      {
        return dictionaryId;
      }
      set
      {
        // An empty Guid is ignored rather than stored, so loading a node without a dictionary, or
        // replacing an id with the empty Guid, keeps the current value.
        if (!value.Equals(new Guid()))
        {
          dictionaryId = value;
        }
      }
    }
    /// <summary>
    /// Static, so one subscriber serves every date formatter; when none is attached, the lookup
    /// falls back to the databases collection.
    /// </summary>
    public static event Func<Guid, IDatabase> GetDatabase;
    public CEActExtraction.Settings.ExtractionTypes.Dictionary Dictionary
    {
      set
      {
        if (value == null)
        {
          dictionaryId = new Guid();
        }
        else
        {
          dictionaryId = value.Id;
        }
      }
      // Resolved on each read and not cached, so FormatValue repeats the lookup each time it reads
      // it. A lookup that finds nothing, or finds an item of another type, yields null through the
      // 'as' cast.
      get
      {
        if (DictionaryId.Equals(new Guid()))
        {
          return null;
        }
        else if (GetDatabase != null)
        {
          return GetDatabase(dictionaryId) as CEActExtraction.Settings.ExtractionTypes.Dictionary;
        }
        else
        {
          return CEActExtraction.Settings.DatabasesCollection.GetItem(dictionaryId) as CEActExtraction.Settings.ExtractionTypes.Dictionary;
        }
      }
    }
    public bool ContainsDictionaryId(Guid id)
    {
      if (DictionaryId.Equals(id))
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Relinks the formatter when a dictionary gets a new id; any other id leaves it untouched.
    /// </summary>
    public void ReplaceDictionaryId(Guid oldId, Guid newId)
    {
      if (DictionaryId.Equals(oldId))
      {
        DictionaryId = newId;
      }
    }
    public override string FormatValue(string value, Action<string> logMsg = null, Action<string> logInfo = null, CancellationToken ct = default, SrcApplications source = SrcApplications.Validation)
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        return "";
      }
      //if possible use dictionary on datevalue
      if (Dictionary != null)
      {
        // Lowercased first so the lowercased dictionary keys below match whatever the input case;
        // the text stays lowercase in a later error message.
        value = value.ToLower();
        string[] content = null;
        //file may be in use, use retry since IO exception may happen occasionally
        var retryCount = 0;
        // Allows up to five reads in total with a one-second pause between them. A sharing
        // violation on the fifth read is rethrown, and any other IO error is rethrown at once.
        while (retryCount < 5)
        {
          try
          {
            // The connection string is resolved against the project, and the file is decoded as
            // ISO-8859-1 rather than the default encoding.
            content = File.ReadAllLines(CEActRouting.Settings.ProjectsCollection.ParseRelativePath(Dictionary.ConnectionString, ProjectId), System.Text.Encoding.GetEncoding("iso-8859-1")); //read dictionary file
          }
          catch (IOException ex)
          {
            if (ex.HResult != -2147024864)//sharing violation
            {
              throw;
            }
            retryCount++;//try again in 1 second intervals
            if (retryCount >= 5)
            {
              throw;
            }
            System.Threading.Thread.Sleep(1000);
            continue;
          }
          // Reached only after a successful read, which ends the retry loop.
          break;
        }
        var sep = new[] { ";" };
        // Replacements run in file order, so an earlier line can change text that a later line
        // matches. A line without two ';'-separated parts, such as an empty one, is skipped. For
        // example, "march;03" turns "5 march 2016" into "5 03 2016".
        foreach (var line in content)
        {
          var parts = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);
          if (parts.Length < 2)
          {
            continue;
          }
          value = value.Replace(parts[0].ToLower(), parts[1].ToLower());
        }
      }
      // A comma also counts as a separator, so "april 5, 2016" splits into three parts.
      var sep2 = new[] { ".", "-", "/", " ", "," };
      var dateParts = value.Split(sep2, StringSplitOptions.RemoveEmptyEntries);//get seperate parts of the full value
      var val = "";
      foreach (var i in dateParts)//fill partial values with leading 0 when a date is typed single numbers (4-5-2016 = 04/05/2016)/
      {
        if (i.Length == 1)
        {
          val += "0" + i;
        }
        else
        {
          val += i;
        }
      }
      // Only digits remain, so after padding "4-5-2016" is "04052016". A value typed without
      // separators keeps its own length, so only formats of that length can accept it.
      var cleanValue = string.Join("", val.Where(Char.IsDigit));//remove all non digits in date
      var acceptedDates = new List<DateTime>();
      DateTime res;
      // Each selected format adds at most one candidate, in list order. One digit string can fit
      // several formats: "04052016" is 4 May 2016 as DD_MM_YYYY and 5 April 2016 as MM_DD_YYYY,
      // and both are kept.
      foreach (var df in DateFormatsList)//loop through user selected date formats, if result is valid add it to list
      {
        switch (df)
        {
          case DateFormats.DD_MM_YY:
            if (DateTime.TryParseExact(cleanValue, "ddMMyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out res))
            {

              // A successful six-digit parse means cleanValue has exactly six digits, so the last
              // two are the year; day and month come from the parsed value.
              var yearnumber = int.Parse(cleanValue.Substring(4));
              if (yearnumber >= RoundUpYear)
              {
                acceptedDates.Add(new DateTime(1900 + yearnumber, res.Month, res.Day));
              }
              else
              {
                acceptedDates.Add(new DateTime(2000 + yearnumber, res.Month, res.Day));
              }
            }
            break;
          case DateFormats.DD_MM_YYYY:
            if (DateTime.TryParseExact(cleanValue, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out res))
            {
              acceptedDates.Add(res);
            }
            break;
          case DateFormats.MM_DD_YY:
            if (DateTime.TryParseExact(cleanValue, "MMddyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out res))
            {
              var yearnumber = int.Parse(cleanValue.Substring(4));
              if (yearnumber >= RoundUpYear)
              {
                acceptedDates.Add(new DateTime(1900 + yearnumber, res.Month, res.Day));
              }
              else
              {
                acceptedDates.Add(new DateTime(2000 + yearnumber, res.Month, res.Day));
              }
            }
            break;
          case DateFormats.MM_DD_YYYY:
            if (DateTime.TryParseExact(cleanValue, "MMddyyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out res))
            {
              acceptedDates.Add(res);
            }
            break;
          case DateFormats.YY_DD_MM:
            if (DateTime.TryParseExact(cleanValue, "yyddMM", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out res))
            {
              // For year-first formats the year is the first two digits.
              var yearnumber = int.Parse(cleanValue.Substring(0, 2));
              if (yearnumber >= RoundUpYear)
              {
                acceptedDates.Add(new DateTime(1900 + yearnumber, res.Month, res.Day));
              }
              else
              {
                acceptedDates.Add(new DateTime(2000 + yearnumber, res.Month, res.Day));
              }
            }
            break;
          case DateFormats.YYYY_DD_MM:
            if (DateTime.TryParseExact(cleanValue, "yyyyddMM", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out res))
            {
              acceptedDates.Add(res);
            }
            break;
          case DateFormats.YY_MM_DD:
            if (DateTime.TryParseExact(cleanValue, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out res))
            {
              var yearnumber = int.Parse(cleanValue.Substring(0, 2));
              if (yearnumber >= RoundUpYear)
              {
                acceptedDates.Add(new DateTime(1900 + yearnumber, res.Month, res.Day));
              }
              else
              {
                acceptedDates.Add(new DateTime(2000 + yearnumber, res.Month, res.Day));
              }
            }
            break;
          case DateFormats.YYYY_MM_DD:
            if (DateTime.TryParseExact(cleanValue, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out res))
            {
              acceptedDates.Add(res);
            }
            break;
          // A format value without a case here fails the whole call instead of being skipped.
          default:
            throw new Exception("Unhandled date format: " + df.ToString());
        }
      }//end foreach
      acceptedDates.RemoveAll(p => p.Year > MaxYear || p.Year < MinYear);//remove all dates outside of year range
      // Read once so every comparison below uses the same moment. Parsed dates carry midnight, so
      // today's date already counts as past unless now is exactly midnight.
      var dtNow = DateTime.Now;
      if (acceptedDates.Any())
      {
        switch (AmbiguousDateLogic)
        {
          // The order of DateFormatsList decides, because candidates were added in that order.
          case AmbiguousDateLogic.FirstValidInList:
            value = acceptedDates.First().ToString(OutputFormat, System.Globalization.CultureInfo.InvariantCulture);
            break;
          case AmbiguousDateLogic.NearestValidDateInFuture:
            // Keeps only dates strictly later than now; on equal distances, First keeps the
            // earlier-listed candidate. On 1 May 2016 the candidates 4 May and 5 April give 4 May.
            var possibleDates = acceptedDates.Where(p => p > dtNow);
            if (possibleDates.Any())
            {
              var minDuration = possibleDates.Min(p => (p - dtNow).Ticks);//find minimum duration between now and possible dates in the future
              var closestDate = possibleDates.First(p => (p - dtNow).Ticks == minDuration);//select date that matches minimum duration
              value = closestDate.ToString(OutputFormat, System.Globalization.CultureInfo.InvariantCulture);
            }
            else//when nothing matches take first date if possible
            {
              var closestDate = acceptedDates.First();
              value = closestDate.ToString(OutputFormat, System.Globalization.CultureInfo.InvariantCulture);
            }
            break;
          case AmbiguousDateLogic.NearestValidDateInPast:
            // Keeps only dates strictly earlier than now; with the same candidates on 1 May 2016
            // this gives 5 April.
            var possibleDates2 = acceptedDates.Where(p => p < dtNow);
            if (possibleDates2.Any())
            {
              var minDuration = possibleDates2.Min(p => (dtNow - p).Ticks);//find minimum duration between now and possible dates in the past
              var closestDate = possibleDates2.First(p => (dtNow - p).Ticks == minDuration);//select date that matches minimum duration
              value = closestDate.ToString(OutputFormat, System.Globalization.CultureInfo.InvariantCulture);
            }
            else//when nothing matches take first date if possible
            {
              var closestDate = acceptedDates.First();
              value = closestDate.ToString(OutputFormat, System.Globalization.CultureInfo.InvariantCulture);
            }
            break;
          case AmbiguousDateLogic.NearestValidFromToday:
            // Distance in either direction: on 1 May 2016, 4 May (3 days) beats 5 April (26 days).
            var minDuration2 = acceptedDates.Min(p => Math.Abs((dtNow - p).Ticks));//find minimum duration between now and accepted dates
            var closestDate2 = acceptedDates.First(p => Math.Abs((dtNow - p).Ticks) == minDuration2);//select date that matches minimum duration
            value = closestDate2.ToString(OutputFormat, System.Globalization.CultureInfo.InvariantCulture);
            break;
          default:
            throw new Exception("Unhandled AmbiguousDateLogic: " + AmbiguousDateLogic.ToString());
        }
      }
      if (!acceptedDates.Any())
      {
        // Thrown when nothing parsed or every candidate fell outside the year range; the message
        // shows the value after any dictionary replacement.
        throw new Exception("Value cannot be matched to any of the defined formats: " + value);
      }
      return value;
    }
    public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
    {
      var res = base.SaveToXml(xml);
      var node = xml.CreateElement("DictionaryId");
      node.InnerText = DictionaryId.ToString();
      res.AppendChild(node);
      node = xml.CreateElement("MinYear");
      node.InnerText = MinYear.ToString();
      res.AppendChild(node);
      node = xml.CreateElement("MaxYear");
      node.InnerText = MaxYear.ToString();
      res.AppendChild(node);
      node = xml.CreateElement("RoundUpYear");
      node.InnerText = RoundUpYear.ToString();
      res.AppendChild(node);
      node = xml.CreateElement("AmbiguousDateLogic");
      node.InnerText = ((int)AmbiguousDateLogic).ToString();
      res.AppendChild(node);
      node = xml.CreateElement("DateFormatsList");
      // Formats are stored as integers joined by ';' in list order, so FirstValidInList behaves
      // the same after a reload.
      node.InnerText = string.Join(";", DateFormatsList.Select(p => (int)p).ToArray());
      res.AppendChild(node);
      node = xml.CreateElement("OutputFormat");
      node.InnerText = OutputFormat;
      res.AppendChild(node);
      return res;
    }
    public override ISettingsObject LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
    {
      base.LoadFromXml(xnMain, optional);
      // An empty stored id leaves DictionaryId as it was, because of its setter.
      DictionaryId = SettingsLoader.LoadGuid(xnMain, "DictionaryId", optional);
      MinYear = SettingsLoader.LoadInteger(xnMain, "MinYear", optional);
      MaxYear = SettingsLoader.LoadInteger(xnMain, "MaxYear", optional);
      RoundUpYear = SettingsLoader.LoadInteger(xnMain, "RoundUpYear", optional);
      AmbiguousDateLogic = (AmbiguousDateLogic)SettingsLoader.LoadInteger(xnMain, "AmbiguousDateLogic", optional);
      OutputFormat = SettingsLoader.LoadString(xnMain, "OutputFormat", optional);
      // A missing or empty output format falls back to the constructor default.
      if (string.IsNullOrEmpty(OutputFormat))
      {
        OutputFormat = "dd/MM/yyyy";
      }
      var sep = new[] { ';' };
      var formatIds = SettingsLoader.LoadString(xnMain, "DateFormatsList", optional).Split(sep, StringSplitOptions.RemoveEmptyEntries);
      // The constructor's default entry is cleared first, so a stored empty list yields no
      // formats, and every non-blank value then fails to match.
      DateFormatsList.Clear();
      foreach (var i in formatIds)
      {
        DateFormatsList.Add((DateFormats)int.Parse(i));
      }
      return this;
    }
  }
}
