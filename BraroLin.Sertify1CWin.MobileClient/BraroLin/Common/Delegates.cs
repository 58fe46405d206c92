/*
 * Declares two parameterless void delegate types, one internal and one public.
 */
namespace BraroLin.Common
{
	internal delegate void AsyncWorkerDelegate();
	public delegate void MeasuredMethodDelegate();
}
