/*
 * Keeps which widget holds the touch focus across frames. Update runs once per frame: it turns a
 * fresh press into a one-frame trigger, and it drops the focus when the touch is released or when
 * no IsFocus call confirmed it since the previous Update. On the trigger frame a widget calls
 * GetTouchId to claim a new id, then calls IsFocus with that id on later frames to keep it.
 */
using System;

namespace Mellero.Engine
{
    /// <summary>
    /// 特定のレイアウト描画でのフォーカスを持つクラス
    /// </summary>
    public class LayoutDrawerFocusTracker
    {
        // ウィジェット管理
        private int focusId    = -1;
        /// <summary>
        /// Last id handed out; starting at -1 makes the first id 0.
        /// </summary>
        private int idCounter  = -1;

        // タッチ関連情報
        private bool isTouchTrigger;
        private bool isHold;

        /// <summary>
        /// Set by IsFocus and cleared in each Update, so focus lasts only while a widget keeps
        /// asking for it.
        /// </summary>
        private bool isExistFocusSlider;

        public bool IsTouchTrigger
        {
            get { return isTouchTrigger; }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            // スライドフォーカスが未登録
            if(isTouchTrigger == false &&  isExistFocusSlider == false){
                focusId = -1;
            }

            // フラグクリア
            isExistFocusSlider = false;


            bool isHoldBuff = Touch.IsHold();

            // タッチオフ->オンのときのみタッチを検知
            isTouchTrigger = false;
            // Edge detection: true only on the first frame of a press.
            if(isHold == false &&  isHoldBuff == true){
                isTouchTrigger = true;
            }

            // 継続扱いのフラグクリア
            isHold = false;


            // 押されていたのならば継続
            if(isHoldBuff == true){
                isHold = true;
            }

            // タッチが継続できなかったらフォーカスを消す
            else {
                focusId = -1;
            }
        }


        /// <summary>
        /// タッチId
        /// </summary>
        /// <returns></returns>
        public int GetTouchId()
        {
            if(isTouchTrigger){

                // オーバーフローしたら戻す
                if(idCounter >= System.Int32.MaxValue){
                    // After MaxValue the counter goes back to -1, so the next id is 0 and ids stay
                    // non-negative.
                    idCounter = -1;
                }
                // Each call bumps the id and takes the focus, so the last caller in a trigger
                // frame holds it.
                idCounter++;

                // このIDを基にフォーカスをつかませる
                focusId = idCounter;

                // このタッチを登録する
                return focusId;
            }

            // 得られなかった場合
            return -1;
        }

        /// <summary>
        /// フォーカスがあるか
        /// </summary>
        /// <returns></returns>
        public bool IsFocus(int id)
        {
            if(focusId >= 0 && focusId == id){
                // Marks the focus as still claimed for the next Update.
                isExistFocusSlider = true;
                return true;
            }
            return false;
        }
    }
}
