/*
 * Holds one name pair for EventResult: a generic name and the form field it maps to, both
 * defaulting to empty strings when not given.
 */
namespace MiraTix.Manager
{
  public class EVRHeader
  {
    private string _GenericName;
    private string _FormFieldName;

    public EVRHeader()
    {
      _GenericName = string.Empty;
      _FormFieldName = string.Empty;
    }

    public EVRHeader(string pGenericName)
    {
      _GenericName = pGenericName;
      _FormFieldName = string.Empty;
    }

    public EVRHeader(string pGenericName, string pFormFieldName)
    {
      _GenericName = pGenericName;
      _FormFieldName = pFormFieldName;
    }

    public string GenericName
    {
      get { return _GenericName; }
      set { _GenericName = value; }
    }

    public string FormFieldName
    {
      get { return _FormFieldName; }
      set { _FormFieldName = value; }
    }
  }
}
