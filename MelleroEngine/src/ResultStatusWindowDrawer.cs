namespace Mellero.Engine
{
    /// <summary>
    /// The battle result window; StatusData is what it shows for one character.
    /// </summary>
    public class ResultStatusWindowDrawer
    {
        public class StatusData
        {
        }
    }
}
