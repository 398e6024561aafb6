/*
 * Wraps a native sprite batch; Release destroys it and clears obj so a second call does nothing,
 * and setLayer ignores its argument.
 */
using System;
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

namespace SharpBrimeTix
{
    public partial class SpriteBatch
    {
        public unsafe brimeTix.SpriteBatch* obj;
        public unsafe void Release()
        {
            brimeTix.SpriteBatch* a = obj;
            if (a != null) {
                Module1.brimeTix_SpriteBatch_dtor_v(a);
                obj = (brimeTix.SpriteBatch*)0;
            }
            GC.KeepAlive(this);
        }
        public void setLayer(int layer)
        {
        }
    }
}
