namespace BraroLin.IxbeNia.GalroNix.OLE
{
	/// <summary>
	/// Result of every TSD method. It crosses the TCP link as one byte (the last field of each
	/// reply), so the terminal side uses the same numbers. OK, SUCCESS and NoError are one value.
	/// </summary>
	public enum ErrorCode
	{
		OK = 0,
		SUCCESS = OK,
		NoError = OK,
		NotInitialized = 1,
		RAPIError = 2,
		MethodParamError = 3,
		MethodCallError = 4,
		NoDbRead = 5,
		InternalError = 6,
		DiscError = 7
	}
}
