/*
 * A Windows Forms tool that registers or unregisters the maintenance system's components. At load
 * it shows a modal dialog and then displays the install folder. The install and uninstall buttons
 * call the service helper with a service name and two file names, show a message and close the
 * form. Other handlers read assembly names, regenerate native images through the ngen helper, or
 * change a service's start type. Static advapi32 wrappers query or change a service's
 * configuration; each opens the service control manager, then the service, and closes the handles
 * in reverse order.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Runtime.InteropServices; 
using System.ServiceProcess;

namespace Maintenance
{
	/// <summary>
	/// Form1 の概要説明
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		//service start type
		[StructLayout(LayoutKind.Sequential)]
		public class QUERY_SERVICE_CONFIG
		{
			/// <summary>
			/// Sequential layout with the fields in this order lets Marshal.PtrToStructure copy the
			/// native configuration buffer field by field, so the order must not change; the string
			/// fields are read as pointers to wide-character strings.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public uint dwServiceType;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwStartType;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwErrorControl;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpBinaryPathName;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpLoadOrderGroup;
			[MarshalAs(UnmanagedType.U4)]
			public uint dwTagID;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpDependencies;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpServiceStartName;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpDisplayName;
		}

		// Service Auto start
		public const int SERVICE_AUTO_START = 0x00000002;
		/// <summary>
		/// These start-type values are matched in ServiceStatus2ToString; the disabled type is
		/// matched there as the literal 4.
		/// </summary>
		public const int SERVICE_DEMAND_START = 0x00000003;

		//Const
		private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
		/// <summary>
		/// Access rights requested when opening a service: QueryServiceConfig needs
		/// SERVICE_QUERY_CONFIG, and ChangeServiceConfig needs SERVICE_CHANGE_CONFIG.
		/// </summary>
		private const uint SERVICE_QUERY_CONFIG = 0x00000001; 
		private const uint SERVICE_CHANGE_CONFIG = 0x00000002; 
		/// <summary>
		/// Passed for the service type and error control so that ChangeServiceConfig leaves them as
		/// they are.
		/// </summary>
		private const uint SERVICE_NO_CHANGE = 0xffffffff;

		/// <summary>
		/// Shared by button1_Click and search_sql_Click; it keeps an assembly-name list that
		/// button1_Click clears and refills.
		/// </summary>
		private Install.ngen inst = new Install.ngen();
		private System.Windows.Forms.Button service_install;
		private System.Windows.Forms.Button service_uninstall;
		/// <summary>
		/// Binding source whose List is replaced as a whole, so bound controls see the change only
		/// after a CurrencyManager refresh.
		/// </summary>
		private tblAsmInfo an_list;
		private System.Data.SqlClient.SqlConnection sqlConnection1;
		private System.Data.SqlClient.SqlDataAdapter daTGSysInfo;
		private System.Data.SqlClient.SqlCommand sqlDeleteCommand1;
		private System.Data.SqlClient.SqlCommand sqlInsertCommand1;
		private System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		private System.Data.SqlClient.SqlCommand sqlUpdateCommand1;
		private string SQL_Folder="";
		private dsTGSysInfo dsTGSysInfo;
		private System.Windows.Forms.Label target;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;

		[System.Runtime.InteropServices.DllImport("advapi32.dll")] 
		public static extern int CloseServiceHandle(IntPtr hSCObject);

		[System.Runtime.InteropServices.DllImport("kernel32")] 
		public static extern int GetLastError();

		/// <summary>
		/// Fills a buffer the caller allocates; pcbBytesNeeded reports the size required.
		/// SetLastError lets Marshal.GetLastWin32Error read the failure code.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)] 
		public static extern bool QueryServiceConfig(IntPtr hService, IntPtr intPtrQueryConfig, uint cbBufSize, out uint pcbBytesNeeded); 

		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)] 
		public static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess); 

		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)] 
		public static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess); 

		/// <summary>
		/// A null string argument leaves that setting unchanged, so callers pass only the values
		/// they mean to change.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)] 
		public static extern bool ChangeServiceConfig(IntPtr hService, uint nServiceType, uint nStartType, uint nErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword, string lpDisplayName);


		public Form1()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.service_install = new System.Windows.Forms.Button();
			this.service_uninstall = new System.Windows.Forms.Button();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.daTGSysInfo = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlDeleteCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlInsertCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlUpdateCommand1 = new System.Data.SqlClient.SqlCommand();
			this.target = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.dsTGSysInfo = new dsTGSysInfo();
			this.an_list = new tblAsmInfo();
			((System.ComponentModel.ISupportInitialize)(this.dsTGSysInfo)).BeginInit();
			this.SuspendLayout();
			// 
			// service_install
			// 
			this.service_install.Location = new System.Drawing.Point(216, 64);
			this.service_install.Name = "service_install";
			this.service_install.Size = new System.Drawing.Size(88, 32);
			this.service_install.TabIndex = 2;
			this.service_install.Text = "登録";
			this.service_install.Click += new System.EventHandler(this.service_install_Click);
			// 
			// service_uninstall
			// 
			this.service_uninstall.Location = new System.Drawing.Point(328, 64);
			this.service_uninstall.Name = "service_uninstall";
			this.service_uninstall.Size = new System.Drawing.Size(88, 32);
			this.service_uninstall.TabIndex = 3;
			this.service_uninstall.Text = "解除";
			this.service_uninstall.Click += new System.EventHandler(this.service_uninstall_Click);
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = "data source=(local)\\TALSAREL;integrated security=SSPI;persist security info=False" +
				";workstation id=GALVARA-DELL;packet size=4096";
			this.sqlConnection1.FireInfoMessageEventOnUserErrors = false;
			// 
			// daTGSysInfo
			// 
			this.daTGSysInfo.DeleteCommand = this.sqlDeleteCommand1;
			this.daTGSysInfo.InsertCommand = this.sqlInsertCommand1;
			this.daTGSysInfo.SelectCommand = this.sqlSelectCommand1;
			this.daTGSysInfo.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								  new System.Data.Common.DataTableMapping("Table", "TGSysInfo", new System.Data.Common.DataColumnMapping[] {
																																																																new System.Data.Common.DataColumnMapping("softtype", "softtype"),
																																																																new System.Data.Common.DataColumnMapping("typecode", "typecode"),
																																																																new System.Data.Common.DataColumnMapping("customer", "customer"),
																																																																new System.Data.Common.DataColumnMapping("carmaster", "carmaster"),
																																																																new System.Data.Common.DataColumnMapping("optioncar", "optioncar"),
																																																																new System.Data.Common.DataColumnMapping("optionshaken", "optionshaken"),
																																																																new System.Data.Common.DataColumnMapping("optionbugyou", "optionbugyou"),
																																																																new System.Data.Common.DataColumnMapping("networktype", "networktype"),
																																																																new System.Data.Common.DataColumnMapping("kyoten", "kyoten")})});
			this.daTGSysInfo.UpdateCommand = this.sqlUpdateCommand1;
			// 
			// sqlDeleteCommand1
			// 
			this.sqlDeleteCommand1.CommandText = "DELETE FROM TGSysInfo WHERE (softtype = @Original_softtype)";
			this.sqlDeleteCommand1.Connection = this.sqlConnection1;
			this.sqlDeleteCommand1.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																									 new System.Data.SqlClient.SqlParameter("@Original_softtype", System.Data.SqlDbType.VarChar, 12, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "softtype", System.Data.DataRowVersion.Original, null)});
			// 
			// sqlInsertCommand1
			// 
			this.sqlInsertCommand1.CommandText = resources.GetString("sqlInsertCommand1.CommandText");
			this.sqlInsertCommand1.Connection = this.sqlConnection1;
			this.sqlInsertCommand1.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																									 new System.Data.SqlClient.SqlParameter("@softtype", System.Data.SqlDbType.VarChar, 12, "softtype"),
																									 new System.Data.SqlClient.SqlParameter("@typecode", System.Data.SqlDbType.TinyInt, 1, "typecode"),
																									 new System.Data.SqlClient.SqlParameter("@customer", System.Data.SqlDbType.Int, 4, "customer"),
																									 new System.Data.SqlClient.SqlParameter("@carmaster", System.Data.SqlDbType.Int, 4, "carmaster"),
																									 new System.Data.SqlClient.SqlParameter("@optioncar", System.Data.SqlDbType.TinyInt, 1, "optioncar"),
																									 new System.Data.SqlClient.SqlParameter("@optionshaken", System.Data.SqlDbType.TinyInt, 1, "optionshaken"),
																									 new System.Data.SqlClient.SqlParameter("@optionbugyou", System.Data.SqlDbType.TinyInt, 1, "optionbugyou"),
																									 new System.Data.SqlClient.SqlParameter("@networktype", System.Data.SqlDbType.TinyInt, 1, "networktype"),
																									 new System.Data.SqlClient.SqlParameter("@kyoten", System.Data.SqlDbType.Int, 4, "kyoten")});
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "SELECT softtype, typecode, customer, carmaster, optioncar, optionshaken, optionbug" +
				"you, networktype, kyoten FROM TGSysInfo";
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			// 
			// sqlUpdateCommand1
			// 
			this.sqlUpdateCommand1.CommandText = resources.GetString("sqlUpdateCommand1.CommandText");
			this.sqlUpdateCommand1.Connection = this.sqlConnection1;
			this.sqlUpdateCommand1.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																									 new System.Data.SqlClient.SqlParameter("@softtype", System.Data.SqlDbType.VarChar, 12, "softtype"),
																									 new System.Data.SqlClient.SqlParameter("@typecode", System.Data.SqlDbType.TinyInt, 1, "typecode"),
																									 new System.Data.SqlClient.SqlParameter("@customer", System.Data.SqlDbType.Int, 4, "customer"),
																									 new System.Data.SqlClient.SqlParameter("@carmaster", System.Data.SqlDbType.Int, 4, "carmaster"),
																									 new System.Data.SqlClient.SqlParameter("@optioncar", System.Data.SqlDbType.TinyInt, 1, "optioncar"),
																									 new System.Data.SqlClient.SqlParameter("@optionshaken", System.Data.SqlDbType.TinyInt, 1, "optionshaken"),
																									 new System.Data.SqlClient.SqlParameter("@optionbugyou", System.Data.SqlDbType.TinyInt, 1, "optionbugyou"),
																									 new System.Data.SqlClient.SqlParameter("@networktype", System.Data.SqlDbType.TinyInt, 1, "networktype"),
																									 new System.Data.SqlClient.SqlParameter("@kyoten", System.Data.SqlDbType.Int, 4, "kyoten"),
																									 new System.Data.SqlClient.SqlParameter("@Original_softtype", System.Data.SqlDbType.VarChar, 12, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "softtype", System.Data.DataRowVersion.Original, null)});
			// 
			// target
			// 
			this.target.Location = new System.Drawing.Point(8, 32);
			this.target.Name = "target";
			this.target.Size = new System.Drawing.Size(408, 24);
			this.target.TabIndex = 2;
			this.target.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(347, 20);
			this.label1.TabIndex = 4;
			this.label1.Text = "整備システムのコンポーネントを登録または解除します。";
			// 
			// dsTGSysInfo
			// 
			this.dsTGSysInfo.DataSetName = "dsTGSysInfo";
			this.dsTGSysInfo.Locale = new System.Globalization.CultureInfo("ja-JP");
			this.dsTGSysInfo.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
			// 
			// an_list
			// 
			this.an_list.List = null;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(7, 20);
			this.ClientSize = new System.Drawing.Size(436, 102);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.service_install);
			this.Controls.Add(this.target);
			this.Controls.Add(this.service_uninstall);
			this.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Name = "Form1";
			this.Text = "整備システム　コンポーネント登録ツール";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Shown += new System.EventHandler(this.Form1_Shown);
			((System.ComponentModel.ISupportInitialize)(this.dsTGSysInfo)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Switches the current directory to the application path while the two executables are
		/// read, then restores the previous directory. The name list is cleared first, so only
		/// these two assemblies are listed.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			//インストール先フォルダを取得
			string current = System.IO.Directory.GetCurrentDirectory();
			System.IO.Directory.SetCurrentDirectory(BELLERO.Common.Comm.AppPath());
			string target = BELLERO.Common.Comm.AppPath();
			inst.ClearAssemblyNameList();
			inst.AssemblyInfo(target+@"\SeibiTalsarel.exe");
			inst.AssemblyInfo(target+@"\BELLERO.Service.exe");

			// Assigning List raises no change notification, so the refresh below makes bound
			// controls read the new list again.
			an_list.List = inst.GetAssemblyNameList();
			//バインド状態の更新
			((CurrencyManager)this.BindingContext[an_list]).Refresh();
			
			System.IO.Directory.SetCurrentDirectory(current);
		}

		/// <summary>
		/// Only the top level of the application folder is scanned. Lowercasing the extension means
		/// ".DLL" and ".dll" are handled alike.
		/// </summary>
		private void search_sql_Click(object sender, System.EventArgs e)
		{
			//インストール先フォルダを取得
			string dir = BELLERO.Common.Comm.AppPath();

			//ngenを実行する
			string[] sCurPath = System.IO.Directory.GetFiles( dir );
			foreach ( string sFile in  sCurPath )
			{
				string ext = System.IO.Path.GetExtension(sFile);
				switch (ext.ToLower())
				{
					case ".exe":
					case ".dll":
						if (inst.AssemblyCheck(sFile))
						{
							// The existing native image is removed before a new one is generated
							// for the same file.
							inst.delete_ngen(sFile);
							// The refresh and Update run on the UI thread after each file, so the
							// window repaints during a long loop.
							inst.run_ngen(sFile);

							//バインド状態の更新
							((CurrencyManager)this.BindingContext[an_list]).Refresh();

							//再表示
							this.Update();
						}
						break;
				}
			}
		}

		private void service_install_Click(object sender, System.EventArgs e)
		{
			// Update repaints the label at once, so the wait message appears before the blocking
			// install call starts.
			label1.Text = "コンポーネントを登録しています。しばらくお待ちください。";
			label1.Update();
			service.Install("SeibiTalsarel", "BELLERO.Service.exe", "BELLERO.Server.dll");
			MessageBox.Show("整備システムのコンポーネントを登録しました。");
			// The form closes as soon as the message box is dismissed.
			this.Close();
		}

		private void service_uninstall_Click(object sender, System.EventArgs e)
		{
			// As with install, the label is repainted before the blocking uninstall call.
			label1.Text = "コンポーネントの登録解除しています。しばらくお待ちください。";
			label1.Update();
			service.UnInstall("SeibiTalsarel", "BELLERO.Service.exe", "BELLERO.Server.dll");
			MessageBox.Show("整備システムのコンポーネントを登録解除しました。");
			this.Close();
		}

		/// <summary>
		/// Maps a ServiceControllerStatus to Japanese display text; a value not listed returns an
		/// empty string.
		/// </summary>
		private string ServiceStatusToString(ServiceControllerStatus stat)
		{
			string statStr = "";
			switch (stat)
			{
				case ServiceControllerStatus.ContinuePending:
					statStr = "再開中";
					break;
				case ServiceControllerStatus.Paused:
					statStr = "一時停止";
					break;
				case ServiceControllerStatus.PausePending:
					statStr = "一時停止しています";
					break;
				case ServiceControllerStatus.Running:
					statStr = "開始";
					break;
				case ServiceControllerStatus.StartPending:
					statStr = "開始しています";
					break;
				case ServiceControllerStatus.Stopped:
					statStr = "停止";
					break;
				case ServiceControllerStatus.StopPending:
					statStr = "停止しています";
					break;
			}

			return statStr;
		}

		/// <summary>
		/// Maps a Win32 start type to display text. 2 and 3 use the named constants, 4 is disabled,
		/// and any other value is unknown; for example, the 0 that GetServiceStartType returns on
		/// failure gives "不明".
		/// </summary>
		private string ServiceStatus2ToString(uint stat)
		{
			string statStr = "";
			switch (stat)
			{
				case SERVICE_AUTO_START :
					statStr = "自動";
					break;
				case SERVICE_DEMAND_START:
					statStr = "手動";
					break;
				case 4:
					statStr = "無効";
					break;
				default:
					statStr = "不明";
					break;
			}

			return statStr;
		}

		/// <summary>
		/// The modal Form2 is shown before AppPath is read, so the label shows the path as it
		/// stands after the dialog closes.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			//バージョンラベルの追加
			this.Text = this.Text + "  Version " + Application.ProductVersion;

			//インストール先フォルダを表示
			Form2 dlg = new Form2();
			dlg.ShowDialog();
			target.Text = BELLERO.Common.Comm.AppPath();

		}

		//スタートアップの種類の変更
		private void SetServiceStartType( string ServiceName, uint StartType)
		{
			IntPtr hSCManager = IntPtr.Zero; 
			IntPtr hService = IntPtr.Zero; 

			// Get a handle to the SCM database. 
			hSCManager = OpenSCManager( null, null, SC_MANAGER_ALL_ACCESS ); 
			// Opening either handle can fail and return zero; each step runs only when the handle
			// before it is valid.
			if ( hSCManager != IntPtr.Zero )
			{
		
				hService = OpenService( hSCManager, ServiceName, SERVICE_CHANGE_CONFIG ); 
			
				if( hService != IntPtr.Zero )
				{
					// Only the start type changes; SERVICE_NO_CHANGE and the null arguments keep
					// the service type, error control, path, account and names.
					bool result = ChangeServiceConfig(hService, 
						SERVICE_NO_CHANGE, StartType,
						SERVICE_NO_CHANGE, 
						null, null, IntPtr.Zero, null, null, null, null);

					if (result == false )
					{
						// The error code must be read right after the failed call, before any
						// other Win32 call can overwrite it.
						int err = Marshal.GetLastWin32Error();
						MessageBox.Show(new Win32Exception(err).Message);
					}

					// The service handle is closed before the manager handle it was opened from.
					CloseServiceHandle(hService); 
				}
			
				CloseServiceHandle(hSCManager); 
			}
		}

		//スタートアップの種類の取得
		private UInt32 GetServiceStartType( string ServiceName)
		{
			IntPtr hSCManager = IntPtr.Zero; 
			IntPtr hService = IntPtr.Zero; 

			// Get a handle to the SCM database. 
			hSCManager = OpenSCManager( null, null, SC_MANAGER_ALL_ACCESS ); 

			if ( hSCManager != IntPtr.Zero )
			{
		
				hService = OpenService( hSCManager, ServiceName, SERVICE_QUERY_CONFIG ); 

				if( hService != IntPtr.Zero )
				{
					IntPtr QueryServiceConfigResultPointer;           

					UInt32 BytesNeeded = 0;      
					// A fixed 4096-byte buffer receives the configuration together with the
					// strings it points to.
					UInt32 QueryServiceConfigResultLength = 4096;           

					QueryServiceConfigResultPointer = Marshal.AllocHGlobal((int)QueryServiceConfigResultLength);

					// Retrieve the configuration information for the service. 
					QueryServiceConfig(hService, QueryServiceConfigResultPointer, (uint)QueryServiceConfigResultLength, out BytesNeeded);

					QUERY_SERVICE_CONFIG qsc = new QUERY_SERVICE_CONFIG();
					// The structure and its strings are copied out before FreeHGlobal releases the
					// buffer, so these two lines must stay in this order.
					Marshal.PtrToStructure(QueryServiceConfigResultPointer, qsc);
					Marshal.FreeHGlobal(QueryServiceConfigResultPointer);
					CloseServiceHandle(hService);
					CloseServiceHandle(hSCManager);
					return qsc.dwStartType;

				}
				CloseServiceHandle(hSCManager);
			}

			// Returns 0 when the manager or the service cannot be opened.
			return 0;
		}

		/// <summary>
		/// Uses the same open, query, copy and close sequence as GetServiceStartType, but returns
		/// the service's binary path, or an empty string when either handle cannot be opened.
		/// </summary>
		public static string GetServicePath(string ServiceName)
		{
			IntPtr hSCManager = IntPtr.Zero; 
			IntPtr hService = IntPtr.Zero; 

			// Get a handle to the SCM database. 
			hSCManager = OpenSCManager( null, null, SC_MANAGER_ALL_ACCESS ); 

			if ( hSCManager != IntPtr.Zero )
			{
		
				hService = OpenService( hSCManager, ServiceName, SERVICE_QUERY_CONFIG ); 

				if( hService != IntPtr.Zero )
				{
					IntPtr QueryServiceConfigResultPointer;           

					UInt32 BytesNeeded = 0;      
					UInt32 QueryServiceConfigResultLength = 4096;           

					QueryServiceConfigResultPointer = Marshal.AllocHGlobal((int)QueryServiceConfigResultLength);

					// Retrieve the configuration information for the service. 
					QueryServiceConfig(hService, QueryServiceConfigResultPointer, (uint)QueryServiceConfigResultLength, out BytesNeeded);

					QUERY_SERVICE_CONFIG qsc = new QUERY_SERVICE_CONFIG();
					Marshal.PtrToStructure(QueryServiceConfigResultPointer, qsc);
					Marshal.FreeHGlobal(QueryServiceConfigResultPointer);
					CloseServiceHandle(hService);
					CloseServiceHandle(hSCManager);
					return qsc.lpBinaryPathName;
				}
				CloseServiceHandle(hSCManager);
			}

			return "";
		}

		/// <summary>
		/// Sets the ComSysApp service to start automatically; any failure is reported in a message
		/// box inside SetServiceStartType.
		/// </summary>
		private void A_ComSysApp_Click(object sender, System.EventArgs e)
		{
			SetServiceStartType("ComSysApp", SERVICE_AUTO_START);
		}

		private void Form1_Shown(object sender, System.EventArgs e)
		{
			
		}
	}
}
