/*
 * Loads the SQL Server Management Objects assemblies at run time and drives them entirely through
 * reflection, either to run a command against the master database or to list a database's user
 * tables. It tries assembly versions 12, 11, 10 and then 9. Both database operations follow the
 * same path. GetSmoAssembly picks the assemblies, and a ServerConnection is built with either
 * Windows or SQL login. A Server object then wraps that connection, and its Databases collection
 * is indexed by name. The ConnectionParam overloads always log in as sa. SetSecurity stands apart:
 * it grants the local Users group full control over a whole folder tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Data.SqlClient;
using System.Security.AccessControl;


namespace Maintenance
{
    class SQLTools
    {


        //***************************************************************
        public static bool SQLUpdate(ConnectionParam con, string sqlCommand)
        {
            // The login name is fixed to sa here, but it only takes effect when the password is
            // non-empty, because an empty password switches to Windows login.
            string mTargetServer = con.DataSource;
            string mTargetServerPass = con.PassWord;
            string mTargetServerId = "sa";
            return SQLUpdate(mTargetServer, mTargetServerId, mTargetServerPass, sqlCommand);
        }

        /// <summary>
        /// Returns false when no SMO version loads or when the reflected call throws anything other
        /// than a SqlException. A SqlException is printed and the method still returns true.
        /// </summary>
        public static bool SQLUpdate(string server, string user, string password, string sqlCommand)
        {
            Assembly asmConnectionInfo;
            Assembly asmSmo;
            Assembly asmSqlEnum;
            // If no SMO version loads, there is nothing to run the command with.
            if (!SQLTools.GetSmoAssembly(out asmConnectionInfo, out asmSmo, out asmSqlEnum))
            {
                return false;
            }


            // Types are resolved by name from whichever assembly version GetSmoAssembly loaded, so
            // no SMO version is bound at compile time.
            Type tServerConnection = asmConnectionInfo.GetType("Microsoft.SqlServer.Management.Common.ServerConnection");
            Object objServerConnection = Activator.CreateInstance(tServerConnection);
            PropertyInfo piServerConnection;
            // Only an exact empty string selects integrated security. A null password is not equal
            // to "", so it goes to the SQL login branch with Login and Password set.
            if (password == "")
            {
                piServerConnection = tServerConnection.GetProperty("LoginSecure");
                piServerConnection.SetValue(objServerConnection, true, null);
                piServerConnection = tServerConnection.GetProperty("ServerInstance");
                piServerConnection.SetValue(objServerConnection, server, null);
            }
            else
            {
                // LoginSecure is set to false explicitly before the credentials, so the connection
                // uses the given login rather than the Windows account.
                piServerConnection = tServerConnection.GetProperty("LoginSecure");
                piServerConnection.SetValue(objServerConnection, false, null);
                piServerConnection = tServerConnection.GetProperty("Login");
                piServerConnection.SetValue(objServerConnection, user, null);
                piServerConnection = tServerConnection.GetProperty("Password");
                piServerConnection.SetValue(objServerConnection, password, null);
                piServerConnection = tServerConnection.GetProperty("ServerInstance");
                piServerConnection.SetValue(objServerConnection, server, null);
            }

            Type tSrv = asmSmo.GetType("Microsoft.SqlServer.Management.Smo.Server");
            // Passing the connection as the single constructor argument selects the Server
            // constructor that takes a ServerConnection.
            Object objSrv = Activator.CreateInstance(tSrv, new object[] { objServerConnection });


            piServerConnection = tSrv.GetProperty("Databases");
            // Commands always run in the context of master, whatever database the SQL text names.
            object[] objDBName = new Object[] { "master" };

            Object allDatabases = piServerConnection.GetValue(objSrv, null);
            Object item;
            Type objType = asmConnectionInfo.GetType("Microsoft.SqlServer.Management.Common.ServerConnection");

            piServerConnection = tSrv.GetProperty("ConnectionContext");
            Object Con = piServerConnection.GetValue(objSrv, null);
            Type indextype = typeof(String);
            // Asking for Item with an explicit string parameter type picks the collection's name
            // indexer rather than its int indexer.
            PropertyInfo propertyInfo = allDatabases.GetType().GetProperty("Item", new Type[] { indextype });
            item = propertyInfo.GetValue(allDatabases, objDBName);
            Type tDatabase = asmSmo.GetType("Microsoft.SqlServer.Management.Smo.Database");
            MethodInfo meInfo;
            // ExecuteNonQuery(string) is looked up on the Database type and invoked below on the
            // master database object.
            meInfo = tDatabase.GetMethod("ExecuteNonQuery", new Type[] { indextype });
            try
            {
                meInfo.Invoke(item, new Object[] { sqlCommand });
            }
            catch (SqlException se)
            {
                Console.WriteLine(se.Message);
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null) ex = ex.InnerException;
                // Errors raised through reflection arrive wrapped in outer exceptions, so the loop
                // above walks to the innermost one and the printed text shows the root cause.
                Console.WriteLine(ex.ToString());
                return false;
            }
            return true;
        }
        //***************************************************************
        public static string[] GetTableList(ConnectionParam con, string db_name)
        {
            // Same fixed sa login rule as the ConnectionParam overload of SQLUpdate.
            string mTargetServer = con.DataSource;
            string mTargetServerPass = con.PassWord;
            string mTargetServerId = "sa";
            return GetTableList(mTargetServer, mTargetServerId, mTargetServerPass, db_name);
        }

        /// <summary>
        /// Builds an AssemblyName from a full display name, including version, culture and public
        /// key token, and loads it. Assembly.Load throws when that assembly cannot be found, and
        /// GetSmoAssembly relies on this to fall back to the next version.
        /// </summary>
        public static Assembly AssemblyLoad(string partialName, Version ver)
        {
            var asmName = new AssemblyName(partialName);
            return Assembly.Load(asmName);           
        }

        /// <summary>
        /// Returns the names of the non-system tables in db_name, or null when no SMO assembly
        /// loads or when the database lookup comes back null.
        /// </summary>
        public static string[] GetTableList(string server, string user, string password, string db_name)
        {
            Assembly asmConnectionInfo;
            Assembly asmSmo;
            Assembly asmSqlEnum;
            // Null when no SMO version loads, or below when the database is not on the server.
            if (!SQLTools.GetSmoAssembly(out asmConnectionInfo, out asmSmo, out asmSqlEnum))
            {
                return null;
            }


            Type tServerConnection = asmConnectionInfo.GetType("Microsoft.SqlServer.Management.Common.ServerConnection");
            Object objServerConnection = Activator.CreateInstance(tServerConnection);
            PropertyInfo piServerConnection;
            if (password == "")
            {
                piServerConnection = tServerConnection.GetProperty("LoginSecure");
                piServerConnection.SetValue(objServerConnection, true, null);
                piServerConnection = tServerConnection.GetProperty("ServerInstance");
                piServerConnection.SetValue(objServerConnection, server, null);
            }
            else
            {
                piServerConnection = tServerConnection.GetProperty("LoginSecure");
                piServerConnection.SetValue(objServerConnection, false, null);
                piServerConnection = tServerConnection.GetProperty("Login");
                piServerConnection.SetValue(objServerConnection, user, null);
                piServerConnection = tServerConnection.GetProperty("Password");
                piServerConnection.SetValue(objServerConnection, password, null);
                piServerConnection = tServerConnection.GetProperty("ServerInstance");
                piServerConnection.SetValue(objServerConnection, server, null);
            }

            Type tSrv = asmSmo.GetType("Microsoft.SqlServer.Management.Smo.Server");
            Object objSrv = Activator.CreateInstance(tSrv, new object[] { objServerConnection });


            piServerConnection = tSrv.GetProperty("Databases");
            object[] objDBName = new Object[] { db_name };
            Object allDatabases = piServerConnection.GetValue(objSrv, null);
            Object item;
            Object databaseObject;
            List<string> alist = new List<string>();
            Type indextype = typeof(string);

            PropertyInfo propertyInfo1 = allDatabases.GetType().GetProperty("Item", new Type[] { indextype });
            item = propertyInfo1.GetValue(allDatabases, objDBName);
            // A database name that the collection does not resolve yields null here rather than an
            // empty array.
            if (item == null)
            {
                return null;
            }

            Object tableObject;

            propertyInfo1 = item.GetType().GetProperty("Tables");
            databaseObject = propertyInfo1.GetValue(item, null);

            propertyInfo1 = databaseObject.GetType().GetProperty("Count");

            // Tables are read by int position from 0 to Count-1, using the collection's int
            // indexer.
            int zisshi = (int)propertyInfo1.GetValue(databaseObject, null);
            for (int j = 0; j < zisshi; j++)
            {
                Type indexint = typeof(int);
                propertyInfo1 = databaseObject.GetType().GetProperty("Item", new Type[] { indexint });
                tableObject = propertyInfo1.GetValue(databaseObject, new Object[] { j });

                propertyInfo1 = tableObject.GetType().GetProperty("IsSystemObject");

                // For example, with three tables where one reports IsSystemObject true, the result
                // holds the other two names in collection order.
                bool res01 =(bool)propertyInfo1.GetValue(tableObject, null);
                propertyInfo1 = tableObject.GetType().GetProperty("Name");
                string res02 = (string)propertyInfo1.GetValue(tableObject, null);

                if(!res01)
                {
                    alist.Add(res02);
                }
            }
            return alist.ToArray();
        }

        //***************************************************************
        //***************************************************************
        public static bool GetSmoAssembly(
            out Assembly asmConnectionInfo,
            out Assembly asmSmo,
            out Assembly asmSqlEnum
            )
        {


            // The outputs start as null, but the return value is what tells whether a full set
            // loaded. A version that fails partway can leave earlier assemblies of that version
            // assigned.
            asmConnectionInfo = null;
            asmSmo = null;
            asmSqlEnum = null;
            bool success = false;
            try
            {
                // Win8 SQLEXPRESS 12.0.2000.8 new

                asmConnectionInfo = AssemblyLoad(@"Microsoft.SqlServer.ConnectionInfo, Version = 12.0.0.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                // If any of the three loads throws, success stays false and the next block tries
                // the older version.
                asmSmo = AssemblyLoad(@"Microsoft.SqlServer.Smo, Version = 12.0.0.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                asmSqlEnum = AssemblyLoad(@"Microsoft.SqlServer.SqlEnum, Version = 12.0.0.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                success = true;
            }
            catch
            {
            }

            try
            {
                if (!success)
                {
                    asmConnectionInfo = AssemblyLoad(@"Microsoft.SqlServer.ConnectionInfo, Version = 11.0.0.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                    asmSmo = AssemblyLoad(@"Microsoft.SqlServer.Smo, Version = 11.0.0.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                    asmSqlEnum = AssemblyLoad(@"Microsoft.SqlServer.SqlEnum, Version = 11.0.0.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                }
                // This is reached without an exception only when an earlier version already
                // succeeded and the loads were skipped, or when all three version 11 loads worked.
                success = true;
            }
            catch
            {
            }
            // SQLServer 2008 R2
            try
            {
                if (!success)
                {
                    asmConnectionInfo = AssemblyLoad(@"Microsoft.SqlServer.ConnectionInfo, Version = 10.0.0.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                    asmSmo = AssemblyLoad(@"Microsoft.SqlServer.Smo, Version = 10.0.0.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                    asmSqlEnum = AssemblyLoad(@"Microsoft.SqlServer.SqlEnum, Version = 10.0.0.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                }
                success = true;
            }
            catch
            {
            }
            // SQLServer 2005
            try
            {
                if (!success)
                {
                    asmConnectionInfo = AssemblyLoad(@"Microsoft.SqlServer.ConnectionInfo, Version = 9.0.242.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                    asmSmo = AssemblyLoad(@"Microsoft.SqlServer.Smo, Version = 9.0.242.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                    asmSqlEnum = AssemblyLoad(@"Microsoft.SqlServer.SqlEnum, Version = 9.0.242.0, Culture = neutral, PublicKeyToken = 89845dcd8080cc91", null);
                }
                success = true;
            }
            catch
            {
            }
            return success;
        }
        /// <summary>
        /// ディレクトリとファイルのセキュリティを設定する 
        /// </summary>
        /// <param name="strFolder">パス</param>
        public static void SetSecurity(string strFolder)
        {
            // The folder's own rule carries container and object inheritance, so the grant also
            // flows to items created under it later.
            DirectorySecurity ds;
            // A failure to read or write the folder's ACL is swallowed and the walk of its entries
            // still goes on. Listing the entries below is outside any try, so for the outermost
            // call a missing or unreadable folder throws to the caller.
            try
            {
                //フォルダのアクセス権を取得
                ds = Directory.GetAccessControl(strFolder);
                //フォルダのアクセス権を変更
                ds.AddAccessRule(new FileSystemAccessRule(
                    @"BUILTIN\Users",
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));

                //フォルダにアクセス権を設定する
                Directory.SetAccessControl(strFolder, ds);
            }
            catch
            {
            }

            //サブディレクトリとファイルを取得（再帰処理）
            foreach (string f in Directory.GetFileSystemEntries(strFolder, "*"))
            {
                // Each entry has its own try, so one inaccessible file or subfolder does not stop
                // the rest. An exception from a recursive call on a subfolder is also swallowed
                // here.
                try
                {
                    //ファイルのセキュリティを設定する
                    //ディレクトリやと（再帰処理）
                    if (Directory.Exists(f))
                    {
                        SetSecurity(f);
                    }
                    //ファイルやったら
                    else
                    {
                        // Files get the same Users full-control grant but without inheritance
                        // flags, because a file has no children to pass it on to.
                        FileSecurity fs;
                        //ファイルのアクセス権を取得
                        fs = File.GetAccessControl(f);
                        //ファイルのアクセス権を変更
                        fs.AddAccessRule(new FileSystemAccessRule(
                            @"BUILTIN\Users",
                            FileSystemRights.FullControl,
                            AccessControlType.Allow));
                        //ファイルのアクセス権を設定する
                        File.SetAccessControl(f, fs);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
