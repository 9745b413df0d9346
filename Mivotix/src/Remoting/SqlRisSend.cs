/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace Mivotix.Remoting
{
	class SqlRisSend
	{
		public SqlRisSend()
		{
		}
	}
}
