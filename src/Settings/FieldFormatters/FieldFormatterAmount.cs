using System;
using System.Linq;
using System.Threading;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CEActValidation.Settings.FieldFormatters
{
  //this field formatter class cleans up all char except 0-9, - and . (three decimals only supported for input when allowed, output is rounded to the output decimal count)
  [Serializable]
  public class FieldFormatterAmount : FieldFormatterBase
  {
    public override FieldFormatterTypes FieldFormatterType { get { return FieldFormatterTypes.Amount; } }
    public FieldFormatterAmount()
    {
      OutputDecimalCount = 2;
      OutputDecimalSign = ".";
    }
    public bool AllowNegativeAmounts { get; set; }
    public bool AllowThreeDecimals { get; set; }
    public bool DefaultEmptyField { get; set; }
    public string OutputDecimalSign { get; set; }
    public int OutputDecimalCount { get; set; }
    public override string FormatValue(string value, Action<string> logMsg = null, Action<string> logInfo = null, CancellationToken ct = default, SrcApplications source = SrcApplications.Validation)
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        if (DefaultEmptyField)
        {
          // Builds zero with OutputDecimalCount zeros after the sign. A count of 2 gives "0.00"
          // and a count of 0 gives "0".
          return ("0" + (OutputDecimalCount > 0 ? OutputDecimalSign : "")).PadRight(OutputDecimalCount > 0 ? 2 + OutputDecimalCount : 1 + OutputDecimalCount, '0');
        }
        return "";
      }
      value = value.Replace(" ", "");//remove all spaces
      value = value.Replace(",", ".");//change comma into decimal point
      if (!AllowNegativeAmounts)
      {
        value = value.Replace("-", "");//remove all hyphens
      }
      else
      {
        // When negatives are allowed, a trailing ".-" is dropped, so "12.-" becomes "12".
        value = value.Replace(".-", "");//remove decimalpoints followed by a hyphen
      }
      //remove all chars except allowed ine numbers
      var allowed = "0123456789-.";
      var intermediate = "";
      foreach (char character in value)
      {
        if (allowed.Contains(character))
        {
          intermediate += character;
        }
      }
      // A value without digits is cleaned to nothing and formatted as an empty value.
      if (!intermediate.Any(char.IsDigit))
      {
        return FormatValue("", logMsg, logInfo, ct, source);
      }
      //convert amount string to decimal
      var amount = (decimal)0;
      var isNeg = false;
      // A trailing hyphen marks a negative amount. Every hyphen is then removed, so "12.50-"
      // becomes "12.50" with isNeg set.
      if (intermediate.EndsWith("-"))
      {
        intermediate = intermediate.Replace("-", "");
        isNeg = true;
      }
      // One or two decimals apply when the point is second or third from the end. "12.50" gives
      // 12.5, "12.5" gives 12.5 and ".50" gives 0.5.
      var decimals = intermediate.Length - 1 - intermediate.LastIndexOf(".");
      if (intermediate.Contains(".") && (decimals == 1 || decimals == 2))
      {
        //one or two decimals
        intermediate = intermediate.Replace(".", "");
        // The digits are read as one number, sign included, and divided: "-0.50" gives -50 / 100.
        amount = decimal.Parse(intermediate, System.Globalization.CultureInfo.InvariantCulture) / (decimals == 1 ? 10 : 100);
      }
      else if (AllowThreeDecimals && intermediate.LastIndexOf(".") == intermediate.Length - 4 && intermediate.Length > 3)
      {
        //three decimals
        intermediate = intermediate.Replace(".", "");
        // Same as the two-decimal case with 1000 as divisor. "1.234" gives 1234 / 1000 = 1.234.
        amount = decimal.Parse(intermediate, System.Globalization.CultureInfo.InvariantCulture) / 1000;
      }
      else
      {
        //no decimals
        intermediate = intermediate.Replace(".", "");
        // A point that is not in a decimal position is treated as a separator and dropped, so
        // "1.234.567" parses as 1234567.
        amount = decimal.Parse(intermediate);
      }
      // Only a positive amount is flipped. A value with a leading hyphen is already negative from
      // parsing and stays negative.
      if (isNeg && amount > decimal.Zero)

      {
        amount = -amount;
      }
      // Math.Round defaults to round-half-to-even, so 2.345 with 2 decimals gives 2.34.
      var outp = Math.Round(amount, OutputDecimalCount);//round to the output decimal count
      // "F" formatting in the invariant culture gives a point and a plain hyphen, whatever the
      // machine's culture; the point is mapped to OutputDecimalSign.
      return outp.ToString("F" + OutputDecimalCount, System.Globalization.CultureInfo.InvariantCulture).Replace(".", OutputDecimalSign);
    }
    public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
    {
      var res = base.SaveToXml(xml);
      var node = xml.CreateElement("DefaultEmptyField");
      node.InnerText = DefaultEmptyField.ToString();
      res.AppendChild(node);
      node = xml.CreateElement("AllowNegativeAmounts");
      node.InnerText = AllowNegativeAmounts.ToString();
      res.AppendChild(node);
      node = xml.CreateElement("AllowThreeDecimals");
      node.InnerText = AllowThreeDecimals.ToString();
      res.AppendChild(node);
      node = xml.CreateElement("DefaultEmptyField");
      node.InnerText = DefaultEmptyField.ToString();
      res.AppendChild(node);
      node = xml.CreateElement("OutputDecimalCount");
      node.InnerText = OutputDecimalCount.ToString();
      res.AppendChild(node);
      node = xml.CreateElement("OutputDecimalSign");
      node.InnerText = OutputDecimalSign;
      res.AppendChild(node);
      return res;
    }
    public override ISettingsObject LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
    {
      base.LoadFromXml(xnMain, optional);
      DefaultEmptyField = SettingsLoader.LoadBoolean(xnMain, "DefaultEmptyField", optional);
      AllowNegativeAmounts = SettingsLoader.LoadBoolean(xnMain, "AllowNegativeAmounts", optional);
      AllowThreeDecimals = SettingsLoader.LoadBoolean(xnMain, "AllowThreeDecimals", optional);
      DefaultEmptyField = SettingsLoader.LoadBoolean(xnMain, "DefaultEmptyField", optional);
      OutputDecimalSign = SettingsLoader.LoadString(xnMain, "OutputDecimalSign", optional);
      OutputDecimalCount = SettingsLoader.LoadInteger(xnMain, "OutputDecimalCount", optional);
      return this;
    }
  }
}
