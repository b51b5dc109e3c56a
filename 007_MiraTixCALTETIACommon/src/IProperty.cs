/*
 * Contract for a property record: address, name, report type, date, two file paths, finalised flag
 * and read-only file name.
 */
namespace MiraTix.CALTETIA.Common
{
	#region Public Properties Interface API.

	public interface IProperty
	{
		string Address { get; set; }
		string Name { get; set; }
		string ReportType { get; set; }
		string Date { get; set; }
		string FilePath { get; set; }
		string LocalPCFilePath { get; set; }
		bool IsFinalised { get; set; }
		string FileName { get;}
	}

	#endregion
}
