namespace Maintenance
{
    /// <summary>
    /// TGSysInfo 用のデータセット (Form1 の daTGSysInfo が使う)
    /// </summary>
    public class dsTGSysInfo : System.Data.DataSet
    {
    }
}
