/*
 * Holds the server name and password that the SQL helpers in SQLTools use to open a connection.
 */
namespace Maintenance
{
    /// <summary>
    /// ConnectionParam を表します。
    /// </summary>
    public struct ConnectionParam
    {
        public string DataSource;
        /// <summary>
        /// An empty string here makes the helpers use Windows login instead of a SQL login.
        /// </summary>
        public string PassWord;

        public ConnectionParam(
            string _DataSource,
            string _PassWord            
            )
        {
            this.DataSource = _DataSource;
            this.PassWord = _PassWord;
        }
    }
}
