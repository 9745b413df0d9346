/*
 * Holds shared application state: the server and remoting address, connection strings, the
 * logged-in user's data and the configuration objects. The constructor settles the remoting URL
 * from deployment info, then builds CfgSystem and copies its connection strings. Load builds six
 * configs every time, but builds the per-user configs only when usersData is already set, so it
 * must run after login for those to exist.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Mivotix
{
    public class GlobalInfo
    {
        #region DataBag

        public bool IsCDViewer = false;
		public System.Collections.Hashtable netargs;

		public string ServerName = "localhost";
		public string UseRemoting = "http://localhost/RemoteObject";

		public int AnnotationType = 1;

		public string DefaultLoginID = "pacs";

		/// <summary>
		/// Filled from cfgSystem in the constructor; CfgFinderGui and DllLoader pass it to every
		/// RemoteClient they create.
		/// </summary>
		public string[] SqlConnect;

		public Mivotix.Data.Table.UsersData usersData;
		public Mivotix.Data.Table.GroupsData[] groupsData;

		public bool ForceUseRemoting = false;

        #endregion

        // ClientOpt client options
        public CfgSystem cfgSystem;
		public CfgClientOpt cfgClientOpt;
		public CfgClientGui cfgClientGui;
		public CfgFinderGui cfgFinderGui;
		public CfgFinderOpt cfgFinderOpt;
		public CfgSearchGui cfgSearchGui;
		public CfgSearchOpt cfgSearchOpt;
		public CfgReportGui cfgReportGui;
		public CfgReportOpt cfgReportOpt;
		public CfgExpression cfgExpression;
		public CfgStorage cfgStorage;
		public CfgService cfgService;
		public CfgQRSCU cfgQRSCU;
		public CfgStoreSCP cfgStoreSCP;
		public CfgMonitor cfgMonitor;
		public CfgPrinter cfgPrinter;
		public MivotixCursor mivotixCursor;

        public GlobalInfo()
        {
			// System.Deployment is empty under Mono: a missing type ends in the not-deployed branch.
			try
			{
				CheckDeployment();
			}
			catch (TypeLoadException)
			{
				UseRemoting = null;
			}

			if (ForceUseRemoting)
			{
				string ProcessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

				//내PC의 Debug통해서는 Remoting을 사용하지 않음.
				if (ProcessName.Equals("ExClient"))
				{
					ServerName = "localhost";
					UseRemoting = "http://localhost/RemoteObject";
				}
			}

			// This must follow the remoting decision above, because CfgSystem is handed this
			// instance with UseRemoting and ServerName already settled.
			cfgSystem = new CfgSystem(this);
			
			// SqlConnect, CfgGeneral.xml 이 로드되었다.
			SqlConnect = cfgSystem.SqlConnect;

			mivotixCursor = new MivotixCursor();
        }

		/// <summary>
		/// NoInlining keeps the System.Deployment references in their own method. A
		/// TypeLoadException from a type that cannot be loaded is then raised at the call inside
		/// the constructor's try, where it is caught, rather than when the constructor itself is
		/// prepared.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CheckDeployment()
		{
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
				try
				{
					string url = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.ActivationUri.AbsoluteUri;                   
					ServerName = GetHostFromURL(url);
					UseRemoting = UseRemoting.Replace("localhost", ServerName);
				}
				catch
				{
					UseRemoting = null;
				}
            }
            else
            {
                UseRemoting = null;
            }
		}

		public void Load()
		{
			cfgStorage = new CfgStorage(this);
			cfgService = new CfgService(this);
			cfgQRSCU = new CfgQRSCU(this);
			cfgStoreSCP = new CfgStoreSCP(this);
			cfgMonitor = new CfgMonitor(this);
			cfgPrinter = new CfgPrinter(this);

			// login completed
			if(usersData != null)
			{
				cfgClientGui = new CfgClientGui(this);
				cfgClientOpt = new CfgClientOpt(this);
				cfgSearchGui = new CfgSearchGui(this);
				cfgSearchOpt = new CfgSearchOpt(this);
				cfgFinderGui = new CfgFinderGui(this);
				cfgFinderOpt = new CfgFinderOpt(this);
				cfgReportGui = new CfgReportGui(this);
				cfgReportOpt = new CfgReportOpt(this);
				cfgExpression = new CfgExpression(this);
			}
		}

		public string GetHostFromURL(string url)
		{
			string http = url.StartsWith("https://") ? "https://" : "http://";
			int pos = url.IndexOf(http);
			if (pos != 0)
			{
				return "";
			}

			url = url.Substring(http.Length);
			pos = url.IndexOf("/");
			if (pos < 0)
			{
				return url;
			}
			url = url.Substring(0, pos);

			return url;
		}
    }
}
