using System;
using System.Collections;

namespace Maintenance
{
	/// <summary>
	/// テーブルベースのコレクション用列挙子
	/// </summary>
	/// <remarks>
	/// 作成日：2002/11/01
	/// 更新日：2002/11/01
	/// </remarks>
	public class TableBaseEnum : IEnumerator
	{
		// 参照するコレクション
		private TableBase m_TableBase;
		// 列挙子の現在位置
		private int m_Current;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="tblBase">TableBaseオブジェクト</param>
		public TableBaseEnum( TableBase tblBase )
		{
			// 参照するコレクションを設定する
			m_TableBase = tblBase;
			// 初期位置
			m_Current = -1;
		}

		/// <summary>
		/// 現在位置のオブジェクト
		/// </summary>
		/// <remarks>
		/// オブジェクトの型は TblBaseRow
		/// </remarks>
		object IEnumerator.Current
		{
			// Valid only after MoveNext has returned true. Before the first MoveNext (-1) or past
			// the end, it throws.
			get
			{
				if( m_Current < 0 || m_Current >= this.m_TableBase.Count )
				{
					throw new System.InvalidOperationException();
				}
				return this.m_TableBase.List[ m_Current ];
			}
		}
    
		/// <summary>
		/// 現在位置をリセットする
		/// </summary>
		void IEnumerator.Reset()
		{
			m_Current = -1;
		}
    
		/// <summary>
		/// 位置を進める
		/// </summary>
		/// <returns>列挙子が配列の最後を超えた場合は false、それ以外の場合は true。</returns>
		bool IEnumerator.MoveNext()
		{
			// The position keeps growing on repeated calls past the end, and Current still throws
			// there.
			m_Current++;
			if( m_Current >= this.m_TableBase.Count )
			{
				return false;
			}
			return true;
		}
	}
}
