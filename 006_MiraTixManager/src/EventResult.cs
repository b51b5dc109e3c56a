/*
 * Keeps a file path and a list of EVRHeader pairs, stored as one line of the form
 * path[name<field>|name<field>]. LoadInfo parses that line, SaveInfo rebuilds it, and
 * CompareEventResults merges another instance into this one and reports whether anything differed.
 */
using System;
namespace MiraTix.Manager
{
  using System.Collections.Generic;

  public class EventResult
  {
    private string m_EVRFilePath;
    private List<EVRHeader> m_Headers;

    public EventResult()
    {
      m_EVRFilePath = string.Empty;
      m_Headers = new List<EVRHeader>();
    }

    public string EVRFullFilePath
    {
      get
      {
        return m_EVRFilePath;
      }
    }

    public List<EVRHeader> Headers
    {
      get
      {
        return m_Headers;
      }
    }

    /// <summary>
    /// Replaces the path but appends headers to any already held. For example,
    /// "a.evr[Tenant&lt;TenantName&gt;|Owner&lt;OwnerName&gt;]" gives path "a.evr" and two headers.
    /// Any exception is swallowed, which keeps whatever was parsed before it.
    /// </summary>
    public void LoadInfo(string pInfoasSingleline)
    {
      if (string.IsNullOrWhiteSpace(pInfoasSingleline))
      {
        return;
      }

      try
      {
        pInfoasSingleline = pInfoasSingleline.Trim();
        int intIndex = pInfoasSingleline.IndexOf("[");



        if (intIndex == -1)
        {
          m_EVRFilePath = pInfoasSingleline;
          return;
        }
        m_EVRFilePath = pInfoasSingleline.Substring(0, intIndex);
        pInfoasSingleline = pInfoasSingleline.Substring(intIndex);
        pInfoasSingleline = pInfoasSingleline.Replace("[", string.Empty);
        pInfoasSingleline = pInfoasSingleline.Replace("]", string.Empty);
        // Empty entries from doubled pipes are dropped, and entries without '<' are skipped.
        string[] strA = pInfoasSingleline.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string strValue in strA)
        {
          string[] strInfo = strValue.Split('<');
          if (strInfo.Length >= 2)
          {
            EVRHeader thisHeader = new EVRHeader(strInfo[0], strInfo[1].Replace(">", string.Empty));
            m_Headers.Add(thisHeader);
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Returns empty, ignoring headers, when the path is blank; with no headers the result is
    /// "path[]". Names containing [, ], &lt;, &gt; or | do not survive a round trip through
    /// LoadInfo.
    /// </summary>
    public string SaveInfo()
    {
      string strResults = string.Empty;
      if (string.IsNullOrWhiteSpace(m_EVRFilePath))
      {
        return strResults;
      }

      strResults += m_EVRFilePath;
      strResults += "[";

      foreach (EVRHeader value in m_Headers)
      {
        strResults = strResults + value.GenericName + "<" + value.FormFieldName + ">|";
      }
      if (strResults.EndsWith("|"))
      {
        strResults = strResults.Remove(strResults.Length - 1);
      }
      strResults += "]";
      return strResults;
    }

    /// <summary>
    /// Blank generic names are ignored, and duplicates are not checked.
    /// </summary>
    public void AddHeader(string pGenericName, string pFormName)
    {
      if (string.IsNullOrWhiteSpace(pGenericName))
      {
        return;
      }

      m_Headers.Add(new EVRHeader(pGenericName, pFormName));
    }

    public bool CompareEventResults(EventResult pEVR, bool pAddMissingHeaders)
    {
      return Compare(pEVR, pAddMissingHeaders);
    }

    /// <summary>
    /// Takes the other path if it is non-empty, then matches headers by generic name, ignoring
    /// case. Without pAddMissingHeaders, the first missing header or differing field name stops the
    /// scan. With it, missing headers are added as the same objects, and differing field names are
    /// reported but left unchanged. Any exception, including a null pEVR, returns false even if the
    /// path was already replaced.
    /// </summary>
    private bool Compare(EventResult pEVR, bool pAddMissingHeaders)
    {
      bool hasChanged = false;
      try
      {
        if (pEVR.EVRFullFilePath.Length > 0)
        {
          if (m_EVRFilePath != pEVR.EVRFullFilePath)
          {
            m_EVRFilePath = pEVR.EVRFullFilePath;
            hasChanged = true;
          }
        }
        foreach (EVRHeader Header in pEVR.Headers)
        {
          int intIndex = m_Headers.FindIndex(delegate (EVRHeader eHeader)
          {
            return eHeader.GenericName.ToLower() == Header.GenericName.ToLower();
          });

          if (intIndex == -1)
          {
            hasChanged = true;
            if (pAddMissingHeaders)
            {
              m_Headers.Add(Header);
            }
            else
              break;
          }
          else
          {
            EVRHeader ehdr = m_Headers[intIndex];
            if (ehdr.FormFieldName.ToLower() != Header.FormFieldName.ToLower())
            {
              hasChanged = true;
              if (!pAddMissingHeaders)
              {
                break;
              }
            }
          }
        }
      }
      catch
      {
        hasChanged = false;
      }
      return hasChanged;
    }
  }
}
