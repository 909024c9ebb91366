namespace Maintenance
{
    using System;
    using System.Collections.Generic;
    using System.Runtime;
    using BELLERO.Common;

    [Serializable]
    public class TalsarelInfo
    {
        /// <summary>
        /// Path has no setter, so the public field is the only way to assign it.
        /// </summary>
        public string _Path;
        public bool _Check;
        public string Path
        {
            get
            {
                return this._Path;
            }
        }
        public bool Check
        {
            get
            {
                return this._Check;
            }
            set
            {
                this._Check = value;
            }
        }
    }

    public class tblTalsarelInfo : TableBase
    {
        public tblTalsarelInfo()
        {
        }

        #region パブリックプロパティ
        /// <summary>TalsarelInfo オブジェクトの添え字アドレッシング</summary>
        /// <value>TalsarelInfo オブジェクトを返す。</value>
        new public TalsarelInfo this[int index]
        {
            // The cast assumes every stored item is a TalsarelInfo; other types throw
            // InvalidCastException.
            get { return (TalsarelInfo)m_List[index]; }
            set { m_List[index] = value; }
        }

        new public TalsarelInfo[] List
        {
            // The cast holds only if the base list was built using GetTableType, so its array
            // element type is TalsarelInfo.
            get { return (TalsarelInfo[])base.List; }
            set { base.List = value; }
        }

        /// <summary>内部テーブルのデータタイプを返す。</summary>
        /// <returns>内部テーブルのデータタイプ</returns>
        override public Type GetTableType()
        {
            return typeof(TalsarelInfo);
        }
        #endregion
    }

}
