/*
 * Abstract scene: subclasses supply initialize, finalize, Update and Draw; M casts to MapScene,
 * else null.
 */
namespace Mellero.Engine
{
    public abstract class SceneBase
    {
        public abstract void initialize();
        public abstract void finalize();
        public abstract void Update();
        public abstract void Draw();
        public GameMain owner;

        public MapScene M { get { return this as MapScene; } }
    }
}
