namespace Mivotix
{
	/// <summary>
	/// GlobalInfo.Load で作られる設定。読まれるメンバーはない
	/// </summary>
	public class CfgService
	{
		public CfgService(GlobalInfo globalInfo)
		{
		}
	}
}
