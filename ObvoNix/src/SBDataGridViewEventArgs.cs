/*
 * Event argument types that carry data between an extended DataGridView and its handlers. Each
 * holds the inputs the raiser supplies, such as a value, a cell, a row or indices. Some also
 * expose a settable member (StringValue, InformationText, Use or Cancel) that a handler can fill
 * in for the raiser to read back.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using static ObvoNix.Util.ControlUtils;

namespace ObvoNix
{
    /// <summary>
    /// DataGridView 文字列表記初期化処理
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S2344:Enumeration type names should not have \"Flags\" or \"Enum\" suffixes", Justification = "<保留>")]
    public class SBDataGridViewInitializeStringEventArgs : EventArgs
    {
        /// <summary>
        /// The raw value passed in by the raiser. It is readonly, so handlers can read it but not
        /// replace it.
        /// </summary>
        public readonly string Value;

        /// <summary>
        /// 継承クラス側の処理で設定する文字列表記
        /// </summary>
        public string StringValue { get; set; }

        public SBDataGridViewInitializeStringEventArgs(string inValue)
        {
            Value = inValue;
            // StringValue starts as null and stays null unless a handler assigns it.
            StringValue = null;
        }
    }

    /// <summary>
    /// DataGridView コンボボックス表記付き初期化処理
    /// </summary>
    public class SBDataGridViewInitializeComboBoxEventArgs : EventArgs
    {
        public readonly string Value;
        /// <summary>
        /// The handler receives a reference to the actual cell, so changes it makes, such as to the
        /// cell's Items, apply to the cell in the grid.
        /// </summary>
        public readonly DataGridViewComboBoxCell ComboBoxCell;

        public SBDataGridViewInitializeComboBoxEventArgs(string inValue, DataGridViewComboBoxCell inComboBoxCell)
        {
            Value = inValue;
            ComboBoxCell = inComboBoxCell;
        }
    }

    /// <summary>
    /// DataGridView グループヘッダ表示ON/OFF
    /// </summary>
    public class SBDataGridViewGroupOpenCloseEventArgs : DataGridViewRowEventArgs
    {
        public readonly bool IsOpend;

        public SBDataGridViewGroupOpenCloseEventArgs(DataGridViewRow inDataGridViewRow, bool inIsOpend) : base(inDataGridViewRow)
        {
            // The open/closed flag from the raiser. The affected row comes from the base class's
            // Row property.
            IsOpend = inIsOpend;
        }
    }

    /// <summary>
    /// グループ折りたたみ時（クローズ時）の情報欄追加文字列初期化準備
    /// </summary>
    public class SBDataGridViewInitializeClosedGroupAddInformationTextEventArgs : DataGridViewRowEventArgs
    {
        /// <summary>
        /// 初期化した文字列
        /// </summary>
        public string InformationText;

        /// <summary>
        /// Only the row is stored. InformationText stays null until a handler assigns it.
        /// </summary>
        public SBDataGridViewInitializeClosedGroupAddInformationTextEventArgs(DataGridViewRow inDataGridViewRow) : base(inDataGridViewRow)
        {
        }
    }

    /// <summary>
    /// 折りたたみ時に情報行を使用するか初期化時のイベント
    /// </summary>
    public class SBDataGridViewInitializeUseClosedGroupInformationEventArgs : DataGridViewCellEventArgs
    {
        /// <summary>
        /// 初期化処理にて値を設定する。
        /// </summary>
        public bool Use { get; set; }

        public SBDataGridViewInitializeUseClosedGroupInformationEventArgs(int columnIndex, int rowIndex, bool inUse) : base(columnIndex, rowIndex)
        {
            // Use starts with the value the raiser passes in, and a handler may overwrite it.
            Use = inUse;
        }
    }

    /// <summary>
    /// DataGridViewCellPreMouse用のマウスイベント情報
    /// </summary>
    public class SBDataGridViewCellPreMouseEventArgs : DataGridViewCellMouseEventArgs
    {
        /// <summary>
        /// Column, row and the X/Y position are copied from e. The button, click count and wheel
        /// delta also come from e, which is passed in as the base MouseEventArgs.
        /// </summary>
        public SBDataGridViewCellPreMouseEventArgs(DataGridViewCellMouseEventArgs e)
            : base(e.ColumnIndex, e.RowIndex, e.X, e.Y, e)
        {
        }

        /// <summary>
        /// Cancel defaults to false. A handler sets it to true to ask the raiser to cancel.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
