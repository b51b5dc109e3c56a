using System;
using System.Threading;

namespace MiraTix.Manager
{
  public class AddressType
  {
    /// <summary>
    /// Chooses which field type SetAddressLines requests from the LibraryItem.
    /// </summary>
    public enum Type { Property, Tenant, Landlord };
    /// <summary>
    /// Matches one or more digits and nothing else, so "3053" matches but "3053A" does not.
    /// </summary>
    private static System.Text.RegularExpressions.Regex _isNumber =
        new System.Text.RegularExpressions.Regex(@"^\d+$");
    /// <summary>
    /// Pipe-delimited so IsState matches only whole codes: "SA" becomes "|SA|" and is found, while
    /// "S" becomes "|S|" and is not.
    /// </summary>
    private const string STATES = "|ACT|NSW|NT|QLD|SA|TAS|VIC|WA|";

    /// <summary>
    /// Splits one address part on spaces and moves a postcode token into pAddress[4] and a state
    /// token into pAddress[3]. The leftover words go into pAddress[pReturnIndexValue], replacing
    /// what was there.
    /// </summary>
    private static void CheckStatePCode(string pAddressLastIndex, int pReturnIndexValue, ref string[] pAddress)
    {
      string[] strStateSuburbPCode = pAddressLastIndex.Split(' ');
      // Double spaces are collapsed only when there are more than three tokens; with fewer, the
      // empty tokens are skipped by the length check below.
      if (strStateSuburbPCode.Length > 3)
      {
        pAddressLastIndex = RemoveDoubleSpace(pAddressLastIndex);
        strStateSuburbPCode = pAddressLastIndex.Split(' ');
      }

      string strRight = string.Empty;
      if (strStateSuburbPCode.Length > 0)
      {
        for (int i = 0; i < strStateSuburbPCode.Length; i++)
        {
          if (strStateSuburbPCode[i].Length > 0)
          {
            // An all-digit last token is taken as the postcode whatever its length, and the scan
            // stops there.
            if (i + 1 == strStateSuburbPCode.Length)
            {
              if (IsPCode(strStateSuburbPCode[i]).Length == 0)
              {
                pAddress[4] = strStateSuburbPCode[i];
                strStateSuburbPCode[i] = string.Empty;
                break;
              }
            }
            // Earlier all-digit tokens of four or more characters also count as postcode, and a
            // later one overwrites an earlier one. Shorter tokens are tested as states; every code
            // in STATES has at most three letters, so longer words are never taken as a state.
            if (strStateSuburbPCode[i].Length >= 4)
            {
              if (IsPCode(strStateSuburbPCode[i]).Length == 0)
              {
                pAddress[4] = strStateSuburbPCode[i];
                strStateSuburbPCode[i] = string.Empty;
              }
            }
            else
              if (IsState(strStateSuburbPCode[i]))
              {
                pAddress[3] = strStateSuburbPCode[i];
                strStateSuburbPCode[i] = string.Empty;
              }
          }
        }
        // Rejoins the remaining tokens, with cleared ones leaving gaps that Trim removes at the
        // ends. For example, "North Melbourne VIC 3051" yields state "VIC", postcode "3051" and
        // "North Melbourne".
        for (int i = 1; i < strStateSuburbPCode.Length; i++)
        {
          strStateSuburbPCode[0] = strStateSuburbPCode[0] + " " + strStateSuburbPCode[i];
        }
        pAddress[pReturnIndexValue] = strStateSuburbPCode[0].Trim();
      }
      else if (IsState(strStateSuburbPCode[0]))
      {
        pAddress[3] = strStateSuburbPCode[0];
      }
      else
      {
        pAddress[pReturnIndexValue] = strStateSuburbPCode[0];
      }

      strStateSuburbPCode = null;
    }

    /// <summary>
    /// Collapses each run of spaces to a single space by skipping any space that is followed by
    /// another space; for example, "A   B" becomes "A B".
    /// </summary>
    private static string RemoveDoubleSpace(string pString)
    {
      if (!pString.Contains("  "))
      {
        return pString;
      }
      string strChar = string.Empty;
      string strLeft = string.Empty;
      string strNew = string.Empty;

      for (int i = 0; i < pString.Length; i++)
      {
        strChar = pString.Substring(i, 1).ToString();
        if (i + 1 != pString.Length)
        {
          if (pString.Substring(i + 1, 1) == " ")
          {
            if (strChar != " ")
            {
              strNew += strChar;
            }
          }
          else
          {
            strNew += strChar;
          }
        }
        else
        {
          strNew += strChar;
        }
      }

      return strNew;
    }

    /// <summary>
    /// Returns the text between the first and second dash. For example, "Lease-VIC-Form" has dashes
    /// at 5 and 9, giving Substring(6, 3) = "VIC". With no second dash, or with adjacent dashes,
    /// the length is below 2 and the method returns empty. The result is not trimmed.
    /// </summary>
    private static string GetDefaultState(string pFormTitle)
    {
      if (string.IsNullOrWhiteSpace(pFormTitle))
      {
        return string.Empty;
      }
      int intStrtPos = 0;
      int intLength = 0;
      intStrtPos = pFormTitle.IndexOf("-");
      intLength = pFormTitle.IndexOf("-", intStrtPos + 1);
      intLength -= intStrtPos;
      if (intLength < 2)
      {
        return string.Empty;
      }
      return pFormTitle.Substring(intStrtPos + 1, intLength - 1);
    }

    /// <summary>
    /// Drops commas, lower-cases, then title-cases with the current thread's culture, so "12 SMITH
    /// ST," becomes "12 Smith St".
    /// </summary>
    private static string StringToTitleCase(string pStringValue)
    {
      return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(pStringValue.Replace(",", "").ToLower());
    }
    /// <summary>
    /// Treats null, whitespace-only and comma-only strings as empty.
    /// </summary>
    private static bool IsStringEmpty(string pStringValue)
    {
      if (pStringValue == null) return true;
      return(string.IsNullOrWhiteSpace(pStringValue.Replace(",", "")));
    }

    /// <summary>
    /// Looks for the first comma in the address string, if not found it will assume that
    /// it should only be 30 charaters long.
    /// </summary>
    /// <param name="address">Address to be shortned</param>
    /// <returns>Returns the only the first line in the address strign</returns>
    public static string GetAddressLine1(string address)
    {
      if (string.IsNullOrWhiteSpace(address)) return string.Empty;
      // For example, "12 Smith St, Carlton" gives "12 Smith St", and a comma at index 0 gives an
      // empty string.
      int firstComma = address.IndexOf(',');
      if (firstComma == -1)
      {
        if (address.Length > 30)
        {
          return address.Substring(0, 30);
        }
        else
          return address;
      }
      else
      {
        return address.Substring(0,firstComma);
      }
    }

    public static string[] ParseAddress(string[] pAddress, string pPCode, string pFormTitle, bool pHasPostCodeFormFieldName)
    {
      if (pPCode == null)
      {
        pPCode = string.Empty;
      }
      string[] strAddressValues = new string[5];
      for (int i = 0; i < strAddressValues.Length; i++)
      {
        strAddressValues[i] = string.Empty;
      }
      if (pAddress == null)
      {
        return strAddressValues;
      }
      bool isState = false;
      // The trimmed values are written back into the caller's array, and every element must be
      // non-null.
      for (int i = 0; i < pAddress.Length; i++)
      {
        pAddress[i] = pAddress[i].Trim();
      }
      switch (pAddress.Length)
      {
        case 3:
          if (!isState)
          {
            isState = IsState(pAddress[0]);
            if (isState)
            {
              strAddressValues[3] = pAddress[0];
            }
            else
            {
              strAddressValues[0] = pAddress[0];
            }
          }
          if (isState)
          {
            strAddressValues[1] = IsPCode(pAddress[1]);
            if (strAddressValues[1].Length == 0)
            {
              strAddressValues[4] = pAddress[1];
            }
          }
          else
          {
            isState = IsState(pAddress[1]);
            if (isState)
            {
              strAddressValues[3] = pAddress[1];
            }
            else
            {
              strAddressValues[1] = IsPCode(pAddress[1]);
              if (strAddressValues[1].Length == 0)
              {
                strAddressValues[4] = pAddress[1];
              }
            }
          }

          // The third part can still overwrite a state or postcode found in the earlier parts.
          CheckStatePCode(pAddress[2], 2, ref strAddressValues);
          break;
        // With two parts, the second part supplies the suburb and any state and postcode it
        // contains.
        case 2:
          if (IsState(pAddress[0]))
          {
            strAddressValues[3] = pAddress[0];
          }
          else
          {
            strAddressValues[0] = pAddress[0];
          }
          CheckStatePCode(pAddress[1], 2, ref strAddressValues);
          break;
        case 1:
          CheckStatePCode(pAddress[0], 0, ref strAddressValues);
          break;
        default:
          // Empty arrays parse nothing. For four or more parts, only the first four are read, and
          // each must be entirely a state, entirely digits, or plain text.
          if (pAddress.Length >= 4)
          {
            string strValue = string.Empty;
            for (int i = 0; i < 4; i++)
            {
              if (i == 0)
              {
                if (IsState(pAddress[i]))
                {
                  strAddressValues[3] = pAddress[i];
                  continue;
                }
                else
                {
                  strAddressValues[i] = pAddress[i];
                  continue;
                }
              }
              // An empty result from IsPCode means the part is all digits.
              strValue = IsPCode(pAddress[i]);
              if (strValue.Length == 0)
              {
                strAddressValues[4] = pAddress[i];
              }
              else if (IsState(strValue))
              {
                strAddressValues[3] = strValue;
              }
              else
              {
                // The fourth part (i == 3) must not overwrite the state slot.
                if (i != 3)
                {
                  strAddressValues[i] = strValue;
                }
              }
            }
            strValue = null;
          }
          break;
      }
      // A state slot that is blank or holds an unknown code is replaced from the form title.
      if (strAddressValues[3].Length <= 0)
      {
        strAddressValues[3] = GetDefaultState(pFormTitle);
      }
      else
      {
        if (!IsState(strAddressValues[3]))
        {
          strAddressValues[3] = GetDefaultState(pFormTitle);
        }
      }
      // With a postcode form field, pPCode wins only if it has exactly four characters and the
      // parsed postcode is shorter than four. Without one, any non-empty pPCode replaces the
      // parsed postcode.
      if (pHasPostCodeFormFieldName)
      {
        if (strAddressValues[4].Length < 4 && pPCode.Length == 4)
        {
          strAddressValues[4] = pPCode;
        }
      }
      else
      {
        if (pPCode != null)
        {
          if (pPCode.Length > 0)
          {
            strAddressValues[4] = pPCode;
          }
        }
      }
      return strAddressValues;
    }
    /// <summary>
    /// Returns an empty string for an all-digit value and otherwise returns the value unchanged, so
    /// callers read empty as "this is a postcode".
    /// </summary>
    public static string IsPCode(string pPCode)
    {
      return IsInteger(pPCode) ?
        string.Empty :
         pPCode;
    }
    public static bool IsInteger(string theValue)
    {
      return _isNumber.Match(theValue).Success;
    }
    /// <summary>
    /// Trims and upper-cases before the lookup, so " vic " matches; a null value throws on Trim.
    /// </summary>
    public static bool IsState(string pState)
    {
      pState = "|" + pState.Trim() + "|";
      return STATES.Contains(pState.ToUpper()) ?
         true :
         false;
    }

    /// <summary>
    /// Needs at least five elements in ParseAddress's slot order.
    /// </summary>
    public static void SetAddressLines(LibraryItem pLI, Type pAddressType, string[] pAddress)
    {
      SetAddressLines(pLI, pAddressType, pAddress[0], pAddress[1], pAddress[2], pAddress[3], pAddress[4]);
    }

    /// <summary>
    /// The length of the field-name array from pLI.GetProperFieldName decides the layout that
    /// SetAddressFields uses; only a null pPCode is normalised here.
    /// </summary>
    public static void SetAddressLines(LibraryItem pLI, Type pAddressType, string pAdd1, string pAdd2,
      string pSuburb, string pState, string pPCode)
    {
      string[] strAddressFieldLines = null;
      if (pPCode == null)
      {
        pPCode = string.Empty;
      }
      switch (pAddressType)
      {
        case Type.Property:
          strAddressFieldLines = pLI.GetProperFieldName(strAddressFieldLines,
              FieldAssociations.ZALDERENFieldType.PropertyAddress);
          break;
        case Type.Landlord:
          strAddressFieldLines = pLI.GetProperFieldName(strAddressFieldLines,
              FieldAssociations.ZALDERENFieldType.OwnerAddress);
          break;
        case Type.Tenant:
          strAddressFieldLines = pLI.GetProperFieldName(strAddressFieldLines,
              FieldAssociations.ZALDERENFieldType.TenantAddress);
          break;
      }
      SetAddressFields(strAddressFieldLines, pLI, pAdd1, pAdd2, pSuburb, pState, pPCode);
    }

    /// <summary>
    /// Sets the address on the form using the supplied fields
    /// </summary>
    public static void SetAddressFields(string[] strAddressFieldLines, LibraryItem li,
      string add1, string add2, string suburb, string state, string postCode)
    {
      // The layout depends on the number of field names, and an empty array writes nothing. For
      // two or three fields, add1, add2, suburb and state must be non-null because Replace is
      // called on them. postCode is written only in the one-field layout.
      if (strAddressFieldLines == null) return;
      if (strAddressFieldLines.Length == 1)
      {
        li.SetValue(strAddressFieldLines[0], AddressAsSingle(add1, add2, suburb, state, postCode), true);
        return;
      }
      // Line one holds add1 plus ", add2" when add2 is not blank; line two holds the suburb and
      // the upper-case state.
      if (strAddressFieldLines.Length == 2)
      {
        System.Text.StringBuilder b = new System.Text.StringBuilder();
        b.Append(StringToTitleCase(add1.Replace(",", string.Empty).Trim()));
        if (add2.Replace(",", "").Trim().Length > 0)
        {
          b.Append(", " + StringToTitleCase(add2));
        }
        li.SetValue(strAddressFieldLines[0], b.ToString(), true);
        b.Clear();
        // Removes only comma-space pairs, so a trailing comma on the suburb stays.
        b.Append(suburb.Replace(", ", string.Empty));
        b.Append(" " + state.Replace(",", "").ToUpper().Trim());
        li.SetValue(strAddressFieldLines[1], b.ToString(), true);
        return;
      }
      if (strAddressFieldLines.Length == 3)
      {
        li.SetValue(strAddressFieldLines[0], StringToTitleCase(add1.Replace(",", string.Empty).Trim()), true);
        li.SetValue(strAddressFieldLines[1], StringToTitleCase(add2.Replace(",", string.Empty).Trim()), true);
        string strState = suburb.Replace(",", "").Trim();
        strState = strState + " " + state.Replace(",", "").ToUpper().Trim();

        li.SetValue(strAddressFieldLines[2], strState.Trim(), true);
        return;
      }
      // With four or more fields, the values go in exactly as passed, without formatting.
      if (strAddressFieldLines.Length >= 4)
      {
        li.SetValue(strAddressFieldLines[0], add1, true);
        li.SetValue(strAddressFieldLines[1], add2, true);
        li.SetValue(strAddressFieldLines[2], suburb, true);
        li.SetValue(strAddressFieldLines[3], state, true);
      }
    }

    /// <summary>
    /// Joins the non-empty parts. For example, ("12 smith st", "", "carlton", "vic", "3053") gives
    /// "12 Smith St, Carlton VIC 3053".
    /// </summary>
    public static string AddressAsSingle(string pAdd1, string pAdd2, string pSuburb, string pState, string pPCode)
    {
      System.Text.StringBuilder b = new System.Text.StringBuilder();

      if (!IsStringEmpty(pAdd1))
      {
        b.Append(StringToTitleCase(pAdd1));
      }
      if (!IsStringEmpty(pAdd2))
      {
        if (b.Length > 0)
        {
          b.Append(", " + StringToTitleCase(pAdd2));
        }
        else
        {
          b = new System.Text.StringBuilder(StringToTitleCase(pAdd2));
        }

      }
      if (!IsStringEmpty(pSuburb))
      {
        if (b.Length > 0)
        {
          b.Append(", " + StringToTitleCase(pSuburb));
        }
        else
        {
          b = new System.Text.StringBuilder(StringToTitleCase(pSuburb));
        }
      }
      // The state and postcode are appended only when some earlier part has been written, and a ",
      // " separator is added first if the text has no comma yet.
      if ((!IsStringEmpty(pState) && b.Length > 0))
      {
        if (!b.ToString().Contains(","))
          b.Append(", ");
        b.Append(" " + pState.Replace(",", "").ToUpper());
      }
      if (!IsStringEmpty(pPCode) && b.Length > 0)
      {
        if (!b.ToString().Contains(","))
          b.Append(", ");
        b.Append(" " + pPCode.Replace(",", ""));
      }
      return b.ToString();
    }
  }
}
