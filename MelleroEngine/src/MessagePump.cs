namespace Mellero.Engine
{
    /// <summary>
    /// Lets the window handle its messages during a long task on the UI thread.
    /// </summary>
    public static class MessagePump
    {
        public static void Pump()
        {
            System.Windows.Forms.Application.DoEvents();
        }
    }
}
