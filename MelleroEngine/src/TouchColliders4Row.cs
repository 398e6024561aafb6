/*
 * Splits one rectangle into equal-height touch colliders stacked downward, each tagged with its
 * row index.
 */
using SharpZalvabexMath;

namespace Mellero.Engine
{
    public class TouchColliders4Row : TouchCollieders
    {
        /// <summary>
        /// 1行あたりの[項目テンプレート]Rowの数を指定して複数のColliderを作成する。
        /// </summary>
        /// <param name="position"></param>
        /// <param name="size"></param>
        /// <param name="row"></param>
        public void CreateColliders(Vector2 position, Vector2 size, int row)
        {
            Clear();

            // For example, size.y 200 with row 4 gives four rectangles 50 high at y offsets 0, 50,
            // 100 and 150.
            float sizeY = size.y / row;
            Vector2 splitedSize = new Vector2(size.x, sizeY);

            // When row is zero or less the loop does not run, so no colliders are added.
            for (int i = 0; i < row; i++)
            {
                TouchRectCollider collider = new TouchRectCollider(position, splitedSize, i);
                AddCollider(collider);
                position.y += sizeY;
            }
        }
    }
}
