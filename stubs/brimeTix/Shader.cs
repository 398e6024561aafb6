// Renderer stand-in: Shader's native half. Shaders are named only; there is nothing to compile or bind.
namespace SharpBrimeTix
{
    public partial class Shader
    {
        public string name;

        public static Shader load(string name)
        {
            return new Shader { name = name };
        }

        public void beginUse()
        {
        }
    }
}
