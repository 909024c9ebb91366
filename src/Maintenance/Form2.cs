/*
 * Lets the user choose which of several installed copies of the maintenance system on this machine
 * becomes the application path. On load it reads numbered values from a setup key under HKLM and
 * keeps only the folders that hold either of two executables. It then binds those folders to a
 * read-only, one-column grid. With no folder found the form closes, and with exactly one it calls
 * Comm.SetAppPath and closes without asking. With several, the OK button passes the grid's current
 * row to Comm.SetAppPath.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using BELLERO.Common;
using Microsoft.Win32;
using System.IO;

namespace Maintenance
{
	/// <summary>
	/// Summary description for Form2.
	/// </summary>
	public class Form2 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.DataGrid dataGrid1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;
        /// <summary>
        /// Grid data source whose List is replaced by GetTalsarelPaths; the table style maps
        /// "tblTalsarelInfo" and the single column maps each row's "Path".
        /// </summary>
        private tblTalsarelInfo talsarel_list;
        private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form2()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.dataGrid1 = new System.Windows.Forms.DataGrid();
            this.talsarel_list = new tblTalsarelInfo();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(8, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(408, 18);
            this.label1.TabIndex = 5;
            this.label1.Text = "対象とする環境を選択してください。";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("メイリオ", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label2.Location = new System.Drawing.Point(8, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(408, 18);
            this.label2.TabIndex = 5;
            this.label2.Text = "このコンピュータに複数の整備システムが見つかりました。";
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(498, 216);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "OK";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // dataGrid1
            // 
            this.dataGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGrid1.CaptionVisible = false;
            this.dataGrid1.DataMember = "";
            this.dataGrid1.DataSource = this.talsarel_list;
            this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGrid1.Location = new System.Drawing.Point(8, 54);
            this.dataGrid1.Name = "dataGrid1";
            this.dataGrid1.RowHeadersVisible = false;
            this.dataGrid1.Size = new System.Drawing.Size(570, 156);
            this.dataGrid1.TabIndex = 4;
            this.dataGrid1.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
            this.dataGridTableStyle1});
            // 
            // talsarel_list
            // 
            this.talsarel_list.List = null;
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.DataGrid = this.dataGrid1;
            this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridTextBoxColumn1});
            this.dataGridTableStyle1.HeaderFont = new System.Drawing.Font("メイリオ", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridTableStyle1.MappingName = "tblTalsarelInfo";
            this.dataGridTableStyle1.ReadOnly = true;
            this.dataGridTableStyle1.RowHeadersVisible = false;
            // 
            // dataGridTextBoxColumn1
            // 
            this.dataGridTextBoxColumn1.Format = "";
            this.dataGridTextBoxColumn1.FormatInfo = null;
            this.dataGridTextBoxColumn1.HeaderText = "フォルダ名";
            this.dataGridTextBoxColumn1.MappingName = "Path";
            this.dataGridTextBoxColumn1.Width = 400;
            // 
            // Form2
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 18);
            this.ClientSize = new System.Drawing.Size(586, 248);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dataGrid1);
            this.Controls.Add(this.label2);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Name = "Form2";
            this.Text = "整備システムの選択";
            this.Load += new System.EventHandler(this.Form2_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The search runs here, so the form can close itself during load before the user sees it.
		/// </summary>
		private void Form2_Load(object sender, System.EventArgs e)
        {
            GetTalsarelPaths();

        }
        void GetTalsarelPaths()
        {
            try
            {
                ArrayList list = new ArrayList();
                // The key is opened for reading only, so no write access to HKLM is needed. A
                // missing key means no installation, as an empty one does.
                RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\JALVATEC\\SeibiTalsarel\\Setup");
                if (key == null)
                {
                    this.Close();
                    return;
                }

                string PathName = "";
                // Value names are tried from Path01 to Path99; the "0#" format pads to two digits,
                // so i=1 gives "Path01" and i=12 gives "Path12". A gap in the numbering is
                // skipped, not treated as the end.
                for (int i = 1; i < 100; i++)
                {
                    PathName = string.Format("Path{0:0#}", i);
                    string path = (string)key.GetValue(PathName);
                    if (path != null)
                    {
                        // Directory.GetFiles throws for a folder that is gone or unreadable; the
                        // empty catch drops that folder and the loop goes on to the next value.
                        try
                        {
                            string[] fi = Directory.GetFiles(path,
                                "SeibiTalsarel.exe");
                            string[] fi2 = Directory.GetFiles(path,
                                "BELLERO.Service.exe");
                            if (fi.Length > 0 || fi2.Length > 0)
                            {
                                list.Add(path);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                key.Close();

                // Rows keep the registry order and start with _Check false.
                TalsarelInfo[] paths = new TalsarelInfo[list.Count];
                for (int index = 0; index < list.Count; index++)
                {
                    paths[index] = new TalsarelInfo();
                    paths[index]._Check = false;
                    paths[index]._Path = (string)list[index];
                }

                this.talsarel_list.List = paths;

                // The grid gets the same object back, so setting DataSource to null first forces
                // it to rebind to the new List.
                this.dataGrid1.DataSource = null;
                this.dataGrid1.DataSource = this.talsarel_list;

                // With no folder found the form closes and the app path is not changed.
                if (list.Count == 0)
                {
                    this.Close();
                }

                // A single folder is chosen automatically; counts 0 and 1 cannot both match.
                if (list.Count == 1)
                {
                    Comm.SetAppPath(paths[0].Path);
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-folder catch, such as registry access, are shown and the
                // form stays open.
                MessageBox.Show("整備システムの検索中にエラーが発生しました。\r\n" + ex.Message);
            }

        }

		private void button1_Click(object sender, System.EventArgs e)
        {
            // With no rows the form closes and the app path stays.
            if (dataGrid1.BindingContext[dataGrid1.DataSource, dataGrid1.DataMember].Count == 0)
            {
                this.Close();
                return;
            }
            // Current is the row the user selected, taken from the grid's binding manager.
            object obj = dataGrid1.BindingContext[dataGrid1.DataSource,
                dataGrid1.DataMember].Current;
            TalsarelInfo info = (TalsarelInfo)obj;

            BELLERO.Common.Comm.SetAppPath(info.Path);

            this.Close();
        }

	}
}
