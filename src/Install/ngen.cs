/*
 * Regenerates native images for the application's assemblies and records which ones it touched.
 * Install rescans the startup directory. It seeds a list from the two main executables and from
 * every reference reachable from them that loads from that directory or fails to load. Then, for
 * each .exe or .dll that loads as an assembly, it runs ngen.exe /delete followed by ngen.exe on
 * the file and marks the matching list entry as registered. GetAssemblyNameList returns that list
 * sorted.
 */
namespace Install {
	using System;
	using System.Text;

	using System.Runtime.InteropServices;
	using System.Diagnostics;
	using System.Reflection;
    using System.IO;
	using System.Collections;
    using Maintenance;

    using BELLERO.Common;

    public class ngen {
		/// <summary>
		/// CLR2.0のインストール場所取得に必要
		/// </summary>
		/// <param name="Buffer"></param>
		/// <param name="BufferLength"></param>
		/// <param name="Length"></param>
		/// <returns></returns>
		[DllImport("mscoree.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		private static extern int GetCORSystemDirectory(
                [MarshalAs(UnmanagedType.LPWStr)]StringBuilder Buffer, 
                int BufferLength, ref int Length);

		public ngen() { }

		/// <summary>
		/// Resolves the runtime directory once. ngen.exe is launched by plain concatenation with
		/// this path, so it relies on the returned path ending in a separator.
		/// </summary>
		static ngen() {
			StringBuilder clr_path = new StringBuilder(1024);
			int Length = 0;
			GetCORSystemDirectory(clr_path, clr_path.Capacity,ref Length);
			
			ngen_path = clr_path.ToString();
            string sx = BELLERO.Common.Comm.AppPath();
            this_path = sx.ToLower();
        }

        private ArrayList AssemList = new ArrayList();
		private ArrayList m_local_asm = new ArrayList();

        private static string ngen_path;
        private static string this_path;
        public void Install()
        {
            StringBuilder clr_path = new StringBuilder(1024);
            int Length = 0;
            GetCORSystemDirectory(clr_path, clr_path.Capacity, ref Length);

            string npath = clr_path.ToString();

            string sx = BELLERO.Common.Comm.AppPath();
            this_path = sx.ToLower();

            string[] list = Directory.GetFiles(sx);

            AssemList.Clear();
            // Seeds AssemList with these two executables and their reference trees before the
            // loop, so run_ngen can mark their entries.
            AssemblyInfo(sx + "\\SeibiTalsarel.exe");
            AssemblyInfo(sx + "\\BELLERO.Service.exe");

            string ext;
            foreach (string sfile in list)
            {
                ext = Path.GetExtension(sfile);
                switch (ext.ToLower())
                {
                    case ".exe":
                    case ".dll":
                        // Only files that load as assemblies are processed; native DLLs and
                        // unloadable files are skipped silently.
                        if (AssemblyCheck(sfile))
                        {
                            delete_ngen(sfile);
                            run_ngen(sfile);
                        }
                        break;
                }
            }
        }

		public AsmInfo[] GetAssemblyNameList() {
			Order myOrder = new Order();
			// Sorts the shared list in place with Order before copying it, so the list itself
			// stays sorted afterwards.
			AssemList.Sort(myOrder);
			AsmInfo[] ret = new AsmInfo[AssemList.Count];
			for (int ii = 0; ii < AssemList.Count; ii++) {
				ret[ii] = new AsmInfo();
				ret[ii] = (AsmInfo)AssemList[ii];
			}
			return ret;
		}

        public void ClearAssemblyNameList()
        {
            AssemList.Clear();
        }

        /// <summary>
		/// ファイルがfile=Assemblyファイルかどうか
		/// </summary>
		/// <param name="file">Assemblyファイル名</param>
		/// <returns>ファイルチェック結果</returns>
		public bool AssemblyCheck(string file) {
			// Loads the file into the current domain only to test it; any load failure means
			// false.
			try {
				Assembly asm = Assembly.LoadFrom(file);
			}
			catch {
				return false;
			}
			return true;
		}

		/// <summary>
		/// file = Assemblyファイル名
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public bool AssemblyInfo(string file) {
            this_path = BELLERO.Common.Comm.AppPath().ToLower();
			Assembly asm;
			try {
				asm = Assembly.LoadFrom(file);
			}
			catch {
				return false;
			}
			AssemblyName asm_name = asm.GetName();
			AsmInfo asmInfo = new AsmInfo();
			asmInfo.asm = asm_name;

			SetAssemList(asmInfo, asm.GlobalAssemblyCache);
			AssemblyInfo(asm);
			return true;
		}

		// AssemblyNameを引き数に参照しているAssemblyをリストアップする。
		private bool SetAssemList(AsmInfo asm, bool gc) {
			Assembly mm;
			bool error = false;
			string asm_path = "";
			try {
				mm = Assembly.Load(asm.asm);
				asm_path = Path.GetDirectoryName(mm.Location);
			}
			catch {
				error = true;
			}

            // Registers an assembly only if it loads from the startup directory (compared
            // case-insensitively) or cannot be loaded at all, so references that load from
            // elsewhere are skipped. The FullName loop prevents duplicates.
            if (asm_path.ToLower() == this_path || error)
            {
                // 処理中のAssemblyかつ、ディレクトーリ内の物だけリストに登録。
                Boolean bcontinue = false;
                foreach (AsmInfo ai in AssemList)
                {
                    if (ai.asm.FullName == asm.asm.FullName)
                    {
                        bcontinue = true;
                        break;
                    }
                }
                if (bcontinue == false)
                {
                    asm._error = error;
                    AssemList.Add(asm);
                    m_local_asm.Add(asm);
                }
                else
                {
                    // Returning false for an assembly already listed is what stops the recursion
                    // in AssemblyInfo from cycling through mutual references.
                    return false;
                }
            }
            else
            {
                return false;
            }
			return true;
		}

		// 参照しているアセンブリからAssemblyNameクラスのリストに登録する。
		private bool AssemblyInfo(Assembly asm) {
			AssemblyName[] asm_names;
			asm_names = asm.GetReferencedAssemblies();
			Assembly asm_ref;
			
			// 参照アセンブリの情報出力
			foreach(AssemblyName nm in asm_names) {
				asm_ref = null;
				AsmInfo asmInfo = new AsmInfo();
				asmInfo.asm = nm;
				try {
					asm_ref = Assembly.Load(nm);
				}
				catch {
				}
				// Descends only into references that were newly added and actually loaded, so the
				// walk stays within the local directory and visits each assembly once.
				if (SetAssemList(asmInfo, asm.GlobalAssemblyCache)) {
					if (asm_ref != null) {
						Console.WriteLine(asm_ref.ToString());
						AssemblyInfo(asm_ref);
					}
				}
			}
			return true;
		}

		public void run_ngen(string file) {
			
			// ngen.exeの実行場所を組み立てる
			ProcessStartInfo pi = new ProcessStartInfo(ngen_path + "ngen.exe", "\"" + file + "\"");
			pi.WindowStyle = ProcessWindowStyle.Hidden;
			Console.WriteLine(pi.FileName + " " + pi.Arguments);

			Process p;
			// If starting or waiting fails, the exception propagates before the list is touched. A
			// completed run always stores 1, and ngen's exit code is not read.
			int ngen_ret = -1;
			try {
				p = Process.Start(pi);
				p.WaitForExit();
				p.Dispose();
				ngen_ret = 1;
			}
			catch(Exception e) {
				throw e;
			}
			// Entries are matched by FullName, so only files reached from the two seeded
			// executables get _reg set.
			Assembly asm = Assembly.LoadFrom(file);

			foreach (AsmInfo ai in AssemList) {
				if (ai.asm.FullName == asm.FullName) {
					ai._reg = ngen_ret;
					break;
				}
			}
		}

		public void delete_ngen(string file) {
			
			// ngen /delete receives the file name without its extension, for example
			// "BELLERO.Service" for BELLERO.Service.exe.
			string moname = Path.GetFileNameWithoutExtension(file);
			ProcessStartInfo pi = new ProcessStartInfo(ngen_path + "ngen.exe", "/delete \"" + moname + "\"");
			pi.WindowStyle = ProcessWindowStyle.Hidden;
			Console.WriteLine(pi.FileName + " " + pi.Arguments);

			Process p;
			try {
				p = Process.Start(pi);
				p.WaitForExit();
				p.Dispose();
			}
			catch(Exception e) {
				throw e;
			}
		}
	}
}
