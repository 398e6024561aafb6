/*
 * Splits one rectangle into equal-width touch colliders, one per column, each the full height and
 * tagged with its column index.
 */
using SharpZalvabexMath;

namespace Mellero.Engine
{
    public class TouchColliders4Column : TouchCollieders
    {
        public TouchColliders4Column()
        {
        }

        public void CreateColliders(Vector2 position, Vector2 size, int column)
        {
            Clear();
            float width = size.x / column;
            Vector2 colliders_size = new Vector2(width, size.y);
            for (int i=0; i<column; i++)
            {
                TouchRectCollider collider = new TouchRectCollider(position, colliders_size, i);
                AddCollider(collider);
                // Moves the next collider's origin one column width along x, so a size.x of 400
                // with 4 columns gives origins at x, x+100, x+200 and x+300.
                position.x += width;
            }
        }
    }
}
