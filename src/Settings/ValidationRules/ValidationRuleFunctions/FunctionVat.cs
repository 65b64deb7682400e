/*
 * Checks a document field's value as a VAT number against the country formats chosen for the rule.
 * Validate upper-cases the value, keeps only ASCII letters and digits, writes that cleaned text
 * back to the alternative, and then calls the per-country routines in a fixed order for each
 * selected country. Each routine strips its own country prefix, checks length and character
 * classes, recomputes a check digit or checksum, and returns the prefixed number or null; any
 * exception inside a routine is caught and also yields null. UpdateField turns the first non-null
 * result into success and, when FormatValue is set, stores that prefixed form in the alternative.
 */
using CEActValidation.Settings.ValidationRules;
using CECommon.Interfaces;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CEActValidation.Settings.ValidationRules.ValidationRuleFunctions
{
  /// <summary>
  /// Serializable rule function whose FunctionType the constructor fixes to Vat; the country list
  /// it offers is built on first use and cached.
  /// </summary>
  [Serializable]
  public class FunctionVat : FunctionCountryBase
  {
    public FunctionVat()
    {
      FunctionType = ValidationRuleFunctionTypes.Vat;
    }

    /// <summary>
    /// XmlIgnore keeps this fixed list out of serialized settings; it is built into
    /// supportedCountries on the first read and the same list is returned afterwards. Each of the
    /// 27 countries listed here has a matching branch in Validate.
    /// </summary>
    [XmlIgnore]
    public override List<Country> SupportedCountries
    {
      get
      {
        if (supportedCountries == null)
        {
          supportedCountries = new List<Country>
          {
            Country.Austria,
            Country.Belgium,
            Country.Bulgaria,
            Country.Cyprus,
            Country.CzechRepublic,
            Country.Denmark,
            Country.Estonia,
            Country.Finland,
            Country.France,
            Country.Germany,
            Country.Greece,
            Country.Hungary,
            Country.Ireland,
            Country.Italy,
            Country.Latvia,
            Country.Lithuania,
            Country.Luxembourg,
            Country.Malta,
            Country.Netherlands,
            Country.Poland,
            Country.Portugal,
            Country.Romania,
            Country.Slovakia,
            Country.Slovenia,
            Country.Spain,
            Country.Sweden,
            Country.UnitedKingdom,
          };
        }
        return supportedCountries;
      }
    }

    public override IValidationRuleResult Validate(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, int processId, IProgress<ProgressMessage> progress, System.Threading.CancellationToken ct)
    {
      // Null, empty or whitespace-only input fails at once, with the same message as a value that
      // matches no format, and the alternative is left untouched.
      if (string.IsNullOrWhiteSpace(currAlternative.Value))
      {
        return new ValidationRuleResult(false, "VAT number does not not match any of the selected formats");
      }

      // Upper-casing lets lowercase prefixes and letters, such as "fr" or "b01", survive the A–Z
      // filter below.
      var vat = currAlternative.Value.ToUpper();

      // Cleanup VAT
      var builder = new StringBuilder();
      // Only ASCII digits and capitals are kept, so spaces, dots, dashes and slashes disappear:
      // "nl 1234.56.782.b01" becomes "NL123456782B01". Accented and other non-ASCII letters are
      // dropped as well.
      const string acceptedVATChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
      foreach (char letter in vat)
      {
        if (acceptedVATChars.Contains(letter))
        {
          builder.Append(letter);
        }
      }
      vat = builder.ToString();
      // The cleaned value is written back before any check runs, so it stays in the alternative
      // even when validation fails.
      currAlternative.Value = vat;

      // Validate and write down the country that the VAT belongs to
      if (Countries.Contains(Country.France) && UpdateField(currAlternative, ValidateVAT_FR(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Belgium) && UpdateField(currAlternative, ValidateVAT_BE(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Netherlands) && UpdateField(currAlternative, ValidateVAT_NL(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Germany) && UpdateField(currAlternative, ValidateVAT_DE(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Luxembourg) && UpdateField(currAlternative, ValidateVAT_LU(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Austria) && UpdateField(currAlternative, ValidateVAT_AT(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Bulgaria) && UpdateField(currAlternative, ValidateVAT_BG(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Cyprus) && UpdateField(currAlternative, ValidateVAT_CY(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.CzechRepublic) && UpdateField(currAlternative, ValidateVAT_CZ(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Denmark) && UpdateField(currAlternative, ValidateVAT_DK(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Estonia) && UpdateField(currAlternative, ValidateVAT_EE(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Greece) && UpdateField(currAlternative, ValidateVAT_EL(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Spain) && UpdateField(currAlternative, ValidateVAT_ES(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Finland) && UpdateField(currAlternative, ValidateVAT_FI(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.UnitedKingdom) && UpdateField(currAlternative, ValidateVAT_UK(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Hungary) && UpdateField(currAlternative, ValidateVAT_HU(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Ireland) && UpdateField(currAlternative, ValidateVAT_IE(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Italy) && UpdateField(currAlternative, ValidateVAT_IT(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Lithuania) && UpdateField(currAlternative, ValidateVAT_LT(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Latvia) && UpdateField(currAlternative, ValidateVAT_LV(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Malta) && UpdateField(currAlternative, ValidateVAT_MT(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Poland) && UpdateField(currAlternative, ValidateVAT_PL(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Portugal) && UpdateField(currAlternative, ValidateVAT_PT(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Romania) && UpdateField(currAlternative, ValidateVAT_RO(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Sweden) && UpdateField(currAlternative, ValidateVAT_SE(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Slovakia) && UpdateField(currAlternative, ValidateVAT_SK(vat))) return new ValidationRuleResult(true);
      if (Countries.Contains(Country.Slovenia) && UpdateField(currAlternative, ValidateVAT_SI(vat))) return new ValidationRuleResult(true);

      // Reached when no selected country matched, including when Countries holds none of the
      // countries tested above.
      return new ValidationRuleResult(false, "VAT number does not not match any of the selected formats");
    }


    /// <summary>
    /// A null result means the country did not match. Any non-null result counts as a match;
    /// FormatValue only decides whether the alternative's value is replaced by the country-prefixed
    /// form.
    /// </summary>
    private bool UpdateField(IAlternative alt, string res)
    {
      if (res != null)
      {
        if (FormatValue)
        {
          alt.Value = res;
        }
        return true;
      }
      return false;
    }



    // Romania
    private static string ValidateVAT_RO(string vat)
    {
      try
      {
        // Replace removes every "RO" in the string, not just a leading one, so input with or
        // without the prefix reaches the same digits; every routine below strips its own prefix
        // the same way.
        vat = vat.Replace("RO", "");

        char firstNr = '0';
        // Two to nine characters are left-padded with zeros to ten and firstNr keeps the first
        // character from before padding; any other length leaves firstNr at '0', which the next
        // line rejects, as it does a number that itself starts with zero.
        if (vat.Length < 10 && vat.Length > 1) { firstNr = vat[0]; vat = "0000000000".Substring(0, 10 - vat.Length) + vat; }
        else if (vat.Length == 10) { firstNr = vat[0]; }

        if (firstNr == '0') return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // Test checksum
        int i = 0;
        // The lambda advances i through the first nine digits in step with the weights, so i must
        // start at 0. Example: "18547290" pads to "0018547290" and weighs 0+0+3+16+5+28+35+6+18 =
        // 111.
        int checkNr = (new int[] { 7, 5, 3, 2, 1, 7, 5, 3, 2 }).Sum(m => GetInt(vat[i++]) * m);
        // Continuing the example, 1110 mod 11 = 10, which maps to 0 and matches the tenth digit,
        // so the padded "RO0018547290" is returned rather than the input.
        checkNr = (checkNr * 10) % 11;
        if (checkNr == 10) { checkNr = 0; }

        if (checkNr == GetInt(vat[9]))
        {
          return "RO" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Greek VAT
    private static string ValidateVAT_EL(string vat)
    {
      try
      {
        // An eight-digit number gets a leading zero, so every Greek number is checked as nine
        // digits.
        vat = vat.Replace("EL", "");
        if (vat.Length == 8) vat = "0" + vat;
        if (vat.Length != 9) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // Test checksum
        int i = 0;
        // Powers of two from 256 down to 2 weight the first eight digits; the sum mod 11, then mod
        // 10, must equal the ninth. Example: "094259216" gives 1152+256+64+80+72+8+2 = 1634, and
        // 1634 mod 11 = 6.
        if ((new int[] { 256, 128, 64, 32, 16, 8, 4, 2 }).Sum(m => GetInt(vat[i++]) * m) % 11 % 10 == GetInt(vat[8]))
        {
          return "EL" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Austria
    private static string ValidateVAT_AT(string vat)
    {
      try
      {
        // The prefix stripped here is "ATU", so "AT10223006" keeps its "AT" and fails the length
        // test.
        vat = vat.Replace("ATU", "");
        if (vat.Length != 8) return null;
        // Test checksum
        int lastCheckSum = 0, weight = 2;
        for (int i = 0; i < 7; i++)
        {
          // The weight flips before use, so the seven digits get 1,2,1,2,1,2,1; a doubled digit
          // above 9 loses 9, which equals summing its two digits (7·2 = 14 → 5).
          weight = (weight == 2) ? 1 : 2;
          int nr = GetInt(vat[i]) * weight;
          nr = nr > 9 ? (nr - 9) : nr;
          lastCheckSum += nr;
        }
        // The sum is at most 63, so 96 minus it stays positive. Example: "10223006" gives
        // 1+0+2+4+3+0+0 = 10, and (96 − 10) mod 10 = 6, the last digit.
        lastCheckSum = (96 - lastCheckSum) % 10;
        if (lastCheckSum == GetInt(vat[7]))
        {
          return "ATU" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Belgium
    private static string ValidateVAT_BE(string vat)
    {
      try
      {
        vat = vat.Replace("BE", "");
        // Only nine or ten digits pass; ten must begin with 0 and nine are padded, so the checksum
        // always sees ten digits.
        if (!Regex.IsMatch(vat, "^[0-9]{9,10}$")) return null;
        if (vat.Length == 10 && vat[0] != '0') return null;
        // The first eight digits mod 97, subtracted from 97, must equal the last two. Example:
        // "123456749" becomes "0123456749"; 1234567 mod 97 = 48 and 97 − 48 = 49.
        if (vat.Length == 9) vat = "0" + vat;
        // Test checksum
        if (97 - (int.Parse(vat.Substring(0, 8)) % 97) == int.Parse(vat.Substring(8, 2)))
        {
          return "BE" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Bulgaria
    private static string ValidateVAT_BG(string vat)
    {
      try
      {
        vat = vat.Replace("BG", "");
        if (vat.Length != 9) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // Test checksum
        int i = 0;
        // Weights 1 to 8 on the first eight digits; a remainder of 10 can never equal the single
        // check digit. Example: "123456786" gives 1+4+9+…+64 = 204, and 204 mod 11 = 6.
        if ((new int[] { 1, 2, 3, 4, 5, 6, 7, 8 }).Sum(m => GetInt(vat[i++]) * m) % 11 == GetInt(vat[8]))
        {
          return "BG" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Republic of Cyprus
    private static string ValidateVAT_CY(string vat)
    {
      try
      {
        vat = vat.Replace("CY", "");
        if (vat.Length != 9) return null;
        // The ninth character must be a capital letter and the first eight digits; numbers
        // starting with 2, 6, 7, 8 or with "12" are refused before the checksum.
        if (vat[8] < 'A' || vat[8] > 'Z') return null;
        foreach (char letter in vat.Substring(0, 8))
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        if (vat[0] == '2' || vat[0] == '6' || vat[0] == '7' || vat[0] == '8') return null;
        if (vat.Substring(0, 2) == "12") return null;
        // Test the control digit
        int lastCheckSum = 0;
        for (int i = 0; i < 8; i++)
        {
          int nr = GetInt(vat[i]);
          // Digits at even indexes go through the table 0→1, 1→0, 2→5, 3→7, 4→9, otherwise 2n+3
          // (5→13 up to 9→21); digits at odd indexes count as they are.
          if (i % 2 == 0)
          {
            switch (nr)
            {
              case 0: nr = 1; break;
              case 1: nr = 0; break;
              case 2: nr = 5; break;
              case 3: nr = 7; break;
              case 4: nr = 9; break;
              default:
                nr = (nr * 2) + 3;
                break;
            }
          }
          lastCheckSum += nr;
        }
        lastCheckSum = lastCheckSum % 26;
        // The sum mod 26 picks a letter counted from 'A' (65). Example: "10259584" maps to
        // 0+0+5+5+21+5+19+4 = 59, and 59 mod 26 = 7, so the letter must be 'H'.
        if (vat[8] == (Convert.ToChar(lastCheckSum + 65)))
        {
          return "CY" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Czech Republic
    private static string ValidateVAT_CZ(string vat)
    {
      try
      {
        vat = vat.Replace("CZ", "");
        // Dropping three characters leaves eight only when eleven were present; twelve or thirteen
        // leave nine or ten and fail the next test, as do nine or ten to begin with.
        if (vat.Length == 11 || vat.Length == 12 || vat.Length == 13) vat = vat.Substring(3);
        if (vat.Length != 8) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // Test checksum
        int i = 0;
        int checkNr = (new int[] { 8, 7, 6, 5, 4, 3, 2 }).Sum(m => GetInt(vat[i++]) * m);
        // A remainder of 0 gives 11, mapped to 1, and a remainder of 1 gives 10, mapped to 0.
        // Example: "25123891" weighs 16+35+6+10+12+24+18 = 121, remainder 0, so the last digit
        // must be 1.
        checkNr = 11 - checkNr % 11;
        if (checkNr == 10) checkNr = 0;
        if (checkNr == 11) checkNr = 1;
        if (checkNr == GetInt(vat[7]))
        {
          return "CZ" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }


    // Germany
    private static string ValidateVAT_DE(string vat)
    {
      try
      {
        vat = vat.Replace("DE", "");
        if (vat.Length != 9) return null;
        // Test the control digit
        int product = 10;
        // A running product starts at 10; each of the first eight digits is added to it mod 10 (0
        // becoming 10), then doubled mod 11. The product always ends between 1 and 10, so 11 minus
        // it is 1 to 10 and only 10 needs mapping to 0.
        for (int i = 0; i < 8; i++)
        {
          int sum = (GetInt(vat[i]) + product) % 10;
          if (sum == 0) sum = 10;
          product = (2 * sum) % 11;
        }
        int rest = 11 - product;
        if (rest == 10) rest = 0;
        // Example: "136695976" moves the product through 2, 10, 1, 3, 4, 7, 1, 5, and 11 − 5 = 6
        // matches the ninth digit.
        if (rest == GetInt(vat[8]))
        {
          return "DE" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Denmark
    private static string ValidateVAT_DK(string vat)
    {
      try
      {
        vat = vat.Replace("DK", "");
        if (vat.Length != 8) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // Test checksum
        int i = 0;
        // All eight digits are weighted, the last with 1, and the total must be a multiple of 11:
        // "13585628" gives 2+21+30+40+20+18+4+8 = 143 = 13·11.
        if ((new int[] { 2, 7, 6, 5, 4, 3, 2, 1 }).Sum(m => GetInt(vat[i++]) * m) % 11 == 0)
        {
          return "DK" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Estonia
    private static string ValidateVAT_EE(string vat)
    {
      try
      {
        vat = vat.Replace("EE", "");
        if (vat.Length != 9) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // Test checksum
        int i = 0;
        // Weights 3, 7, 1 repeat over the first eight digits. Example: "100931558" gives
        // 3+0+0+27+21+1+15+35 = 102, so the ninth digit must be 8.
        int checkNr = (new int[] { 3, 7, 1, 3, 7, 1, 3, 7 }).Sum(m => GetInt(vat[i++]) * m);
        // The check digit is the distance from the weighted sum up to the next multiple of 10; a
        // sum of 47 gives 50 − 47 = 3, and a sum of 50 gives 0.
        checkNr = (10 - checkNr % 10) % 10;
        if (checkNr == GetInt(vat[8]))
        {
          return "EE" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Finland
    private static string ValidateVAT_FI(string vat)
    {
      try
      {
        vat = vat.Replace("FI", "");
        if (vat.Length != 8) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // Test checksum
        int i = 0;
        // Seven digits are weighted; 11 minus the remainder is the check digit, 11 becoming 0 and
        // 10 rejecting the number. Example: "20774740" gives 14+0+70+35+32+28+8 = 187 = 17·11, so
        // the check digit is 0.
        int controlNr = (new int[] { 7, 9, 10, 5, 8, 4, 2 }).Sum(m => GetInt(vat[i++]) * m);
        controlNr = 11 - controlNr % 11;
        if (controlNr == 10) return null;
        if (controlNr == 11) controlNr = 0;
        if (controlNr == GetInt(vat[7]))
        {
          return "FI" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // France
    private static string ValidateVAT_FR(string vat)
    {
      try
      {
        vat = vat.Replace("FR", "");
        // Only the all-digit form passes; the first two digits are the key and the last nine the
        // base, which fits in an int.
        if (vat.Length != 11) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        int baseNr = int.Parse(vat.Substring(2));
        // The key must equal (12 + 3·(base mod 97)) mod 97. Example: base 303265045 mod 97 = 74
        // and (12 + 222) mod 97 = 40, so "40303265045" passes.
        int key = int.Parse(vat.Substring(0, 2));
        // Test first part of checksum
        if (((12 + 3 * (baseNr % 97)) % 97) == key)
        {
          return "FR" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Hungary
    private static string ValidateVAT_HU(string vat)
    {
      try
      {
        vat = vat.Replace("HU", "");
        if (vat.Length != 8) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // Test checksum
        int i = 0;
        // Weights 9, 7, 3, 1 repeat over seven digits and the check digit tops the sum up to a
        // multiple of 10: "12892312" gives 98, so 2.
        int controlNr = (new int[] { 9, 7, 3, 1, 9, 7, 3 }).Sum(m => GetInt(vat[i++]) * m);
        controlNr = 10 - controlNr % 10;
        if (controlNr == 10) controlNr = 0;
        if (controlNr == GetInt(vat[7]))
        {
          return "HU" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Ireland
    private static string ValidateVAT_IE(string vat)
    {
      try
      {
        vat = vat.Replace("IE", "");
        if (vat.Length != 8) return null;
        // Two layouts are tried. First: a digit, a letter or '+' or '*', five digits, a letter
        // A–W; its checksum digits are a zero, the five middle digits and then the first digit, so
        // the second character is not weighed. Failing that: seven digits then a letter A–W,
        // weighed as they stand.
        bool isMatch = true;
        string digits = "";
        if (vat[0] < '0' || vat[0] > '9') { isMatch = false; }
        if (vat[1] < 'A' || vat[1] > 'Z') { if (vat[1] != '+' && vat[1] != '*') { isMatch = false; } }
        if (vat[7] < 'A' || vat[7] > 'W') { isMatch = false; }
        foreach (char letter in vat.Substring(2, 5))
        {
          if ((letter < '0') || (letter > '9')) { isMatch = false; break; }
        }
        if (isMatch) { digits = "0" + vat[2] + vat[3] + vat[4] + vat[5] + vat[6] + vat[0]; }
        if (!isMatch)
        {
          isMatch = true;
          if (vat[7] < 'A' || vat[7] > 'W') { isMatch = false; }
          foreach (char letter in vat.Substring(0, 7))
          {
            if ((letter < '0') || (letter > '9')) { isMatch = false; break; }
          }
          if (isMatch) { digits = "" + vat[0] + vat[1] + vat[2] + vat[3] + vat[4] + vat[5] + vat[6]; }
        }
        if (!isMatch) return null;
        int i = 0;
        // Weights 8 down to 2; the sum mod 23 indexes a 23-letter table that starts with W.
        // Example: "6433435F" gives 48+28+18+15+16+9+10 = 144, 144 mod 23 = 6, and index 6 is 'F'.
        int checkIndex = (new int[] { 8, 7, 6, 5, 4, 3, 2 }).Sum(m => GetInt(digits[i++]) * m);
        checkIndex %= 23;
        if ("WABCDEFGHIJKLMNOPQRSTUV"[checkIndex] == vat[7])
        {
          return "IE" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Italy
    private static string ValidateVAT_IT(string vat)
    {
      try
      {
        vat = vat.Replace("IT", "");
        if (vat.Length != 11) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // The eighth to tenth digits form an office code that must be 1–101, 120, 121, 888 or 999.
        int district_nr = int.Parse(vat.Substring(7, 3));
        if (district_nr < 1 || (district_nr > 101 && district_nr != 120 && district_nr != 121 && district_nr != 999 && district_nr != 888)) { return null; }
        // First part of check
        int check1 = GetInt(vat[0]) + GetInt(vat[2]) + GetInt(vat[4]) + GetInt(vat[6]) + GetInt(vat[8]);
        // Digits at even indexes count as they are; those at odd indexes are doubled and their two
        // digits summed through ConvertInt. Example: "00743110157" gives 12 + 11 = 23, and (10 −
        // 3) mod 10 = 7 matches the last digit.
        int check2 = ConvertInt(GetInt(vat[1]))
            + ConvertInt(GetInt(vat[3])) + ConvertInt(GetInt(vat[5])) + ConvertInt(GetInt(vat[7])) + ConvertInt(GetInt(vat[9]));
        if ((10 - ((check1 + check2) % 10)) % 10 == GetInt(vat[10]))
        {
          return "IT" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Lithuania
    private static string ValidateVAT_LT(string vat)
    {
      try
      {
        vat = vat.Replace("LT", "");
        int i, checkNr;
        // Nine digits, the eighth being 1: weights 1–8, and a remainder of 10 triggers a second
        // pass with weights 3–9 then 1, where 10 again means 0. Example: "119511515" gives 104,
        // remainder 5, matching the last digit.
        if (vat.Length == 9)
        {
          foreach (char letter in vat)
          {
            if ((letter < '0') || (letter > '9')) return null;
          }
          if (vat[7] != '1') return null;
          checkNr = 0;
          for (i = 0; i < 8; i++) checkNr += GetInt(vat[i]) * (i + 1);
          checkNr = checkNr % 11;
          if (checkNr == 10)
          {
            // i is shared with the loop above and must return to 0 before the lambda reuses it.
            i = 0;
            checkNr = (new int[] { 3, 4, 5, 6, 7, 8, 9, 1 }).Sum(m => GetInt(vat[i++]) * m);
            checkNr = checkNr % 11;
            if (checkNr == 10) checkNr = 0;
          }
          if (checkNr == GetInt(vat[8]))
          {
            return "LT" + vat;
          }
        }
        // Twelve digits, the eleventh being 1: weights run 1–9, then 1 and 2 for the tenth and
        // eleventh digits, with the longer fallback weights when the remainder is 10.
        if (vat.Length == 12)
        {
          foreach (char letter in vat)
          {
            if ((letter < '0') || (letter > '9')) return null;
          }
          if (vat[10] != '1') return null;
          int sum = 0;
          for (i = 0; i < 9; i++) sum += GetInt(vat[i]) * (i + 1);
          sum = sum + GetInt(vat[9]) + (2 * GetInt(vat[10]));
          sum = sum % 11;
          if (sum == 10)
          {
            i = 0;
            sum = (new int[] { 3, 4, 5, 6, 7, 8, 9, 1, 2, 3, 4 }).Sum(m => GetInt(vat[i++]) * m);
            sum = sum % 11;
            if (sum == 10) sum = 0;
          }
          if (sum == GetInt(vat[11]))
          {
            return "LT" + vat;
          }
        }
      }
      catch (Exception) { }
      return null;
    }

    // Luxembourg
    private static string ValidateVAT_LU(string vat)
    {
      try
      {
        vat = vat.Replace("LU", "");
        // Eight digits whose first six, read as a number, leave the last two as remainder mod 89:
        // 150274 mod 89 = 42, so "15027442" passes.
        if (vat.Length != 8) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // Test checksum
        if (int.Parse(vat.Substring(0, 6)) % 89 == int.Parse(vat.Substring(6, 2)))
        {
          return "LU" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Latvia
    private static string ValidateVAT_LV(string vat)
    {
      try
      {
        vat = vat.Replace("LV", "");
        if (vat.Length != 11) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        int i;
        // A first digit above 3 selects the weighted check; otherwise the first six digits are
        // read as day, month and a two-digit year after 2000, and any date that parses is accepted
        // with no check digit.
        if (vat[0] > '3')
        {
          i = 0;
          int checkNr = (new int[] { 9, 1, 4, 8, 3, 10, 2, 5, 7, 6 }).Sum(m => GetInt(vat[i++]) * m);
          // 3 minus the remainder lies between −7 and 3; values below −1 wrap by adding 11, and −1
          // (remainder 4) rejects. Example: "40003009497" gives 172, remainder 7, 3 − 7 = −4 → 7,
          // matching the last digit.
          checkNr = 3 - (checkNr % 11);
          if (checkNr < -1) { checkNr += 11; }
          else if (checkNr == -1) { return null; }
          if (checkNr == GetInt(vat[10])) { return "LV" + vat; }
        }
        else
        {
          DateTime dt;
          if (DateTime.TryParse("20" + vat.Substring(4, 2) + "-" + vat.Substring(2, 2) + "-" +
              vat.Substring(0, 2), out dt))
          {
            return "LV" + vat;
          }
        }
      }
      catch (Exception) { }
      return null;
    }

    // Malta
    private static string ValidateVAT_MT(string vat)
    {
      try
      {
        vat = vat.Replace("MT", "");
        if (vat.Length != 8) return null;
        // Test checksum
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // The first six digits must be at least 100001. They are weighted 3,4,6,7,8,9, and 37
        // minus the sum mod 37 must equal the last two digits as a number: "11679112" gives 173,
        // 173 mod 37 = 25, 37 − 25 = 12.
        if (int.Parse(vat.Substring(0, 6)) < 100001) return null;
        int i = 0;
        int controlNr = (new int[] { 3, 4, 6, 7, 8, 9 }).Sum(m => GetInt(vat[i++]) * m);
        controlNr = 37 - (controlNr % 37);
        if (controlNr == 0) { controlNr = 37; }
        if (controlNr == int.Parse(vat.Substring(6, 2)))
        {
          return "MT" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Netherlands
    private static string ValidateVAT_NL(string vat)
    {
      try
      {
        vat = vat.Replace("NL", "");
        // After the prefix: nine letters or digits, a literal B, two more letters or digits; only
        // the first nine characters enter the checksum.
        if (!Regex.IsMatch(vat, "^[A-Z0-9]{9,9}B[A-Z0-9]{2,2}$")) return null;
        int i = 0;
        // Weights 9 down to 2 on the first eight characters; a remainder of 10 maps to 0. Example:
        // "123456782B01" gives 156, and 156 mod 11 = 2, the ninth digit.
        int checkNr = (new int[] { 9, 8, 7, 6, 5, 4, 3, 2 }).Sum(m => GetInt(vat[i++]) * m) % 11;
        if (checkNr > 9) checkNr = 0;
        if (checkNr == GetInt(vat[8]))
        {
          return "NL" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Poland
    private static string ValidateVAT_PL(string vat)
    {
      try
      {
        vat = vat.Replace("PL", "");
        if (vat.Length != 10) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        int i = 0;
        // Weights 6,5,7,2,3,4,5,6,7 on nine digits; a remainder of 10 rejects. Example:
        // "5260250995" gives 225, and 225 mod 11 = 5, the last digit.
        int checkSum = (new int[] { 6, 5, 7, 2, 3, 4, 5, 6, 7 }).Sum(m => GetInt(vat[i++]) * m);
        checkSum = checkSum % 11;
        if (checkSum == 10) return null;
        if (checkSum == GetInt(vat[9]))
        {
          return "PL" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Portugal
    private static string ValidateVAT_PT(string vat)
    {
      try
      {
        vat = vat.Replace("PT", "");
        if (vat.Length != 9) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // Test checksum
        int i = 0;
        // Weights 9 down to 2; 11 minus the remainder, with 10 or 11 becoming 0. Example:
        // "501964843" gives 184, remainder 8, check digit 3.
        int checkSum = (new int[] { 9, 8, 7, 6, 5, 4, 3, 2 }).Sum(m => GetInt(vat[i++]) * m);
        checkSum = 11 - checkSum % 11;
        if (checkSum > 9) checkSum = 0;
        if (checkSum == GetInt(vat[8]))
        {
          return "PT" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Sweden
    private static string ValidateVAT_SE(string vat)
    {
      try
      {
        vat = vat.Replace("SE", "");
        if (vat.Length != 12) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // The last two of the twelve digits must be at most 94.
        if (int.Parse(vat.Substring(10, 2)) < 0 || int.Parse(vat.Substring(10, 2)) > 94) return null;
        int controlNr = 0;
        // Luhn over the first nine digits: even indexes are doubled with digits summed through
        // ConvertInt, and the tenth digit tops the total up to a multiple of 10. Example:
        // "556188840401" gives 36, so the tenth digit must be 4.
        for (int i = 0; i < 9; i++)
        {
          if ((i + 1) % 2 == 1) { controlNr += ConvertInt(GetInt(vat[i])); }
          else { controlNr += GetInt(vat[i]); }
        }
        controlNr = (10 - controlNr % 10) % 10;
        if (controlNr == GetInt(vat[9]))
        {
          return "SE" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Slovakia
    private static string ValidateVAT_SK(string vat)
    {
      try
      {
        vat = vat.Replace("SK", "");
        if (vat.Length != 10) return null;
        // Ten digits, the first not zero and the third one of 2,3,4,7,8,9; the whole number must
        // divide by 11, parsed as long since ten digits can exceed int. Example: 2022749619 =
        // 11·183886329.
        if (vat[0] < '1' || vat[0] > '9') return null;
        if ("234789".Contains(vat[2]) == false) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        if (long.Parse(vat.Substring(0, 10)) % 11 == 0)
        {
          return "SK" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // Slovenia
    private static string ValidateVAT_SI(string vat)
    {
      try
      {
        vat = vat.Replace("SI", "");
        if (vat.Length != 8) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        // The first seven digits must not start with 0. Weights 8 down to 2; 11 minus the
        // remainder, 10 → 0, 11 rejects. Example: "50223054" gives 84, remainder 7, check digit 4.
        if (int.Parse(vat.Substring(0, 7)) < 1000000) return null;
        int i = 0;
        int checkSum = (new int[] { 8, 7, 6, 5, 4, 3, 2 }).Sum(m => GetInt(vat[i++]) * m);
        checkSum = 11 - checkSum % 11;
        if (checkSum == 10) checkSum = 0; else if (checkSum == 11) return null;
        if (checkSum == GetInt(vat[7]))
        {
          return "SI" + vat;
        }
      }
      catch (Exception) { }
      return null;
    }

    // United kingdom
    private static string ValidateVAT_UK(string vat)
    {
      try
      {
        vat = vat.Replace("GB", "");
        // Five characters: "GD" or "HA" plus three digits, GD below 500 and HA 500 or above, with
        // no checksum; && binds tighter than || in that test.
        if (vat.Length == 5)
        {
          if (vat.Substring(0, 2) != "GD" && vat.Substring(0, 2) != "HA") return null;
          var rest = vat.Substring(2);
          foreach (char letter in rest)
          {
            if ((letter < '0') || (letter > '9')) return null;
          }
          int checkNr1;
          int.TryParse(rest, out checkNr1);
          if (vat.Substring(0, 2) == "GD" && checkNr1 < 500 || vat.Substring(0, 2) == "HA" && checkNr1 > 499) return "GB" + vat;
          return null;
        }
        // Otherwise nine digits, or twelve whose last three form a suffix that may not be 000 and
        // is not checked further.
        if (vat.Length != 9 && vat.Length != 12) return null;
        foreach (char letter in vat)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }
        if (vat.Length == 12 && vat.Substring(9) == "000") return null;
        if (vat.Substring(0, 9) == "000000000") return null;

        // Calculate checksum
        int i = 0;
        // The first seven digits are weighted 8 down to 2 and the next two added as a two-digit
        // number; the total must be 0 mod 97, or 0 mod 97 after adding 55, each with its own
        // excluded ranges of the seven-digit prefix. Example: "980780684" gives 207 + 84 = 291 =
        // 3·97, and 9807806 is outside the excluded ranges.
        int checkNr = (new int[] { 8, 7, 6, 5, 4, 3, 2 }).Sum(m => GetInt(vat[i++]) * m);
        checkNr = checkNr + (GetInt(vat[7]) * 10) + (GetInt(vat[8]));
        int checkNr2 = checkNr + 55;
        checkNr %= 97;
        checkNr2 %= 97;
        if (checkNr != 0 && checkNr2 != 0) return null;

        int newNr = 0;
        int.TryParse(vat.Substring(0, 7), out newNr);
        if (checkNr == 0)
        {
          if (newNr >= 100000 && newNr <= 999999) return null;
          if (newNr >= 9490001 && newNr <= 9700000) return null;
          if (newNr >= 9990001 && newNr <= 9999999) return null;
        }
        if (checkNr2 == 0)
        {
          if (newNr >= 1 && newNr <= 100000) return null;
          if (newNr >= 100001 && newNr <= 1000000) return null;
        }
        return "GB" + vat;
      }
      catch (Exception) { }
      return null;
    }

    // Spain
    private static string ValidateVAT_ES(string vat)
    {
      try
      {
        vat = vat.Replace("ES", "");
        if (vat.Length != 9) return null;
        // Validate all but check number
        var vat1 = vat.Substring(1, vat.Length - 2);
        // Characters two to eight must be digits; the first and last may be letters.
        foreach (char letter in vat1)
        {
          if ((letter < '0') || (letter > '9')) return null;
        }

        // Validate which letter that can be first
        var match = "ABCDEFGHIJUV";
        // Which first characters are allowed depends on whether the number ends in a letter or a
        // digit.
        if (vat[8] < '0' || vat[8] > '9') { match = "ABCDEFGHKLMNPQRSWXYZ0123456789"; }
        if (!match.Contains(vat[0])) return null;

        var valid_vat = false;

        // Validate last letter
        match = "ABCDEFGHNPQRSW";
        char endLetter = '0';
        int endNr = 0;
        // A letter ending with a first letter from A–H, N, P–S or W: odd indexes 1, 3, 5, 7 go
        // through ConvertInt and indexes 2, 4, 6 are added; 10 minus the total's last digit, 1 to
        // 10, picks A to J.
        if (vat[8] < '0' || vat[8] > '9')
        {
          if (match.Contains(vat[0]))
          {
            int check1 = GetInt(vat[2]) + GetInt(vat[4]) + GetInt(vat[6]);
            int check2 = ConvertInt(GetInt(vat[1])) + ConvertInt(GetInt(vat[3])) + ConvertInt(GetInt(vat[5])) + ConvertInt(GetInt(vat[7]));
            endNr = 10 - ((check1 + check2) % 10);
            match = "ABCDEFGHIJ";
            endLetter = match[endNr - 1];
            valid_vat = true;
          }
        }

        // Validate number/nie ending
        match = "KLMXYZ0123456789";
        vat1 = vat;
        // A letter ending with K, L, M, X, Y, Z or a digit first uses the mod-23 table; Y and Z
        // become 1 and 2, a digit start uses eight characters, K, L, M and X the seven digits
        // after. Example: "12345678Z": 12345678 mod 23 = 14, plus 1 is 15, the table's 15th letter
        // is 'Z'. This first-letter set and the one above do not overlap.
        if (vat1[8] < '0' || vat1[8] > '9')
        {
          if (match.Contains(vat1[0]))
          {
            if (vat1[0] == 'Y') { vat1 = "1" + vat1.Substring(1); }
            if (vat1[0] == 'Z') { vat1 = "2" + vat1.Substring(1); }
            if (vat1[0] >= '0' && vat1[0] <= '9') { valid_vat = int.TryParse(vat1.Substring(0, 8), out endNr); }
            else { valid_vat = int.TryParse(vat.Substring(1, 7), out endNr); }
            endNr = (endNr % 23) + 1;
            match = "TRWAGMYFPDXBNJZSQVHLCKE";
            endLetter = match[endNr - 1];
            valid_vat = true;
          }
        }

        // Validate both letter and number endings
        match = "KLMXYZ0123456789";
        // A digit ending uses the same sum as the A–J case, written as a digit with 10 becoming 0.
        // Example: "A58818501" gives 14 + 15 = 29, and 10 − 9 = 1.
        if (vat[8] >= '0' && vat[8] <= '9')
        {
          int check1 = GetInt(vat[2]) + GetInt(vat[4]) + GetInt(vat[6]);
          int check2 = ConvertInt(GetInt(vat[1])) + ConvertInt(GetInt(vat[3])) + ConvertInt(GetInt(vat[5])) + ConvertInt(GetInt(vat[7]));
          endNr = 10 - ((check1 + check2) % 10);
          endLetter = (char)('0' + endNr % 10);
          valid_vat = true;
        }

        if (!valid_vat) return null;
        // The computed ending must equal the ninth character; a mismatch falls through to null.
        if (endLetter == vat[8]) return "ES" + vat;
      }
      catch (Exception) { }
      return null;
    }

    // Simple functions
    private static int GetInt(char c) { return Convert.ToInt32(c) - Convert.ToInt32('0'); }
    /// <summary>
    /// GetInt above subtracts '0', so it gives 0–9 only for digits. ConvertInt returns the digit
    /// sum of twice a digit, as Luhn needs: 7 → 14 → 1 + 4 = 5, computed as 7/5 + 14 mod 10.
    /// </summary>
    private static int ConvertInt(int i) { return i / 5 + ((2 * i) % 10); }
  }
}
