/*
 * Declares the delegate signatures that the library's grid, thumbnail list, tree view and graph
 * view controls use for their events. Each takes the sender and an argument object whose type is
 * named for the control and the event.
 */
using System;
using ObvoNix.Util;

namespace ObvoNix
{
    /* delegate definition */

    //Cell
    public delegate void SBDataGridViewCellPreMouseEventHandler(object sender, SBDataGridViewCellPreMouseEventArgs e);

    //Group
    public delegate void SBDataGridViewGroupOpenCloseEventHandler(object sender, SBDataGridViewGroupOpenCloseEventArgs e);
    /// <summary>
    /// The two group-initialization handlers each take their own args type, so a handler written
    /// for one cannot be attached to the other.
    /// </summary>
    public delegate void SBDataGridViewInitializeClosedGroupAddInformationTextEventHandler(object sender, SBDataGridViewInitializeClosedGroupAddInformationTextEventArgs e);
    public delegate void SBDataGridViewInitializeUseClosedGroupInformationEventHandler(object sender, SBDataGridViewInitializeUseClosedGroupInformationEventArgs e);


    //Editor
    public delegate void SBDataGridViewInitializeComboBoxEventHandler(object sender, SBDataGridViewInitializeComboBoxEventArgs e);
    /// <summary>
    /// Editor handlers are split by editor kind, and combo box setup and string setup each get a
    /// separate args type.
    /// </summary>
    public delegate void SBDataGridViewInitializeStringEventHandler(object sender, SBDataGridViewInitializeStringEventArgs e);

    /**
     * ThumbnailListView
     */

    // 画像とコメント文字列を戻す（ユーザーが直接イベント属性で設定するなら戻し省略可）
    public delegate void SBThumbnailListViewGetThumbnailImageEventHandler(object sender, SBThumbnailListViewGetThumbnailEventArgs e);   
    // アイテムのドロップ
    public delegate void SBDropThumbnailListViewItemEventHandler(object sender, SBThumbnailListViewItemEventArgs e);                    
    // アイテム描画
    public delegate void SBDrawThumbnailListViewItemEventHandler(object sender, SBDrawThumbnailListViewItemEventArgs e);                    

    //SBTreeView
    public delegate void SBTreeViewInitializeNodeIdEventHandler(object sender, SBTreeViewInitializeNodeEventArgs e);
    /// <summary>
    /// Unlike the others, this delegate passes a plain string key as its second argument rather
    /// than an args object, so a handler has nothing to write a result back into.
    /// </summary>
    public delegate void SBTreeViewGetAlternateNodeImageEventHandler(object sender, String imagekey);
    public delegate void SBGraphViewChangeValueEventHandler(object sender, SBGraphViewChangeValueEventArgs e);
}
