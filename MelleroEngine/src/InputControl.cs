/*
 * Input vocabulary for the engine: game button identifiers, gesture kinds, touch slide directions,
 * and a contract for reading and writing input configuration by file name.
 */
using System;

using Mellero.Common.Rom;
using Mellero.Common.GameData;
using static Mellero.Common.Rom.DebugSettings;
using Mellero.Common.Resource;
using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    /// <summary>
    /// ゲーム内で使われるボタンの定義を行っています。
    /// </summary>
    public enum ActionInput
    {
        /// <summary>
        /// Every button other than NONE is a distinct power of two, so several pressed buttons
        /// combine into one bit mask with bitwise OR and can be tested one by one.
        /// </summary>
        NONE = 0,
        RIGHT = 2,
        DECIDE = 4, //ABAssignに依存
        CANCEL = 8, //ABAssignに依存
        MENU = 16,  //スタートとかね
        L = 32,
        R = 64,
        CAMERA_VERTICAL_ROT_UP = 128,
        CAMERA_VERTICAL_ROT_DOWN = 256,
        CAMERA_HORIZONTAL_ROT_CLOCKWISE = 512,
        CAMERA_HORIZONTAL_ROT_COUNTER_CLOCKWISE = 1024,
        CAMERA_ZOOM_IN = 2048,
        CAMERA_ZOOM_OUT = 4096,
        CAMERA_POSITION_RESET = 8192,
        CAMERA_CONTROL_MODE_CHANGE = 16384,
        DASH = 32768,
        JUMP = 65536,
        ACTION1 = 131072,
        ACTION2 = 262144,
        ACTION3 = 524288,
        ACTION4 = 1048576,
        ACTION5 = 2097152,
        ACTION6 = 4194304,
        ACTION7 = 8388608,
        ACTION8 = 16777216,
        ACTION9 = 33554432,
        ACTION10 = 67108864,

        /// <summary>
        /// Has its own bit, so it can be told apart from the action buttons in a bit mask.
        /// </summary>
        TOUCH = 134217728,
    }

    /// <summary>
    /// マウスやタッチイベントの状態を格納します。
    /// </summary>
    public enum GestureType
    {
        /// <summary>
        /// Sequential values without the Flags attribute, unlike the slide directions below.
        /// </summary>
        None = 0,
        Tap = 1,
        Hold = 2,
    }

    /// <summary>
    /// タッチ操作スライド時の方向性
    /// </summary>
    [Flags]
    public enum TouchSlideOrientation
    {
        /// <summary>
        /// Flag values combine, e.g. a slide to the left and up is Left | Up = 5.
        /// </summary>
        None = 0,
        Left = 1,
        Right = 2,

        Up = 4,
        Down = 8,
    }

    public interface IInputConfigStreamer
    {
        InputProperty Read(string fileName, bool noWarning = false);

        void Write(string fileName, InputProperty inputProperty);
    }
}
