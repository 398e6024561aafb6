namespace Mellero.Engine
{
    /// <summary>
    /// ProcessingTimeLogerクラスならではのLog情報
    /// ユーザーによる処理名と経過時間がセットに登録されている
    /// </summary>
    public class LogProperty
    {
        /// <summary>
        /// ユーザーによる処理名
        /// ProcessingTimeLoger.Start関数の引数等で登録する
        /// </summary>
        public string Name
        {
            get; private set;
        }

        /// <summary>
        /// 処理対象処理の経過時間
        /// Tick単位で格納されている
        /// </summary>
        public double Time
        {
            get; private set;
        }

        /// <summary>
        /// Time's unit depends on the producer. ProcessingTimeLoger records ticks, but its
        /// GetLogAs* copies reuse this class with seconds, milliseconds or nanoseconds.
        /// </summary>
        private LogProperty()
        {
            Name = "";
            Time = 0.0;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">ユーザーが識別するための処理名</param>
        /// <param name="time">処理対象処理の経過時間</param>
        public LogProperty(string name, double time)
        {
            Name = name;
            Time = time;
        }

    }
}
