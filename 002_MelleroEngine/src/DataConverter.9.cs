namespace Mellero.Engine
{
    public partial class DataConverter
    {
    }
}
