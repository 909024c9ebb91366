/*
 * Drives the maintenance start forms through the setup registry key that Folders.Register fills,
 * and checks which installation folder ends up in Comm.AppPath. With one installation, Form1 takes
 * it and shows it directly. Form2 lists the registered folders that hold a program, and its OK
 * button stores the current row. With nothing to list, Form2 closes itself and leaves the app path
 * unchanged. The last test only opens the progress dialog and sets its public controls as a caller
 * would.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BELLERO.Common;
using Microsoft.Win32;
using Xunit;

namespace Maintenance.Tests
{
    public class StartTests
    {
        [Fact]
        public void Form1TakesTheOnlyInstallationAndShowsIt()
        {
            string folder = Folders.New("SeibiTalsarel.exe");
            Folders.Register(folder);
            using (Form1 form = new Form1())
            {
                form.Show();
                // The caption must end in two spaces, Version and dotted digits, for example "
                // Version 1.2.3".
                Assert.Matches(@"  Version \d+(\.\d+)*$", form.Text);
                Assert.Equal(folder, form.Controls.Find("target", false)[0].Text);
            }
            Assert.Equal(folder, Comm.AppPath());
        }

        [Fact]
        public void Form2ListsFoldersWithAProgramAndOkTakesTheCurrentRow()
        {
            string client = Folders.New("SeibiTalsarel.exe"), service = Folders.New("BELLERO.Service.exe");
            // Of these four entries, only client and service are expected in the list: the "gone"
            // folder does not exist and the other folder holds only other.exe.
            Folders.Register(client, Path.Combine(client, "gone"), Folders.New("other.exe"), service);
            using (Form2 form = new Form2())
            {
                form.Show();
                DataGrid grid = (DataGrid)form.Controls.Find("dataGrid1", false)[0];
                Assert.Equal(new[] { client, service }, ((tblTalsarelInfo)grid.DataSource).List.Select(info => info.Path));
                // Row 1 is the service folder, so OK must store that folder as the app path.
                grid.CurrentRowIndex = 1;
                ((Button)form.Controls.Find("button1", false)[0]).PerformClick();
            }
            Assert.Equal(service, Comm.AppPath());
        }

        [Fact]
        public void Form2WithNoInstallationClosesAndLeavesTheAppPath()
        {
            Folders.Register();
            // A known value is set so the test can show that Form2 never overwrote it.
            Comm.SetAppPath("/before");
            using (Form2 form = new Form2())
            {
                form.Show();
                // With no installation listed, Form2 must already be hidden when Show returns.
                Assert.False(form.Visible);
            }
            Assert.Equal("/before", Comm.AppPath());

            // No key at all: Form2 only reads HKLM, so the key stays absent.
            Registry.LocalMachine.DeleteSubKeyTree("Software\\JALVATEC\\SeibiTalsarel\\Setup");
            using (Form2 form = new Form2())
            {
                form.Show();
                Assert.False(form.Visible);
            }
            Assert.Null(Registry.LocalMachine.OpenSubKey("Software\\JALVATEC\\SeibiTalsarel\\Setup"));
            Assert.Equal("/before", Comm.AppPath());

            // A value that is no folder name fails the scan; the grid stays empty and OK closes.
            Folders.Register();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\JALVATEC\\SeibiTalsarel\\Setup"))
                key.SetValue("Path01", 5);
            // Any form other than Form2 that opens while Form2 loads is closed after 200 ms, so a
            // modal window cannot block the test waiting for input.
            Timer dismiss = new Timer { Interval = 200 };
            dismiss.Tick += delegate
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(shown => !(shown is Form2)).ToArray())
                    open.Close();
            };
            dismiss.Start();
            using (Form2 form = new Form2())
            {
                form.Show();
                // The timer is stopped once Show returns, so it cannot close forms that open
                // later.
                dismiss.Stop();
                Assert.True(form.Visible);
                ((Button)form.Controls.Find("button1", false)[0]).PerformClick();
                Assert.False(form.Visible);
            }
            Assert.Equal("/before", Comm.AppPath());
        }

        [Fact]
        public void ProgressDialogOpensAndTakesItsCallerUpdates()
        {
            using (frmMsg form = new frmMsg())
            {
                form.Show();
                form.lbMessage.Text = "処理中";
                // A ProgressBar throws when a value falls outside its Minimum to Maximum range, so
                // these assignments also show that the bars accept 50 and 100.
                form.progressBar1.Value = 50;
                form.progressBar2.Value = 100;
                Assert.True(form.Visible);
            }
        }
    }
}
